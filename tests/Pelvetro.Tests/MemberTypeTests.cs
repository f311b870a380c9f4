using System.Linq;

namespace Pelvetro.Tests
{
    // The node types that the explorer, save and location lookups name, on the tree that ActiveDocument.SetupNewDocument
    // and DocumentController.InitializeDocument build (both hold WPF types, so the tree is built here the same way).
    public class MemberTypeTests
    {
        [Fact]
        public void DocumentNodesAreFoundByTheTypesTheyCarry()
        {
            var list = new DocumentLinkList();
            var root = list.BuildRootNode(null, new RootMember(new SymFileInfo("doc.pel", false, "", "")), 0);
            var objects = list.BuildRootNode(root, new MathFolder("Objects", MemberType.ObjectsRoot), 0);
            var references = list.BuildRootNode(objects, new MathFolder("Library references", MemberType.ReferenceRoot), 1);
            var libraries = list.BuildRootNode(root, new MathFolder("Libraries", MemberType.LibraryRoot), 0);
            var reference = list.BuildRootNode(references, new MathReference(new LibraryKey(), "Test"), 0);

            var rootLink = list.GetSingleNode(MemberType.Root);
            Assert.IsType<RootMember>(rootLink.Child.Member);
            var rootChildren = list.ChildrenOf(rootLink.Child).Select(l => l.Child).ToList();
            Assert.Contains(libraries, rootChildren);
            Assert.Equal(objects, rootChildren.Single(c => c.MemberType == MemberType.ObjectsRoot));
            Assert.Equal(references, list.ChildrenOf(objects).Single(l => l.Child.MemberType == MemberType.ReferenceRoot).Child);
            Assert.Equal(reference, list.GetReferences(rootLink.Child).Single().Child);
            Assert.Equal(reference.ID, list.GetContainerList(MemberType.Reference).GetContainerID(reference.Member));
        }
    }
}
