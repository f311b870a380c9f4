/*
 * Closes whichever container has focus when the step runs. ExecuteValid stores the data provider
 * in a field and runs CloseContainer on the UI thread through a synchronous Send. That callback
 * records the member's NameID, drops the container's entry from the active link list and asks the
 * form manager to close it. Back on the calling thread, the recorded ID decides whether the step
 * returns its expression or null. Exceptions raised on the UI thread are stored in ex for
 * UITestStep.Execute to rethrow.
 */
using System;
using System.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;
using System.Linq;

namespace Pelvetro.WPF
{
    public class UITestCloseActive : UITestStep
    {
        private IDataProvider dataProvider;
        /// <summary>
        /// Stays -1 unless a container was found, and is read only after the UI-thread call has
        /// returned.
        /// </summary>
        private int nameId = -1;

        public UITestCloseActive(MathInfo expr) : base(expr)
        {
        }

        protected override void ValidateExpr()
        {
            if (expr.ParameterCount == 0)
            {
                valid = true;
            }
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            this.dataProvider = dataProvider;
            uiContext.Send(CloseContainer, null);

            // Focus on content that is not a container leaves nameId at -1, so the step yields
            // null.
            if (nameId <= 0)
                return null;

            return expr;
        }

        private void CloseContainer(object state)
        {
            try
            {
                var activeContent = UICommon.FocusedContent;

                var containerContent = activeContent as ContainerContentBase;
                if (containerContent != null)
                {
                    nameId = containerContent.Container.Member.NameID;

                    // The link is matched by its child's ID, so the entry removed is the one that
                    // holds the focused container.
                    var link = dataProvider.Doc.ActiveLinkList.GetLinks().FirstOrDefault(link => link.Child.ID == containerContent.Container.ID);
                    dataProvider.Doc.ActiveLinkList.RemoveLink(link);

                    dataProvider.FormManager.CloseContainer(containerContent.Container);
                }
            }
            catch (Exception e)
            {
                ex = e;
            }
        }
    }
}
