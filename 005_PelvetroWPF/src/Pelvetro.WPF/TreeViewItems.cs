/*
 * Two tree node types for the test tree. Both return a new empty DataObject from GetData; only the
 * folder sets an icon and a folder context-menu type.
 */
using Pelvetro.Engine;
using System.Windows;

namespace Pelvetro.WPF
{
	public class TestRoot : TreeViewItemBaseOld
	{
		public TestRoot(string displayName) : base(displayName)
		{
		}

		public override IDataObject GetData()
		{
			return new DataObject();
		}
	}

	public class TestFolder : TreeViewItemBaseOld
	{
		public override MemberType ContextMenuType => MemberType.Folder;

		public TestFolder(string displayName) : base(displayName)
		{
			// Pack URI that loads the folder icon from this assembly's resources.
			ImageSource = "/Pelvetro.WPF;component/Images/Folder.ico";
		}

		public override IDataObject GetData()
		{
			return new DataObject();
		}
	}
}
