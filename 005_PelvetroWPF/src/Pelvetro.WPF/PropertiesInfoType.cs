namespace Pelvetro.WPF
{
    /// <summary>
    /// The type of InterfaceProperties.
    /// </summary>
    internal enum PropertiesInfoType
    {
        /// <summary>
        /// The explicit values keep these numbers fixed even if the members are reordered.
        /// </summary>
        Expression = 0,
        ObjectDefinition = 1,
    }
}
