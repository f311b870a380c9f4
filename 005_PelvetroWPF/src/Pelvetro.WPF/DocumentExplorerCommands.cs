/*
 * Notify command carrying the id of the item the document explorer should select.
 */
using Pelvetro.DataController;
using Pelvetro.VisualDisplay;
using System;

namespace Pelvetro.WPF;

public class SelectItemInDocumentExplorer(Guid id) : NotifyCommand(ActionCommandType.SelectItemInDocumentExplorer)
{
    public Guid ItemId = id;
}
