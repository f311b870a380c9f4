namespace Zenlavik.VisualDisplay
{
    /// <summary>
    /// Definition of an action used when a visual changed, e.g by
    /// a double-click action.
    /// </summary>
    /// <param name="item">The visual that changed (e.g. the item
    /// on which the user double-clicked).</param>
    public delegate void VisualChangedAction(IVisual item);
}
