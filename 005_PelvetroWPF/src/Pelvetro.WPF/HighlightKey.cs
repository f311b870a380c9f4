namespace Pelvetro.WPF
{
    /// <summary>
    /// The arrow key that moves the text highlight to a new term.
    /// </summary>
    public enum HighlightKey
    {
        Left,
        Right,
        Up,
        Down
    }
}
