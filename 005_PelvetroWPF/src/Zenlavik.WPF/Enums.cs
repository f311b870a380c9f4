/*
 * Declares plain enumerations with no explicit values and no [Flags], so each member's underlying
 * int is its zero-based position in the list.
 */
namespace Zenlavik.WPF
{
    /// <summary>
    /// Blank is member 0, so default(ImageType) and any unset ImageType field read as Blank;
    /// inserting a member shifts the numbers of all that follow it, which matters wherever the int
    /// value is stored or compared.
    /// </summary>
    public enum ImageType
    {
        Blank,
        LibraryRoot,
        CommandsRoot,
        ReferencesRoot,
        ObjectExplorerRoot,
        Library,
        Module,
        Folder,
        Reference,
        ReferenceMissing,
        ObjectDefinition,
        DocumentModule,
        Rendering,
        RenderingObject,
        RenderingSymbol,
        RenderingLine,
        RenderingParameter,
        RenderingParameterCopy,
        RenderingGroup,
        RenderingCenterLine,
        RenderingScaling,
        RenderingScaleTo,
        UnitTest,
        UnitTestRunning,
        GreenCheck,
        RedX,
        YellowExclamation,
        DownArrow,
        UpArrow,
        ViewerTypeDefinition,
        Sym,
        Location,
        Document,
        Namespace,
        PropertyEditor
    }

    public enum LibraryTreeNodeType
    {
        Root,
        Folder,
        Library,
        Document,
        Location,
        Plugin
    }

    public enum LicenseStatus
    {
        Valid,
        Unconfirmed,
        Invalid
    }

    /// <summary>
    /// Uninitialized is 0, so a LocationStatus not yet assigned reads as Uninitialized.
    /// </summary>
    public enum LocationStatus
    {
        Uninitialized,
        NewLocation,
        Valid,
        Error
    }

    public enum LocationTreeType
    {
        OpenOnlineDoc,
        LocationList,
        EditReferences,
        EditReferencesLibrary
    }

    public enum LocationType
    {
        Public,
        Local,
        Development
    }

    public enum OBAdditionalSelectorType
    {
        BuiltInFunction,
        BuiltInObject,
        SymFunction,
        Evaluated
    }

    public enum OBSelectorType
    {
        Library,
        Type,
        Namespace,
        Additional,
        ObjectName
    }

    public enum ObjectModuleItemStatus
    {
        View,
        EditingName,
        EditingDescription
    }

    /// <summary>
    /// Internal, unlike the other enums here, so it is visible only inside this assembly and cannot
    /// appear in a public member's signature.
    /// </summary>
    internal enum PropertiesInfoType
    {
        Expression,
        ObjectDefinition
    }

    public enum RESpecialNodeType
    {
        Centerline,
        Scaling,
        ScalesTo
    }

    public enum RETreeItemType
    {
        None,
        Object,
        SymbolString,
        SymbolLine,
        Parameter,
        Group
    }

    /// <summary>
    /// Arxiv here and ArXiv in SemanticScholarIDType differ in casing, so mapping one to the other
    /// by name needs case-insensitive matching, because Enum.Parse is case-sensitive by default.
    /// </summary>
    public enum ReferenceSearchType
    {
        DOI,
        Arxiv,
        CorpusId
    }

    public enum SemanticScholarIDType
    {
        ArXiv,
        DOI,
        MAG,
        CorpusId,
        PubMed
    }

    public enum TypeCategory
    {
        Object,
        ExplicitType,
        GenericType
    }
}
