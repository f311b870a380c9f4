/*
 * Runs an object-browser query: it walks every definition in each of the controller's object lists
 * and keeps those the selector includes.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.WPF
{
    public class ObjectBrowserQueryCommand : ActionCommandBase, IActionCommandController
    {
        private readonly OBSelector selector;
        public List<OBResultItem> Results;
        public IContentEditor Controller { get; set; }

        public ObjectBrowserQueryCommand(OBSelector selector)
            : base(ActionCommandType.ObjectBrowserQuery)
        {
            this.selector = selector;
        }

        /// <summary>
        /// Controller must be set before Execute. Results is replaced with a new list on each run.
        /// </summary>
        public override void Execute()
        {
            Results = new List<OBResultItem>();
            foreach (var list in Controller.ObjectList)
            {
                foreach (var nxtObjDef in list.Items)
                {
                    if (selector.Includes(nxtObjDef))
                    {
                        var resultItem = new OBResultItem(nxtObjDef);
                        Results.Add(resultItem);
                    }
                }
            }
            Status = ActionCommandStatus.Finished;
        }
    }
}
