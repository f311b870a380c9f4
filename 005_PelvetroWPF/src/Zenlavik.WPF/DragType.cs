namespace Zenlavik.WPF
{
    /// <summary>
    /// What a mouse press on a drag source may start: nothing, a plain mouse down passed on to the content,
    /// or a drag of one of these kinds.
    /// </summary>
    public enum DragType
    {
        None,
        /// <summary>
        /// The press is passed on, with no drag and no held-back click.
        /// </summary>
        MouseDown,
        DragDrop,
        Copy,
        CopyCut,
        Object
    }
}
