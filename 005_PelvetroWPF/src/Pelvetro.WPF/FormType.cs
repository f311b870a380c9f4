namespace Pelvetro.WPF
{
    /// <summary>
    /// The tool windows that the ShowWindowCommand can bring up.
    /// </summary>
    public enum FormType
    {
        DocumentExplorer,
        Clipboard,
        UnitTestRunner,
        ObjectBrowser
    }
}
