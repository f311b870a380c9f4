namespace Pelvetro.WPF
{
    /// <summary>
    /// The editing mode of the rendering editor's canvas.
    /// </summary>
    public enum EditGraphicMode
    {
        /// <summary>
        /// Being the first member, this is also the enum's default value, 0.
        /// </summary>
        eg_Connects,   // the mode the editor opens in (connections shown)
        eg_View,
        eg_CenterLine,
        eg_Scales,
        eg_Line,
        eg_DispText,
        eg_SymText
    }

    /// <summary>
    /// Which connect point of the highlighted object is under the mouse: its own corner or the reference corner.
    /// </summary>
    public enum ConnectType
    {
        MyConnect,
        RefConnect
    }
}
