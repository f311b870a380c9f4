/*
 * Adds a new unit-test container under a parent member, names it as the caller asked, registers it
 * with the indexer, and records a link deletion as its undo.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
   public class AddUnitTestDoc : ActionCommandAddContainer
   {
      public string UnitTestName;

      public AddUnitTestDoc(MemberContainer parent, string unitTestName) : base(ActionCommandType.AddUnitTestDoc, parent)
      {
         UnitTestName = unitTestName;
      }

      public override void Execute()
      {
         // The new test takes the namespace that the parent gives to its children.
         var unitTest = new UnitTest(UnitTestName, Parent.Member.NamespaceForChildren);

         NewLink = Controller.AddContainer(Parent, unitTest);
         // The indexer receives the child end of the link that AddContainer returned.
         Controller.IndexManager.AddToIndexer(NewLink.Child, Owner);

         Status = ActionCommandStatus.Complete;

         if (Undo == null)
         {
            // Undo is built only when none exists, so running the command again keeps the first
            // undo.
            Undo = new ActionCommandDeleteLink(NewLink) { CommandSource = CommandSource };
         }
      }
   }
}
