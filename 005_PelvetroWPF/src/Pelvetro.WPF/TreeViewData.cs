/*
 * Builds the default tree for the tree view: a root holding three folders, the last of which holds
 * a nested root. GetData returns a new empty DataObject.
 */
namespace Pelvetro.WPF
{
	using Pelvetro.DataController;
	using Pelvetro.Engine;
	using System;
	using System.Windows;

	public class TreeViewData : TreeViewItemBaseOld
	{
		public string TextString 
		{ 
			get => ts; 
			set => ts = value;
		}

		private string ts = "Some text";

		public TreeViewData() : base("Object Explorer")
		{
			var root = new TestRoot(displayName);

			var folder = new TestFolder("Folder 1");
			root.Items.Add(folder);

			folder = new TestFolder("Folder 2");
			root.Items.Add(folder);

			folder = new TestFolder("Folder 3");
			root.Items.Add(folder);

			// At this point folder refers to Folder 3, so the nested Root goes under that folder,
			// not under the top root.
			folder.Items.Add(new TestRoot("Root"));

			Items.Add(root);

			Setup();
		}

		public override IDataObject GetData()
		{
			return new DataObject();
		}

		private void Setup()
		{
		}
	}
}
