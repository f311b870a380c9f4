/*
 * Starts drags from the rendering editor tree. A drag is offered as Copy only when the item under
 * the pointer accepts the scrolled position, the dragged data comes from that item, and drag
 * errors go to the data provider.
 */
using Zenlavik.DataController;

namespace Zenlavik.WPF
{   
    public class RenderingEditorTreeDragSource : ItemsControlDragSource
    {
        private readonly IDataProvider dataProvider;
        public RenderingEditorTreeDragSource(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
        }

        public override DragType CanDrag(ClickInfo info)
        {
            RETreeItemViewModel item = (RETreeItemViewModel)SourceItem;
            return item != null && item.CanDrag(info.ScrolledPosition) ? DragType.Copy : DragType.None;
        }

        public override System.Windows.IDataObject GetData(ClickInfo info)
        {
            RETreeItemViewModel item = (RETreeItemViewModel)SourceItem;
            // With no source item an empty `DataObject` is returned, which the drop handler's
            // format check turns away.
            return item != null ? item.GetData() : new System.Windows.DataObject();
        }

        public override void Dropped(System.Windows.DragDropEffects dragResult) { }

        public override void SetError(System.Exception ex)
        {
            dataProvider.SubmitException(ex);
        }
    }
}
