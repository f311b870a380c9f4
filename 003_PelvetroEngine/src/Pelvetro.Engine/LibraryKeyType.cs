namespace Pelvetro.Engine
{
    /// <summary>
    /// What a library key points at: a library file of this program (Library, also named Regular or Pelvetro) or a plug-in.
    /// </summary>
    public enum LibraryKeyType
    {
        Library = 0,
        Regular = Library,
        Pelvetro = Library,
        Plugin,
    }
}
