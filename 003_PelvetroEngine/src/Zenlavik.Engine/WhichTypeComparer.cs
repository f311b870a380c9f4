namespace Zenlavik.Engine
{
    /// <summary>
    /// TypesTypeComparer is zero and therefore the default when none is set.
    /// </summary>
    public enum WhichTypeComparer
    {
        TypesTypeComparer = 0,      // This type comparer used to get the type of a definition
        SymTypeCompare,             // This one is used if we have the sym definition
        BuildTypecomparer,          // This one is created during the build process
    }
}
