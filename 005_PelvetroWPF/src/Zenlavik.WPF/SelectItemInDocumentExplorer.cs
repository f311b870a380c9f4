/*
 * Notification of type SelectItemInDocumentExplorer carrying the Guid of the item to select.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System;

namespace Zenlavik.WPF
{
    public class SelectItemInDocumentExplorer : NotifyCommand
    {
        public Guid ItemId;

        public SelectItemInDocumentExplorer(Guid id)
            : base(ActionCommandType.SelectItemInDocumentExplorer)
        {
            ItemId = id;
        }
    }
}
