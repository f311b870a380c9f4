/*
 * Opens the member container behind a module item in its viewer, or tells the user the container
 * is missing. The constructor copies Container and Item from the given ModuleItemContainer.
 * Controller must be assigned before Execute, which reads the document and the form manager
 * through it.
 */
using Zenlavik.Engine;
using Zenlavik.DataController;
using System.Windows;

namespace Zenlavik.WPF
{
    public class GoToObject : ActionCommandBase, IActionCommandController
    {
        public ModuleItem Item;
        public MemberContainer Container;

        /// <summary>
        /// The controller that sends this command.
        /// </summary>
        public IContentEditor Controller { get; set; }

        public GoToObject(ModuleItemContainer moduleItem)
            : base(ActionCommandType.GoToObject)
        {
            Container = moduleItem.Container;
            Item = moduleItem.Item;
        }

        public override void Execute()
        {
            // Check if there is a Container for this object
            if (Controller.Doc.ActiveLinkList.Get(Container.ID) != null)
            {
                // The container is opened only when its ID is still present in the document's
                // active link list, and a successful go-to ends as Done.
                Controller.FormManager.ViewContainer(Container, true);
                Status = ActionCommandStatus.Done;
                return;
            }

            // Reached when the ID lookup returns null; the dialog names the member and the command
            // ends as Failed.
            MessageBox.Show(
                string.Format("The module \"{0}\" was not found.  It may have been deleted since the last build.",
                    Container.Member.Name), "Go to error", MessageBoxButton.OK);

            Status = ActionCommandStatus.Failed;
        }
    }
}
