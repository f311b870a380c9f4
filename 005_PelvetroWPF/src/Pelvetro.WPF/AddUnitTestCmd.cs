/*
 * Adds a new unit test document under a parent container. It builds the document in the parent's
 * child namespace, links it through the controller, and registers the new child in the index. On
 * its first run it also prepares a link deletion as its undo.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class AddUnitTestDoc : ActionCommandAddContainer
    {
        public string UnitTestName;

        public AddUnitTestDoc(MemberContainer parent, string unitTestName) : base(ActionCommandType.AddUnitTest, parent)
        {
            UnitTestName = unitTestName;
        }

        public override void Execute()
        {
            string docNode = Parent.Member.NamespaceForChildren;
            VisualDisplay.UnitTest document = new VisualDisplay.UnitTest(UnitTestName, docNode);

            // add the document
            NewLink = Controller.AddContainer(Parent, document);

            // put the object in the Indexer.
            Controller.IndexManager.AddToIndexer(NewLink.Child, Owner);

            Status = ActionCommandStatus.Success;

            // The undo is built only once, so later runs keep the first undo, which deletes the
            // link made here.
            if (Undo == null)
            {
                IActionCommand undo = new ActionCommandDeleteLink(NewLink)
                {
                    CommandSource = CommandSource
                };
                Undo = undo;
            }
        }
    }
}
