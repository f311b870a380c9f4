namespace Zenlavik.DataController
{
    /// <summary>
    /// What a NotifyDeprecateCommand did to the deprecated objects of the listed modules.
    /// </summary>
    public enum DeprecateType
    {
        /// <summary>
        /// Means the deprecated objects were left as they were.
        /// </summary>
        DeprecateNoChange,
    }
}
