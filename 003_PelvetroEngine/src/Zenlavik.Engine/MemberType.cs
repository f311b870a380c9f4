/*
 * Classifies members of a tree, from roots and folders to modules, libraries, definitions and
 * plugins; values are implicit from None = 0, so inserting a member in the middle shifts the
 * number of every later one.
 */
namespace Zenlavik.Engine
{
    public enum MemberType
    {
        None = 0,
        ObjectsRoot,
        ReferenceRoot,
        Folder,
        Reference,
        Member,
        ModuleItem,
        DocumentModule,
        UnitTest,
        Library,
        LibraryRoot,
        ObjectModule,
        FindReplace,
        SymClipboard,
        Root,
        ComponentModel,
        DataView,
        Definition,
        ExternalFileNameSection,
        ImportsNamespace,
        MathOnlyObj,
        Module,
        ObjectDefinition,
        ObjectFolder,
        Plugin,
        RendDef,
    }
}
