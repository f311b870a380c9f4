/*
 * Models one namespace of an object module in the editor: its NamespaceDefinition expression,
 * followed by the contents of the objects defined in it. Display generation, rendering, rendering
 * tasks, save preparation and find-and-replace visit the expression first and then each object in
 * list order. Clipboard, delete and active-content handling act on the namespace itself when it is
 * highlighted, and otherwise delegate to the first highlighted object. Insert and Enter add a
 * sibling namespace through the parent module, and Ctrl+Insert adds an object at the end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Zenlavik.WPF
{
	/// <summary>
	/// One namespace of an object module: its namespace definition expression and the objects defined in it.
	/// </summary>
	public class ObjectModuleNamespaceContent : HighlightedContentBase, IEnumerable<ObjectModuleItemContent>
	{
		/// <summary>
		/// Items exposes this list's view-model collection for binding, while the content methods
		/// iterate the item contents.
		/// </summary>
		private readonly HighlightableList<ObjectModuleItemViewModel, ObjectModuleItemContent> items;

		public ObjectModuleNamespace ModuleNamespace { get; }
		public NamespaceExpressionContent NamespaceExpression { get; }
		public ObservableCollection<ObjectModuleItemViewModel> Items => items.Items;

		public Brush Background => Highlight ? Brushes.Beige : Brushes.Transparent;

		/// <summary>
		/// True when the namespace expression or any object needs re-rendering.
		/// </summary>
		public override bool RenderingChanged =>
			NamespaceExpression.RenderingChanged || items.Any(item => item.RenderingChanged);

		public ObjectModuleNamespaceContent(ObjectModuleNamespace moduleNamespace, ContentBase parentContent) : base(parentContent)
		{
			ModuleNamespace = moduleNamespace;
			NamespaceExpression = new NamespaceExpressionContent(moduleNamespace, this);
			items = new HighlightableList<ObjectModuleItemViewModel, ObjectModuleItemContent>();
			foreach (ObjectModuleItem item in moduleNamespace.ItemList)
				items.Add(new ObjectModuleItemContent(item, this));

			ViewModel = new ObjectModuleNamespaceViewModel(this);
		}

		public IEnumerator<ObjectModuleItemContent> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Insert(int index, ObjectModuleItemContent itemContent)
		{
			// An out-of-range index appends: with 3 objects, an index of -1 or 5 inserts at 3.
			if (index < 0 || index > items.Count)
				index = items.Count;
			items.Insert(index, itemContent);
		}

		public int RemoveItem(ObjectModuleItemContent itemContent)
		{
			// The position is read before removal, because the item can no longer be found
			// afterwards.
			int index = items.IndexOf(itemContent);
			items.Remove(itemContent);
			return index;
		}

		internal ObjectModuleItemContent Find(ModuleItem item)
		{
			return items.FirstOrDefault(content => content.ObjectItem.Item == item);
		}

		/// <summary>
		/// Reloads the lists of other definitions for the objects with the given name (all objects for -1).
		/// </summary>
		internal void UpdateExtensions(int nameId)
		{
			foreach (ObjectModuleItemContent item in items)
			{
				if (nameId == -1 || item.ObjectItem.Item.NameID == nameId)
					item.BuildExtensionList();
			}
		}

		internal bool HighlightGoToExpr(GoToExpression gotoExpr)
		{
			// The namespace expression is tested first. On a match it is highlighted, flagged to
			// scroll into view and marked for re-rendering, and the objects are not searched.
			if (ModuleNamespace.NamespaceExpr == gotoExpr.Expr)
			{
				NamespaceExpression.SetHighlight();
				NamespaceExpression.BringIntoViewFlag = true;
				NamespaceExpression.SetRenderingChanged(true);
				return true;
			}
			// Any stops at the first object that reports a match, so later objects are not asked.
			return items.Any(item => item.HighlightGoToExpr(gotoExpr));
		}

		internal ContentBase GetActiveContent()
		{
			// The order of preference is the namespace itself, then its expression, then the
			// active content of the first highlighted object. With nothing highlighted, the
			// namespace is returned.
			if (Highlight)
				return this;
			if (NamespaceExpression.HasHighlight())
				return NamespaceExpression;
			ObjectModuleItemContent item = items.FirstOrDefault(i => i.HasHighlight());
			return item?.GetActiveContent() ?? this;
		}

		public override void Shutdown()
		{
			items.Shutdown();
			NamespaceExpression.Shutdown();
			base.Shutdown();
		}

		internal override void GenerateDisplay(bool normalPriority = true)
		{
			NamespaceExpression.GenerateDisplay(normalPriority);
			foreach (ObjectModuleItemContent item in items)
				item.GenerateDisplay(normalPriority);
		}

		public override void UpdateRendering()
		{
			NamespaceExpression.UpdateRendering();
			foreach (ObjectModuleItemContent item in items)
				item.UpdateRendering();
		}

		public override IEnumerable<GenerateRenderingTask> BuildRenderingTasks()
		{
			foreach (GenerateRenderingTask task in NamespaceExpression.BuildRenderingTasks())
				yield return task;
			foreach (ObjectModuleItemContent item in items)
			{
				foreach (GenerateRenderingTask task in item.BuildRenderingTasks())
					yield return task;
			}
		}

		internal override bool HasBringIntoViewFlag()
		{
			// Nested flags of each object count as well, so a flag set deeper inside an object
			// still reports true here.
			return BringIntoViewFlag || NamespaceExpression.BringIntoViewFlag || items.Any(item => item.BringIntoViewFlag || item.HasBringIntoViewFlag());
		}

		internal override void BringIntoView()
		{
			base.BringIntoView();
			NamespaceExpression.BringIntoView();
			foreach (ObjectModuleItemContent item in items)
				item.BringIntoView();
		}

		internal override void UpdateBeforeSave()
		{
			NamespaceExpression.UpdateBeforeSave();
			foreach (ObjectModuleItemContent item in items)
				item.UpdateBeforeSave();
		}

		internal override bool HasHighlight()
		{
			return base.HasHighlight() || NamespaceExpression.HasHighlight() || items.HasHighlight();
		}

		internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
		{
			// The children are cleared before the base. Background is notified afterwards because
			// it is computed from Highlight and has no setter.
			NamespaceExpression.ClearHighlight(excludedItems);
			foreach (ObjectModuleItemContent item in items)
				item.ClearHighlight(excludedItems);
			base.ClearHighlight(excludedItems);
			ViewModel.OnPropertyChanged("Background");
		}

		internal override void SetHighlight()
		{
			base.SetHighlight();
			ViewModel.OnPropertyChanged("Background");
		}

		internal override IEnumerable<ContentBase> GetHighlightedItems()
		{
			// Yields the highlighted expression, then each highlighted object followed by its
			// highlighted descendants, in list order.
			if (NamespaceExpression.HasHighlight())
				yield return NamespaceExpression;
			foreach (ObjectModuleItemContent item in items)
			{
				if (item.Highlight)
					yield return item;
				foreach (ContentBase child in item.GetHighlightedItems())
					yield return child;
			}
		}

		internal override bool HasID(int id)
		{
			return NamespaceExpression.HasID(id) || items.HasID(id) || base.HasID(id);
		}

		internal override bool RemovedById(int id, bool newUndoGroup)
		{
			bool result = false;
			// Loops over a copy of the list so the loop is unaffected if removing by id changes
			// the object list. The results are OR-ed, so true means at least one object removed
			// something.
			foreach (ObjectModuleItemContent item in items.ToList())
			{
				if (item.HasID(id))
					result |= item.RemovedById(id, newUndoGroup);
			}
			return result;
		}

		internal override bool UpdateAfterFindReplace(FindItem findItem)
		{
			bool hasChanged = NamespaceExpression.UpdateAfterFindReplace(findItem);
			// Uses an if rather than a short-circuiting ||, so every object gets the
			// find-and-replace update even after an earlier one reported a change.
			foreach (ObjectModuleItemContent item in items)
			{
				if (item.UpdateAfterFindReplace(findItem))
					hasChanged = true;
			}
			return hasChanged;
		}

		internal override IEnumerable<MathExpressionContent> GetExpressionList()
		{
			yield return NamespaceExpression;
			foreach (ObjectModuleItemContent item in items)
			{
				foreach (MathExpressionContent expr in item.GetExpressionList())
					yield return expr;
			}
		}

		internal override IEnumerable<ContentBase> GetContentList()
		{
			yield return NamespaceExpression;
			foreach (ObjectModuleItemContent item in items)
			{
				yield return item;
				foreach (ContentBase child in item.GetContentList())
					yield return child;
			}
		}

		internal override IEnumerable<PelvetroClipboardFormat> SupportedClipboardFormats()
		{
			yield return PelvetroClipboardFormat.ObjectModuleNamespace;
		}

		internal override string ClipboardData(PelvetroClipboardFormat format)
		{
			// The whole namespace is copied as XML only when the namespace itself is highlighted.
			// Otherwise the first highlighted object, or the highlighted expression, supplies the
			// data; null means there is nothing to copy.
			if (format == PelvetroClipboardFormat.ObjectModuleNamespace && Highlight)
				return ModuleNamespace.ToXml().ToString();
			ObjectModuleItemContent item = items.FirstOrDefault(i => i.HasHighlight());
			if (item != null)
				return item.ClipboardData(format);
			return NamespaceExpression.HasHighlight() ? NamespaceExpression.ClipboardData(format) : null;
		}

		internal override bool DeleteNoneBefore()
		{
			if (Highlight)
			{
				// A highlighted namespace removes itself from its parent. Otherwise deletion goes
				// to the first highlighted object, and false means nothing was deleted.
				ParentContent.Remove(this);
				return true;
			}
			ObjectModuleItemContent item = items.FirstOrDefault(i => i.HasHighlight());
			return item != null && item.DeleteNoneBefore();
		}

		// the namespace's menu: Ctrl+Insert a new object in it, Insert a new namespace before it, Enter one after it
		internal override bool InsertControl()
		{
			// The insert position is items.Count, after the last object.
			if (Editable)
				ProcessCommand(new ObjectModuleInsertObject(null, items.Count, this));
			else
				NotEditableMessage();
			// The key is reported as handled even when only the not-editable message is shown.
			return true;
		}

		internal override bool Insert() => InsertNamespace(0);

		internal override bool Enter() => InsertNamespace(1);

		private bool InsertNamespace(int offset)
		{
			if (Editable && ParentContent is ObjectModuleContent module)
			{
				// Offset 0 inserts before this namespace and 1 after it: for a namespace at index
				// 2, Insert adds at 2 and Enter at 3. A parent that is not an object module gets
				// the not-editable message.
				module.ProcessCommand(new ObjectModuleInsertNamespace(null, module.Module.IndexOf(ModuleNamespace) + offset, module));
				module.ProcessCommand(new NotifyHighlightChange(false));
			}
			else
				NotEditableMessage();
			return true;
		}

		public override MathInfo ToSym()
		{
			// The summary carries a registered "ObjectModuleNamespace" name, with the namespace
			// expression's own summary added to it.
			MathInfo resultInfo = new MathInfo(MathCommon.NameList.RegisterName("ObjectModuleNamespace", "UITest"), null, null, Predefined.TypeObject, TypeComparer);
			return resultInfo.Add(NamespaceExpression.ToSym());
		}
	}

	/// <summary>
	/// The namespace definition expression of an object module namespace: NamespaceDefinition(namespace).
	/// </summary>
	public class NamespaceExpressionContent : MathExpressionContent
	{
		private readonly ObjectModuleNamespace moduleNamespace;

		public NamespaceExpressionContent(ObjectModuleNamespace moduleNamespace, ContentBase parentContent)
			: base(new MathOnlyObj(NamesCode.NamespaceDefinition) { moduleNamespace.NamespaceExpr }, ObjectModuleNamespaceDefinitionContextMenu.Menu, parentContent)
		{
			this.moduleNamespace = moduleNamespace;
		}

		internal override DocumentReplaceExpression GetReplaceExprCommand(ExpressionReplacement replacement)
		{
			// Replacements edited in this expression are written back to the namespace through a
			// namespace-specific replace command.
			return new DocumentReplaceNamespaceExpression(replacement, moduleNamespace);
		}
	}
}
