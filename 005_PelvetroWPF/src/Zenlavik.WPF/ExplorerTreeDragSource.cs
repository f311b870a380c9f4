using Zenlavik.DataController;
using Zenlavik.Engine;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Zenlavik.WPF
{
	//This implementes the drag&drop source in Wpf.
	//In this way, a module can be dragged over the document explorer.
	public class ExplorerTreeDragSource : ItemsControlDragSource
	{
		private IDataProvider dataProvider;
		public ExplorerTreeDragSource(IDataProvider dataProvider)
		{
			this.dataProvider = dataProvider;
		}

		//releases the data provider
		public override void Shutdown()
		{
			dataProvider = null;
			base.Shutdown();
		}

		//implements if drag is allowed
		public override DragType CanDrag(ClickInfo info)
		{
			// This is a direct cast, so a source of another type throws. A null source means there
			// is nothing to drag.
			ExplorerTreeItemViewModel item = (ExplorerTreeItemViewModel)SourceItem;
			if (item == null || !item.CanDrag(info.ScrolledPosition))
				return DragType.None;
			// Every allowed drag reports CopyCut; the actual effect is left to the drop side.
			return DragType.CopyCut;
		}

		//gets the data from the modulesetexplorer item. Returns empty data if item is empty
		public override IDataObject GetData(ClickInfo info)
		{
			var item = (ExplorerTreeItemViewModel)SourceItem;
			if (item == null)
				return new DataObject();
			return item.GetData();
		}

		// Nothing happens after a drag
		public override void Dropped(DragDropEffects dragResult)
		{
		}
		/// <summary>
		/// Needs the data provider, so this is only usable before Shutdown clears it.
		/// </summary>
		public override void SetError(Exception ex)
		{
			dataProvider.SubmitException(ex);
		}
	}
}
