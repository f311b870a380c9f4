/*
 * Runs the results pane of a find-and-replace operation. StartSearch creates a canceler and shows
 * a placeholder, RunSearch queues a task that carries that canceler, and DisplaySearchResults
 * turns a set of matches into a tree of document, container and expression nodes. The canceler
 * field also serves as the in-progress flag and is reset to null once results are shown, so
 * StartSearch has to come before RunSearch and DisplaySearchResults. The replace commands gather
 * matches from the tree, send one replacement command through the data provider, and then prune
 * the nodes whose matches were replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
	public class FindAndReplaceResultsContent : ContentBase
	{
		/// <summary>
		/// Static, so every results pane shares this one command instance; the view model's
		/// FindResultsClearCommand property returns it.
		/// </summary>
		private static readonly RoutedUICommand clearCommand = new RoutedUICommand("Clear", "FindResultsClearCommand", typeof(FindAndReplaceResultsViewModel));
		public static RoutedUICommand FindResultsClearCommand
		{
			get
			{
				return clearCommand;
			}
		}

		/// <summary>
		/// Set by StartSearch and reset to null at the end of DisplaySearchResults; SearchInProgess
		/// reads only this, and CancelSearch does nothing while it is null.
		/// </summary>
		private Canceler cancelSearch;
		public bool SearchInProgess
		{
			get
			{
				return cancelSearch != null;
			}
		}

		public FindAndReplaceStatus Status = FindAndReplaceStatus.Complete;

		private FindReplaceMode mode;
		public FindReplaceMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
				// Pushes the mode into each document node, which passes it on to its own children,
				// then asks the view model to re-evaluate ReplaceBtnVisibility.
				foreach (FindResultsItemDocument doc in items)
				{
					doc.Mode = mode;
				}
				ViewModel.OnPropertyChanged("ReplaceBtnVisibility");
			}
		}

		private readonly IDataProvider dataProvider;
		public override IDataProvider DataProvider
		{
			get
			{
				return dataProvider;
			}
		}

		public override EditType EditMode
		{
			get
			{
				return EditType.Expression;
			}
		}

		protected ViewModelList<FindResultsDocumentViewModel, FindResultsItemDocument> items;
		public System.Collections.ObjectModel.ObservableCollection<FindResultsDocumentViewModel> Items
		{
			get
			{
				return items.Items;
			}
		}

		private Pelvetro.Engine.MemberContainer container;
		public override Pelvetro.Engine.MemberContainer Container
		{
			get
			{
				return container;
			}
		}

		public FindResultsItemContent ActiveItem;
		public override ContentBase ActiveContent
		{
			get
			{
				return ActiveItem;
			}
		}

		public override bool RenderingChanged
		{
			get
			{
				// True as soon as one document reports a change; FirstOrDefault stops at the first
				// match.
				return items.FirstOrDefault(item => item.RenderingChanged) != null;
			}
		}

		public FindAndReplaceResultsContent(ModuleContentBase parent, IDataProvider dataProvider) : base(parent)
		{
			this.dataProvider = dataProvider;
			this.dataProvider.AddCommandProcessor(this);

			// The list must exist before the view model, because the view model's Items property
			// reads content.Items, which reads this list.
			items = new ViewModelList<FindResultsDocumentViewModel, FindResultsItemDocument>();
			ViewModel = new FindAndReplaceResultsViewModel(this);
		}

		public override void Shutdown()
		{
			items.Shutdown();
			base.Shutdown();
		}

		public override void UpdateRendering()
		{
			foreach (FindResultsItemDocument doc in items)
			{
				doc.UpdateRendering();
			}
		}

		public override MathOnlyObj BuildModuleSettings()
		{
			return new MathOnlyObj(Pelvetro.Engine.NamesCode.List);
		}

		public void CancelSearch()
		{
			cancelSearch?.Cancel();
		}

		public void StartSearch()
		{
			// A fresh canceler for each search; RunSearch hands it to the task, and
			// DisplaySearchResults and BuildSearchResults read its Canceled flag, so both depend
			// on this line running first.
			cancelSearch = new Canceler(null);
			Clear();
			// Clear removes the earlier results first, so this placeholder is the only node until
			// the results are displayed.
			items.Add(new FindResultsText("(Searching...)", this));
		}
		
		internal void RunSearch(MathOnlyObj findExpr, MathOnlyObj replaceExpr, FindType whichFind, FindIncludeType whichInclude)
		{
			// Mode is an enum passed by value, so changing Mode later does not change the mode of
			// the task already queued.
			FindAndReplaceTask task = new FindAndReplaceTask(this, findExpr, replaceExpr, whichFind, whichInclude, Mode, DataProvider, cancelSearch);
			task.QueueTask(ThreadedTaskProcessorQueue.Standard);			
		}

		internal void DisplaySearchResults(FindReplaceMode mode, IEnumerable<FindItem> results)
		{
			try
			{
				// Removes the "(Searching...)" placeholder before the real nodes are added.
				Clear();
				List<FindResultsItemDocument> groups = BuildSearchResults(mode, results);
				// No groups means either that nothing matched or that cancellation hit before the
				// first item was grouped; the canceler tells the two apart.
				if (groups.Count == 0)
				{
					if (cancelSearch.Canceled)
					{
						items.Add(new FindResultsText("(Canceled)", this));
					}
					else
					{
						items.Add(new FindResultsText("(None)", this));
					}
				}
				else
				{
					// Orders documents by the provider's library containers, reversed; a group
					// whose OwnerId is not among these IDs is never added. ToList takes a snapshot
					// of the IDs before the loop starts.
					foreach (Guid nxtDocId in dataProvider.GetLibraryContainers(-1).Reverse().Select(c => c.ID).ToList())
					{
						FindResultsItemDocument nxtDoc = groups.FirstOrDefault(d => d.OwnerId == nxtDocId);
						if (nxtDoc != null)
						{
							items.Add(nxtDoc);
						}
					}
					// A canceled search keeps its partial results and adds a marker after them.
					if (cancelSearch.Canceled)
					{
						items.Add(new FindResultsText("(Canceled)", this));
					}
				}
			}
			finally
			{
				// In a finally block, so SearchInProgess turns false even if building the results
				// throws.
				cancelSearch = null;				
			}
			// Runs after the flag is cleared, so the parent's button text reflects that no search
			// is running.
			ParentContent.ViewModel.OnPropertyChanged("SearchButtonText");
		}

		/// <summary>
		/// Groups the matches into document, container and expression nodes. A new container node
		/// starts whenever the container differs from the previous item's container, so matches in
		/// containers A, A, B, A (all owned by X) give document X with container nodes A(2), B(1),
		/// A(1). Documents are reused by owner ID. Items whose container is not found are skipped,
		/// and a null Doc yields an empty list.
		/// </summary>
		private List<FindResultsItemDocument> BuildSearchResults(FindReplaceMode mode, IEnumerable<FindItem> results)
		{
			FindResultsItemContainer currContainer = null;
			FindResultsItemDocument currDoc = null;
			List<FindResultsItemDocument> documents = new List<FindResultsItemDocument>();

			if (dataProvider.Doc != null)
			{
				foreach (FindItem item in results)
				{
					// Checked on every item, so cancellation stops the grouping midway and keeps
					// the groups built so far.
					if (cancelSearch.Canceled)
					{
						break;
					}

					// Clears any old highlight so that selection highlighting in
					// FindResultsItemExpression starts from a clean state.
					item.Expression.ClearHighlight();

					Pelvetro.Engine.MemberContainer container = dataProvider.Doc.ActiveLinkList.Get(item.ContainerID);
					if (container != null)
					{
						if (currContainer == null || container != currContainer.Container)
						{
							Pelvetro.Engine.MemberContainer owner = dataProvider.Doc.ActiveLinkList.Owner(container);

							// The owner is looked up only when the container changes; an existing
							// document for that owner is found in the list before a new one is
							// created.
							if (currDoc == null || owner.ID != currDoc.OwnerId)
							{
								currDoc = documents.FirstOrDefault(dItem => dItem.OwnerId == owner.ID);
								if (currDoc == null)
								{
									currDoc = new FindResultsItemDocument(owner, owner.ID, mode, this);
									documents.Add(currDoc);
								}
							}

							currContainer = new FindResultsItemContainer(container, mode, currDoc);
							currDoc.Add(currContainer);
						}
						FindResultsItemExpression expr = new FindResultsItemExpression(item, mode, currContainer);
						currContainer.Add(expr);
					}
				}
			}
			return documents;
		}

		internal void SetContainer(MemberContainer findReplaceContainer)
		{
			container = findReplaceContainer;
		}

		internal void Clear()
		{
			ActiveItem = null;
			items.Clear();
		}

		/// <summary>
		/// Prunes document nodes that have nothing left unreplaced, shuts them down, refreshes the
		/// rest, and shows "(None)" once the tree is empty.
		/// </summary>
		private void RemoveReplaced()
		{
			List<FindResultsItemDocument> toRemove = new List<FindResultsItemDocument>();
			foreach (FindResultsItemDocument doc in items)
			{
				doc.RemoveReplaced();
				if (doc.Removed)
				{
					toRemove.Add(doc);
				}
			}

			// Removal happens in a second pass so that items is not changed while it is being
			// enumerated.
			foreach (FindResultsItemDocument doc in toRemove)
			{
				items.Remove(doc);
				doc.Shutdown();
			}

			foreach (FindResultsItemDocument doc in items)
			{
				doc.Update();
			}

			if (items.Count == 0)
			{
				items.Add(new FindResultsText("(None)", this));
			}

			ViewModel.OnPropertyChanged("Items");
		}

		public override void ExternalCommandComplete(IActionCommand command)
		{
			// Once a ReplaceExpression command finishes, every document refreshes so that its
			// nodes match the changed data.
			if (command.Command == ActionCommandType.ReplaceExpression)
			{
				foreach (FindResultsItemDocument doc in items)
				{
					doc.Update();
				}
			}
			base.ExternalCommandComplete(command);
		}

		protected override void UpdateCommand(IActionCommand command)
		{
			base.UpdateCommand(command);

			// Container commands are aimed at the container passed to SetContainer, not at the one
			// the command already carried.
			if (command is ActionCommandContainer action)
			{
				action.Container = Container;
			}
		}

		public override void ProcessCommand(IActionCommand command)
		{
			// UpdateCommand must run first so the command carries this pane's container when the
			// provider handles it.
			UpdateCommand(command);
			dataProvider.ProcessCommand(command);
		}

		internal override System.Windows.IInputElement MouseElement()
		{
			return View;
		}

		internal override System.Windows.Input.CommandBindingCollection SetupCommands()
		{
			System.Windows.Input.CommandBindingCollection c = base.SetupCommands();
			c.Add(new System.Windows.Input.CommandBinding(CommandList.FindResultsClearCommand, ExecuteFindResultsClear, CanExecuteFindResultsClear));
			c.Add(new System.Windows.Input.CommandBinding(CommandList.FindResultsCheckAllCommand, ExecuteFindResultsCheckAll, CanExecuteFindResultsCheckAll));
			c.Add(new System.Windows.Input.CommandBinding(CommandList.FindResultsUncheckAllCommand, ExecuteFindResultsUncheckAll, CanExecuteFindResultsUncheckAll));
			c.Add(new System.Windows.Input.CommandBinding(CommandList.FindResultsReplaceSelectedCommand, ExecuteFindResultsReplaceSelected, CanExecuteFindResultsReplaceSelected));
			c.Add(new System.Windows.Input.CommandBinding(CommandList.FindResultsReplaceAllCommand, ExecuteFindResultsReplaceAll, CanExecuteFindResultsReplaceAll));

			c.Add(new System.Windows.Input.CommandBinding(CommandList.GoToDefinition, ExecuteGoToDefinition, CanExecuteGoToDefinition));
			c.Add(new System.Windows.Input.CommandBinding(CommandList.GoToExpression, ExecuteGoToExpression, CanExecuteGoToExpression));
			return c;
		}

		private void CanExecuteFindResultsClear(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			// Counts every node, including placeholder text, so Clear is also enabled while
			// "(None)" or "(Searching...)" is showing.
			e.CanExecute = items.Count > 0;
			e.Handled = true;
		}

		private void ExecuteFindResultsClear(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			Clear();
		}

		private void CanExecuteFindResultsReplaceSelected(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			foreach (FindResultsItemDocument doc in items)
			{
				// Checking for "not false" also accepts null (partly checked), so a document with
				// at least one checked match enables Replace Selected.
				if (doc.IsSelected != false)
				{
					e.CanExecute = true;
					break;
				}
			}
			e.Handled = true;
		}

		private void ExecuteFindResultsReplaceSelected(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// Gathers the checked matches from all documents into one command; RemoveReplaced runs
			// even when none were found.
			List<FindItem> find = new List<FindItem>();
			foreach (FindResultsItemDocument doc in items)
			{
				find.AddRange(doc.GetSelected());
			}

			if (find.Count > 0)
			{
				MakeReplacementCommmand cmd = new MakeReplacementCommmand(find);
				ProcessCommand(cmd);
			}

			RemoveReplaced();
			e.Handled = true;
		}

		private void CanExecuteFindResultsReplaceAll(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = items.Count > 0;
			e.Handled = true;
		}

		private void ExecuteFindResultsReplaceAll(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// GetAll ignores the checkboxes, so every listed match is replaced.
			List<FindItem> find = new List<FindItem>();
			foreach (FindResultsItemDocument doc in items)
			{
				find.AddRange(doc.GetAll());
			}

			if (find.Count > 0)
			{
				MakeReplacementCommmand cmd = new MakeReplacementCommmand(find);
				ProcessCommand(cmd);
			}

			RemoveReplaced();
			e.Handled = true;
		}


		private void CanExecuteFindResultsCheckAll(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			foreach (FindResultsItemDocument doc in items)
			{
				// Any document that is not fully checked (false or null) enables Check All.
				if (doc.IsSelected != true)
				{
					e.CanExecute = true;
					break;
				}
			}
			e.Handled = true;
		}

		private void ExecuteFindResultsCheckAll(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			foreach (FindResultsItemDocument doc in items)
			{
				doc.IsSelected = true;
			}
		}

		private void CanExecuteFindResultsUncheckAll(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			foreach (FindResultsItemDocument doc in items)
			{
				if (doc.IsSelected != false)
				{
					e.CanExecute = true;
					break;
				}
			}
			e.Handled = true;
		}

		private void ExecuteFindResultsUncheckAll(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			foreach (FindResultsItemDocument doc in items)
			{
				doc.IsSelected = false;
			}
		}

		internal void CanExecuteGoToDefinition(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		internal void ExecuteGoToDefinition(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// This only marks the event handled when a result node is active; it does not
			// navigate.
			if (ActiveContent is FindResultsItemContent)
			{
				e.Handled = true;
			}
		}

		private void CanExecuteGoToExpression(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		private void ExecuteGoToExpression(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			if (ActiveContent != null)
			{
				// Only expression nodes can navigate. The command goes through ProcessCommand, so
				// UpdateCommand adjusts it before the provider sees it.
				if (ActiveContent is FindResultsItemExpression active)
				{
					GoToExpression goto_cmd = new GoToExpression(active.Container, active.GoToExpr);
					ProcessCommand(goto_cmd);
				}
			}
		}

		internal override void PreviewKeyDown(ProcessKeyGesture processGesture)
		{
			// Tab is marked handled, so no further processing of the key happens for this pane.
			if (processGesture.Gesture.Key == System.Windows.Input.Key.Tab)
			{
				processGesture.Handled = true;
			}
		}

		internal override void ProcessMouseClick(ContentClickInfo info)
		{
			View.Focus();
		}
	}
}
