/*
 * Presents the expression clipboard's entries as a list of item view models and keeps that list in
 * step with the clipboard. After each successful clipboard command, and after each selection
 * change made here, the list is rebuilt from the clipboard's current items. Mouse clicks become
 * plain, control-add or shift-range selections on the clipboard. The Delete key sends a delete
 * command, and a double-click sends a paste command.
 */
using System.Windows.Input;
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlavik.WPF
{
	public class SymClipboardContent : ModuleContentBase
	{
		private readonly ViewModelList<PelvetroClipboardItemViewModel, PelvetroClipboardItemContent> itemList;

		public ObservableCollection<PelvetroClipboardItemViewModel> Items => itemList.Items;
		public override ITypeComparer TypeComparer { get { return DataProvider.TypeComparer; } }

		public SymClipboardContent (IDataProvider dataProvider) : base (null, dataProvider, null)
		{
			itemList = new ViewModelList<PelvetroClipboardItemViewModel, PelvetroClipboardItemContent>();
			ViewModel = new SymClipboardViewModel(this);
			container = new MemberContainer (new SymClipboardMember());
			IsFocusable = false;	// Not automatically part of the keyboard navigation
		}

		public override void Shutdown()
		{
			itemList.Shutdown();
			base.Shutdown();
		}

		/// <summary>
		/// Return true if escape should be ignored after this call and before EscapePressed, else false.
		/// Pre: True
		/// </summary>
		internal override bool EscapeNoneBefore() { return false; }

		protected override void RebuildDisplay()
		{ }

		protected override void SetupHighlight()
		{
			highlight = new SymHighlightClipboard(this);
		}

		/// <summary>
		/// Only successful commands trigger a rebuild. Select and sort also scroll the first
		/// selected item into view; paste, delete, clear and change notices only rebuild.
		/// </summary>
		public override void ExternalCommandComplete(IActionCommand command)
		{
			base.ExternalCommandComplete(command);
			if (command.Status == ActionCommandStatus.Success)
			{
				switch (command.Command)
				{
					case ActionCommandType.ClipboardSelectItem:
					case ActionCommandType.ClipboardSort:
						UpdateClipboard();
						BringSelectedIntoView();
						break;
					case ActionCommandType.ClipboardPaste:
						UpdateClipboard();
						break;
					case ActionCommandType.ClipboardDelete:
						UpdateClipboard();
						break;
					case ActionCommandType.ClipboardClear:
					case ActionCommandType.NotifyClipboardChanged:
						UpdateClipboard();
						break;
				}
			}
		}

		/// <summary>
		/// Clears the list and refills it in the clipboard's order. Each clipboard item's content
		/// is created once and kept on the item, so later rebuilds reuse the same content objects
		/// instead of making new ones.
		/// </summary>
		private void UpdateClipboard ()
		{
		
			itemList.Clear();
			foreach (var actionStep in SymExpressionClipboard.Items)
			{
				if (actionStep.Content == null)
				{
					actionStep.Content = new PelvetroClipboardItemContent(actionStep, this);
				}

				itemList.Add(actionStep.Content);

			}
		}

		private void BringSelectedIntoView()
		{
			// Looks for the first selected item in list order; if none is selected, nothing
			// scrolls.
			itemList.FirstOrDefault(item => item.Item.Selected)?.BringIntoView();		
		}

		internal override IEnumerable<MathExpressionContent> GetExpressionList()
		{
			foreach (var clipboardItemContent in itemList)
			{
				yield return clipboardItemContent.Expression;
			}
		}

		internal override IEnumerable<ContentBase> GetContentList()
		{
			foreach(var item in itemList)
			{
				yield return item.Expression;
			}
		}

		internal override int GetItemIndex (ContentBase nxtExpr)
		{
			// Returns 0 for any expression passed in.
			return 0;
		}


		internal override bool CanPaste()
		{
			return false;
		}

		internal void Select(SymExpressionClipboardItem item)
		{
			SymExpressionClipboard.Select(item);
			UpdateClipboard();
		}

		internal void SelectControl(SymExpressionClipboardItem item)
		{
			itemList.First(i => i.Item == item);
			SymExpressionClipboard.SelectAdd(new List<SymExpressionClipboardItem>() { item });
			UpdateClipboard();
		}

		internal void SelectShift(SymExpressionClipboardItem item)
		{
				
			// Stays -1 when nothing is selected yet, so the loop below starts at index 0 and
			// selects everything up to the clicked item.
			int lastSelectedIndex = -1;		// Result of no items so far

			var lastSelectedItem = SymExpressionClipboard.LastSelected();
			if (lastSelectedItem != null)
			{
				// Single throws if the last selected item is absent from the list or appears more
				// than once.
				var selected = itemList.Single(nxt => nxt.Item == lastSelectedItem);
				lastSelectedIndex = itemList.IndexOf(selected);
			}
		

			var clickedItem = itemList.First(i => i.Item == item);
			int clickedIndex = itemList.IndexOf(clickedItem);

			// Example: last selected at 5 and clicked at 2 gives a loop from 2 to 5. Last selected
			// at 2 and clicked at 5 gives 3 to 5, since index 2 is already selected.
			if (lastSelectedIndex > clickedIndex)
			{
				int swapIndex = clickedIndex;
				clickedIndex = lastSelectedIndex;
				lastSelectedIndex = swapIndex - 1;  // Start allso the last selected one, swapped		+1 below covers case where there are no selected items so far
			}			

			var selectedItems = new List<SymExpressionClipboardItem>();
			for (int i = lastSelectedIndex + 1; i <= clickedIndex; i++)
			{
				selectedItems.Add(itemList[i].Item);
			}

			SymExpressionClipboard.SelectAdd(selectedItems);
			UpdateClipboard();

		}


		public override void SetKeyboardFocus ()
		{
		}

		internal override void PreviewKeyDown(ProcessKeyGesture processGesture)
		{
			// Only a plain Delete is handled; Delete with any modifier key is ignored.
			if (processGesture.Gesture.Key == Key.Delete && processGesture.Gesture.Modifiers == 0)
			{
				var commandAction = new DeleteClipboardCommand();
				ProcessCommand(commandAction);
			}
		}

		internal override void MouseLeftDoubleClick(ContentClickInfo info)
		{
			var paste = new PasteClipboardCommand();
			ProcessCommand(paste);
		}
	}
}
