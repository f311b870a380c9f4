using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Zenlavik.WPF
{

	// ExplorerTreeItemContent inherits from TreeItemContent
	// Defines properties & actions of an item on the Explorer tree View
	public class ExplorerTreeItemContent : TreeItemContent, IEnumerable<ExplorerTreeItemContent>
	{

		//Member variables
		private ExplorerTreeItemViewModel itemView;
		public MemberLink Link;
		public bool NewMember;

		// gets the parent item in the tree
		private ExplorerTreeItemContent ParentItem
		{
			get
			{
				return ParentContent is ExplorerTreeItemContent item ? item : null;
			}
		}

		// returns the display name of a module.
		// example is (Definition Set, Module 1, Inputs) or (Solvers)
		public string DisplayName
		{
			get
			{
				if (Link != null)
				{
					string linkName = Link.Child.Member.ToString();
					if (Link.Child.Member is LibraryMember member && member.LibraryIdent.LibraryVersion.Length > 0)
					{
						var location = UICommon.Configuration.PelvetroLocations.GetLocation(member.LibraryIdent.LibraryKey.Key);
						if (location is not { LocationType: LocationType.Local })
							linkName += " (Version " + member.LibraryIdent.LibraryVersion + ")";
					}
					return linkName;
				}
				return "?";
			}
		}

		// returns Name of a selected/dragged module in the ModuleSet Explorer
		public string EditName => Link == null ? "?" : Link.Child.Member.Name;

		// returns the displayed tooltip for a library member
		public string ToolTip
		{
			get
			{
				if (Link != null)
				{
					//gets the file name for a math reference
					if (Link.Child.Member is MathReference mathReference)
						return mathReference.FileName;
					else if (Link.Child.Member is LibraryMember member)
					{
						if (member.LibraryIdent.Editable)
							return member.FileName;
						else if (member.LibraryIdent.LibraryKey.LocationUri != null)
						{
							return member.LibraryIdent.LibraryKey.LocationUri.AbsoluteUri;
						}
						else
						{
							var location = UICommon.Configuration.PelvetroLocations.GetLocation(member.LibraryIdent.LibraryKey.Key);
							if (location != null)
								return ("Location: " + location.LocationName);
						}


					}
					//gets the filename for a root member
					if (Link.Child.MemberType == MemberType.Root)
					{
						if (Link.Child.Member is RootMember rootMemberObj)
						{
							if (!rootMemberObj.FileInfo.OnlineDoc)
								return rootMemberObj.FileInfo.FileName;
							else
								return $"Location: {rootMemberObj.FileInfo.URL}";
						}
					}
				}
				return null;
			}
		}


		// function to expand the Items/Sub Tree of a product in the Document Explorer
		public bool IsExpanded
		{
			get => Container.IsExpanded;
			set => Container.IsExpanded = value;
		}

		//retrieves the path to the tree view icon of a ModuleSet Explorer entry (Tree View Item A)
		public virtual string ImageSource => UICommon.GetImageForMember(Container.Member, Editable);

		//gets MemberContainer of Link
		public override MemberContainer Container => Link?.Child;

		//initialization of module/document explorer tree content 
		//Traverses module explorer tree hierarchy (Traverses list of modules over ChildrenOf incl.Sort based on DisplayOrderId)
		public ExplorerTreeItemContent(MemberLinkList list, MemberLink link, ContentBase parentContent) : base(parentContent)
		{
			Link = link;
			NewMember = false;
			int displayOrder = 0;
			foreach (MemberLink childlink in list.ChildrenOf(link.Child).OrderBy(l => l.DisplayOrderId).ToList())
			{
				childlink.DisplayOrderId = displayOrder++;
				ExplorerTreeItemContent item = new ExplorerTreeItemContent(list, childlink, this);
				items.Add(item);
			}
			//Create a new TreeItem ViewModel in case a new module is appended in the Explorer Tree
			itemView = new ExplorerTreeItemViewModel(this);
			ViewModel = itemView;
		}

		//Function invoked if a new module is created in the ModuelSet Explorer
		private ExplorerTreeItemContent(MemberLink link, ContentBase parentContent)
			: base(parentContent)
		{
			Link = link;
			NewMember = true;
			itemView = new ExplorerTreeItemViewModel(this);
			ViewModel = itemView;
		}

		//shutdown all itema in the tree view
		public override void Shutdown()
		{
			items.Shutdown(); // Shutsdown explorer tree item in the view module
			itemView = null; // reset view to null
			Link = null; // reset link to null
			base.Shutdown();
		}

		//adds the command binding for exporting a module
		internal override CommandBindingCollection SetupCommands()
		{
			CommandBindingCollection commands = base.SetupCommands();

			//Add a handler for exporting a module as a separate sym file
			commands.Add(new CommandBinding(
				CommandList.Export, ExecuteExportCommand, CanExecuteExportCommand));

			return commands;
		}

		//Checks if the item is a document module that can be exported
		private void CanExecuteExportCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Container != null && Container.Member is DocumentModule)
				e.CanExecute = true;
			e.Handled = true;
		}

		//Opens the export dialog and exports the selected document module
		internal void ExecuteExportCommand(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				//Collects the export settings of the module
				// into local variable
				if (Container.Member is DocumentModule module)
				{
					ExportModuleInfo info = module.ExportInfo;
					ExportModuleContent content = new ExportModuleContent(this, info);
					//Create a dialog windows & connect viewmodel content
					ExportModule dialog = new ExportModule {
						DataContext = content.ViewModel
					};

					//Display Dialog
					var result = dialog.ShowDialog();

					//Update export settings and export when clicking OK
					if (result == true)
					{
						info.ClearChanged();
						info.ExportFile = content.ExportFile;
						info.Exporter = content.ExportList[content.ExportSelectedIndex];

						DocumentModuleContent moduleContent = new DocumentModuleContent(Container, DataProvider, false);
						ExportModuleCommand command = new ExportModuleCommand(moduleContent) {
							Container = Container
						};
						ProcessCommand(command);
						moduleContent.Disconnect();
						if (command.Status == ActionCommandStatus.Error && command.ErrorMessage != null)
							MessageBox.Show($"Error: {command.ErrorMessage}", "Error in export");
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show($"The following error occurred in the export: {ex.Message}", "Error during export");
			}
			e.Handled = true;
		}

		// adds a new member/link into an object in the Module Explorer Tree View
		internal ExplorerTreeItemContent Add(MemberLink link)
		{
			link.DisplayOrderId = items.Count;
			ExplorerTreeItemContent item = new ExplorerTreeItemContent(link, this);
			items.Add(item);
			return item;
		}

		//Updates Object Explorer Tree View after an item has been added or removed
		public override void CommandComplete(IActionCommand command)
		{
			ActionCommandType id = command.Command;
			switch (id)
			{
				case ActionCommandType.AddReference:
				case ActionCommandType.AddContent:
				case ActionCommandType.AddDocumentModule:
				case ActionCommandType.AddFolder:
				case ActionCommandType.AddUnitTest:
				case ActionCommandType.ObjectModuleAdd:
					if (command is ActionCommandAddContainer containerAdd)
					{
						var newItem = Add(containerAdd.NewLink);

						((ExplorerTreeItemViewModel)ViewModel).IsExpanded = true;
						if (containerAdd.InPlaceEdit)
							newItem.InPlaceEdit();
					}
					break;
				case ActionCommandType.DeleteReference:
				case ActionCommandType.DeleteContent:
					ParentItem.Remove(this);
					break;
			}
		}

		//selects the item and starts editing its name
		private void InPlaceEdit()
		{
			itemView.IsSelected = true;
			UICommon.WaitForDisplay();
			itemView.IsEditing = true;
		}

		//Defines End Editing in the picklist (i.e When a new module has been created and the name and 
		//entry needs to be changed
		internal void EndEditing(object sender, RoutedEventArgs e)
		{
			InPlaceEditBox editBox = (InPlaceEditBox)sender;
			if (editBox.IsEdited || NewMember)
			{
				if (ProcessEndEditing(Container, editBox.Text))
				{
					editBox.IsEdited = false;
					editBox.Visibility = Visibility.Collapsed;
					itemView.IsEditing = false;
				}
			}
			//End if no changes
			else // not edited
			{
				editBox.Visibility = Visibility.Collapsed;
				itemView.IsEditing = false;
			}
			itemView.OnPropertyChanged("DisplayName");
		}

		//Responsible for updating/processing the name of a new/empty string in a module in the Module Set Explorer
		protected bool ProcessEndEditing(MemberContainer container, string newName)
		{
			bool result = true;
			switch (container.Member.ExplorerNodeType)
			{
				case MemberType.ObjectModule:
				case MemberType.UnitTest:
				case MemberType.DocumentModule:
				case MemberType.Folder:
					if (DataProvider.Doc != null)
					{
						var link = DataProvider.Doc.ActiveLinkList.Parent(container);
						var unique = DataProvider.Doc.UsedNames(link.Parent).ToList();
						unique.Remove(container.Member.Name);

						ActionCommandRenameMember command = new ActionCommandRenameMember(container, newName, unique, NewMember);
						ProcessCommand(command);
						result = true;
					}
					NewMember = false;
					break;
				default:
					throw new ApplicationException("Invalid member type");
			}
			return result;
		}

		//removes the item of the given link from the ModuleSet Explorer tree and updates display order
		internal void RemoveLink(MemberLink libLink)
		{
			var item = items.Single(item => item.Link == libLink);
			items.Remove(item);
			int displayOrder = 0;
			foreach (ExplorerTreeItemContent i in items)
			{
				i.Link.DisplayOrderId = displayOrder++;
			}
		}

		//Tree traversal Algorithm for the modules in a Module Set explorer
		//Recursively called for each item (module) referenced to in the entire ModuleSet explorer hierarchy
		internal ExplorerTreeItemContent Find(MemberContainer container)
		{
			if (container == Container)
				return this;
			foreach (var item in items)
			{
				var result = item.Find(container);
				if (result != null)
					return result;
			}
			return null;
		}

		//Gets all items in the tree View of a module set explorer
		public IEnumerator<ExplorerTreeItemContent> GetEnumerator()
		{
			return items.GetEnumerator();
		}


		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		// on refresh, the items are arranged in a orderly fashion based on Display Order Id
		public void UpdateItemOrder()
		{
			var list = items.ToList();
			items.Clear();
			foreach (var item in list.OrderBy(item => item.Link.DisplayOrderId))
				items.Add(item);
		}

		public bool IsOwnerChangeable()
		{
			if (DataProvider == null || DataProvider.Doc == null)
				return false;
			var parentlink = DataProvider.Doc.ActiveLinkList.Owner(Container);
			if (parentlink == null)
				return false;

			IHasChanged changed = parentlink.Member as IHasChanged;
			return changed == null || changed.CanSetHasChanged();
		}

		// content added or dropped here is saved: with its library, or with the document outside Libraries (no reference takes any)
		public bool AcceptsContent()
		{
			if (!IsOwnerChangeable() || Container.MemberType is MemberType.LibraryRoot or MemberType.ReferenceRoot or MemberType.Reference)
				return false;
			var links = DataProvider.Doc.ActiveLinkList;
			return links.Owner(Container).MemberType == MemberType.Library || links.GetParent(MemberType.LibraryRoot, Container) == null;
		}
	}
}
