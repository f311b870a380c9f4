/*
 * Builds the content and view model behind one object entry in a namespace list in WPF.
 * ObjectModuleItemContent owns the entry's type expression, clauses, properties and renderings,
 * plus links to other definitions of the same object, and ObjectModuleItemViewModel exposes these
 * to bindings. Query calls such as highlight, ID and active-content lookups walk the children in a
 * fixed order and return at the first match, while display, rendering, save and shutdown calls
 * visit every child. Edits are sent as action commands through ProcessCommand, and view state is
 * refreshed by raising property-changed names. Name and description editing uses originalName and
 * Status: a command caches the current text and enters an edit state, then the edit box's
 * EndEditing commits or restores the cached text and returns to View.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Zenlavik.WPF
{
	/// <summary>
	/// Content node for one object module item, with child content for its type expression,
	/// clauses, properties and renderings, and the links to sibling definitions.
	/// </summary>
	public class ObjectModuleItemContent : HighlightedContentBase
	{
		#region Private fields
		/// <summary>
		/// Also holds the Description while a description edit is open, because
		/// ExecuteEditObjectDescription stores Description here and EndEditing restores it from
		/// here.
		/// </summary>
		private string originalName;                    //!< Temporary cache for the DisplayName value.
		ObjectModuleItemViewModel viewModel;            //!< View model for this item.
		#endregion

		#region Public information

		/// <summary>
		/// Child content for the item's type definition; it is first in every highlight and go-to
		/// check, ahead of the lists.
		/// </summary>
		public MathTypeExpressionContent TypeExpression;
		public ObjectModuleRenderingContent Renderings;
		public string Description;

        // Name that appears in list
        public string DisplayName;

        #endregion

        #region Public properties
        /// <summary>
        /// Direct cast, so any parent that is not an ObjectModuleNamespaceContent throws
        /// InvalidCastException when this property is read, as in Enter, Insert and
        /// DeleteNoneBefore.
        /// </summary>
        private ObjectModuleNamespaceContent ParentNamespaceContent => (ObjectModuleNamespaceContent)ParentContent;
        public ObjectModuleItem ObjectItem { get; private set; }
        /// <summary>
        /// Links to the other module items that define the same object, rebuilt by
        /// BuildExtensionList.
        /// </summary>
        private readonly ViewModelList<ObjectDefinitionLinkViewModel, ObjectDefinitionLinkContent> extensions;
        public ObservableCollection<ObjectDefinitionLinkViewModel> Extensions => extensions.Items;
        private readonly HighlightableList<MathExpressionViewModel, ObjectClauseContent> clauses;
        public ObservableCollection<MathExpressionViewModel> Clauses => clauses.Items;
        private readonly HighlightableList<MathExpressionViewModel, MathPropertyContent> properties;
        public ObservableCollection<MathExpressionViewModel> Properties => properties.Items;
        public Brush DescriptionLeadingBox { get; set; }
        /// <summary>
        /// Read from the model's HasProperties flag, not from the count of the properties list, so
        /// the two can disagree until the model changes.
        /// </summary>
        public bool HasVisibleProperties =>
			ObjectItem.Item.HasProperties;

		/// <summary>
		/// Boolean used to set the individual enabled states of clauses.
		/// </summary>
		public bool ClausesEnabled
		{
			// True when at least one clause is enabled; an empty clause list gives false.
			get => clauses.FirstOrDefault(e => e.Enabled) != null;
			set
			{
				// Applies the same value to every clause, so after a set the getter returns that
				// value unless there are no clauses.
				foreach (var item in clauses)
					item.Enabled = value;
			}
		}
		#endregion

		#region ObjectModuleItemStatus
		private ObjectModuleItemStatus status;           //!< Indicator for the current state of the item.

		/// <summary>
		/// Used to determine if the FrameworkElement is in view mode
		/// or if it is in edit name/description mode.
		/// </summary>
		public ObjectModuleItemStatus Status
		{
			get => status;
			set
			{
				// UpdateProperties runs on every set, even when the value is unchanged, so
				// bindings for name and description visibility always refresh.
				status = value;
				UpdateProperties();
			}
		}
		#endregion

		#region Status Property (Background)
		/// <summary>
		/// Used to determine if the FrameworkElement is currently
		/// highlighted.  If the item is highlighted it will return
		/// a Beige color; otherwise it will appear transparent.
		/// </summary>
		public Brush Background
		{
			get
			{
				// Computed on every read from Highlight, so SetHighlight and ClearHighlight must
				// raise "Background" for the view to see the change.
				if (Highlight)
					return Brushes.Beige;
				else
					return Brushes.Transparent;
			}
		}
		#endregion

		#region RenderingChanged
		/// <summary>
		/// Used by MathDisplay to determine what needs to be updated.
		/// Boolean is true if the item has been updated.
		/// </summary>
		public override bool RenderingChanged
		{
			get
			{
				// Short-circuits in the order type expression, clauses, properties, renderings;
				// true as soon as any part reports a change.
				if (TypeExpression.RenderingChanged)
					return true;

				foreach (var clauseContent in clauses)
				{
					if (clauseContent.RenderingChanged)
						return true;
				}

				foreach (var expression in properties)
				{
					if (expression.RenderingChanged)
						return true;
				}

				return Renderings.RenderingChanged;
			}
		}
		#endregion

		public ObjectModuleItemContent(ObjectModuleItem item, ContentBase parentContent) : base(parentContent)
		{
			// The item is set first because the children and BuildExtensionList read it during
			// construction.
			ObjectItem = item;

			// The lists are created before any child is added to them and before
			// BuildExtensionList clears the extensions list.
			properties = new HighlightableList<MathExpressionViewModel, MathPropertyContent>();
			clauses = new HighlightableList<MathExpressionViewModel, ObjectClauseContent>();
			extensions = new ViewModelList<ObjectDefinitionLinkViewModel, ObjectDefinitionLinkContent>();

			TypeExpression = new MathTypeExpressionContent(item.Item.TypeDefinition.TypeDefinition, ObjectModuleTypeDefinitionContextMenu.Menu, this);

			DisplayName = item.Item.Name;
			// Starts the cache at the model name so a cancelled edit can fall back to it.
			originalName = DisplayName;
			Description = item.Item.Description;
			Renderings = new ObjectModuleRenderingContent(item, this);
			DescriptionLeadingBox = ResourceManager.PropertyLeadBox;

			// Needs ObjectItem to be set, because GetObjectDefinition searches the definitions by
			// its NameID.
			BuildExtensionList();

			foreach (ObjectProperty prop in item.Item.Properties)
				properties.Add(new MathPropertyContent(prop, this));

			// Function can be null, in which case the item has no clauses and FunctionVisibility
			// collapses.
			if (item.Item.Function != null)
			{
				foreach (ObjectClause clause in item.Item.Function)
				{
					ObjectClauseContent clauseContent = new ObjectClauseContent(clause, this);
					clauses.Add(clauseContent);
				}
			}

			// Created last, once every list is filled; its constructor also points this content's
			// ViewModel at it.
			viewModel = new ObjectModuleItemViewModel(this);
			ViewModel = viewModel;
		}

		internal override bool HasBringIntoViewFlag()
		{
			// Same part order as RenderingChanged except that properties come before clauses; true
			// when any part still wants to be scrolled into view.
			if (TypeExpression.BringIntoViewFlag)
				return true;

			foreach (MathPropertyContent prop in properties)
			{
				if (prop.HasBringIntoViewFlag())
					return true;
			}

			foreach (ObjectClauseContent clause in clauses)
			{
				if (clause.HasBringIntoViewFlag())
					return true;
			}

			return false;
		}

		internal override void BringIntoView()
		{
			// Scrolls this entry first, then asks each part to scroll itself.
			base.BringIntoView();

			TypeExpression.BringIntoView();

			foreach (MathPropertyContent prop in properties)
				prop.BringIntoView();

			foreach (ObjectClauseContent clause in clauses)
				clause.BringIntoView();
		}

		/// <summary>
		/// Returns the highlighted part, checking type expression, properties, then clauses. If
		/// none of these is highlighted, it returns the active part of the renderings when they
		/// hold a highlight, and otherwise this item.
		/// </summary>
		internal ContentBase GetActiveContent()
		{
			if (TypeExpression.HasHighlight())
				return TypeExpression;

			foreach (MathPropertyContent prop in properties)
			{
				if (prop.HasHighlight())
					return prop;
			}

			foreach (ObjectClauseContent clause in clauses)
			{
				if (clause.HasHighlight())
					return clause;
			}

			if (!Renderings.HasHighlight())
				return this;
			return Renderings.GetActiveContent();
		}

		/// <summary>
		/// Loads (or reloads) the list of definitions that define this object.
		/// </summary>
		internal void BuildExtensionList()
		{
			// Clearing first keeps repeated calls from adding the same links twice.
			this.extensions.Clear();

			// If it is in a field, we need to display other definitions of it.
			// Otherwise we are done.
			MathObjectDefinition objectDefinition = GetObjectDefinition();
			if (objectDefinition != null)
			{
				// Orders the definitions by DataProvider.LibraryOrderIndex of each owner, smallest
				// first, so links follow library order.
				IEnumerable<ModuleItemContainer> query =
					from mic in objectDefinition.ModuleItems
					orderby DataProvider.LibraryOrderIndex(mic.Owner.ID) ascending
					select mic;

				// This local hides the field of the same name, so the field is reached only
				// through this.extensions in the loop.
				var extensions = query.ToList();
				foreach (var item in extensions)
				{
					if (item.ObjectItem != this.ObjectItem && item.ObjectItem.Autogenerated == false)
					{
						ObjectDefinitionLinkContent extension = new ObjectDefinitionLinkContent(item, this);
						this.extensions.Add(extension);
					}
				}
			}
		}

		/// <summary>
		/// Retrieves the definition that uses this object module.
		/// </summary>
		/// <returns>A MathObjectDefinition if found, otherwise null.</returns>
		private MathObjectDefinition GetObjectDefinition()
		{
			// The NameID selects the candidate list; a match then needs the module item itself,
			// compared with ==, not just the same name.
			int objectNameID = ObjectItem.Item.NameID;
			IObjectTypeList objectDefinitions = DataProvider.GetObjectDefinitionList(objectNameID);

			if (objectDefinitions != null)
			{
				// Only MathObjectDefinition entries are searched, and the first one containing
				// this item wins; a null list or no match gives null.
				foreach (IObjectDefinition objectDefinition in objectDefinitions.Items)
				{
					if (objectDefinition is MathObjectDefinition objdef)
					{
						foreach (ModuleItemContainer objectModuleItem in objdef.ModuleItems)
						{
							if (objectModuleItem.ObjectItem == ObjectItem)
								return objdef;
						}
					}
				}
			}

			return null;
		}

		#region Shutdown
		public override void Shutdown()
		{
			// Children are shut down before base.Shutdown, and the order is links, clauses,
			// properties, type expression, renderings.
			extensions.Shutdown();
			clauses.Shutdown();
			properties.Shutdown();
			TypeExpression.Shutdown();
			Renderings.Shutdown();

			base.Shutdown();
		}
		#endregion   // Shutdown

		#region GenerateDisplay
		internal override void GenerateDisplay(bool normalPriority = true)
		{
			// Unlike the query methods, this visits every part and passes the same priority to
			// each.
			TypeExpression.GenerateDisplay(normalPriority);
			foreach (ObjectClauseContent clauseContent in clauses)
				clauseContent.GenerateDisplay(normalPriority);
			foreach (MathPropertyContent prop in properties)
				prop.GenerateDisplay(normalPriority);
			Renderings.GenerateDisplay(normalPriority);
		}
		#endregion   // GenerateDisplay

		#region UpdateRendering
		public override void UpdateRendering()
		{
			// Visits every part in the same order as GenerateDisplay.
			TypeExpression.UpdateRendering();
			foreach (ObjectClauseContent clauseContent in clauses)
				clauseContent.UpdateRendering();
			foreach (MathPropertyContent prop in properties)
				prop.UpdateRendering();
			Renderings.UpdateRendering();
		}
		#endregion   // UpdateRendering

		#region SetupCommands
		internal override CommandBindingCollection SetupCommands()
		{
			// Adds three bindings to those from the base class; Browse has no CanExecute handler.
			CommandBindingCollection bindings = base.SetupCommands();

			bindings.Add(
				new CommandBinding(
					CommandList.EditObjectDescriptionCommand,
					ExecuteEditObjectDescription,
					CanExecuteEditObjectDescription));

			bindings.Add(
				new CommandBinding(
					CommandList.RenameObjectCommand,
					ExecuteRenameObject,
					CanExecuteRenameObject));

			bindings.Add(
				new CommandBinding(
					CommandList.BrowseObjectCommand,
					ExecuteBrowseObject));

			return bindings;
		}
		#endregion   // SetupCommands

		#region CommandComplete
		public override void CommandComplete(IActionCommand command)
		{
			// After an ObjectModuleItemInsert command, the rendering expressions and the name and
			// description bindings are refreshed before the base handling runs.
			if (command.Command == ActionCommandType.ObjectModuleItemInsert)
			{
				Renderings.UpdateRenderingExpressions();
				UpdateProperties();
			}

			base.CommandComplete(command);
		}
		#endregion   // CommandComplete

		#region BuildRenderingTasks
		public override IEnumerable<GenerateRenderingTask> BuildRenderingTasks()
		{
			// Child tasks come first. Because the sequence is lazy, RenderingChanged is read only
			// after every child task has been enumerated, and this item adds its own task at
			// Background priority only when something changed.
			foreach (MathExpressionContent expr in GetExpressionList())
			{
				foreach (GenerateRenderingTask task in expr.BuildRenderingTasks())
					yield return task;
			}

			if (RenderingChanged)
				yield return new GenerateRenderingTask(this, null, DispatcherPriority.Background);
		}
		#endregion   // BuildRenderingTasks

		#region HasHighlight
		internal override bool HasHighlight()
		{
			// Checks renderings, clauses, properties, type expression, then this item's own
			// highlight.
			if (Renderings.HasHighlight())
				return true;

			if (clauses.HasHighlight())
				return true;

			if (properties.HasHighlight())
				return true;

			if (TypeExpression.HasHighlight())
				return true;

			return base.HasHighlight();
		}
		#endregion   // HasHighlight

		#region ClearHighlight
		internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
		{
			// Clears every part, each honouring the excluded items, and then this item.
			Renderings.ClearHighlight(excludedItems);

			foreach (ObjectClauseContent clause in clauses)
				clause.ClearHighlight(excludedItems);

			foreach (MathPropertyContent prop in properties)
				prop.ClearHighlight(excludedItems);

			TypeExpression.ClearHighlight(excludedItems);

			base.ClearHighlight(excludedItems);

			// Background is derived from Highlight, so the view must be told it changed.
			ViewModel.OnPropertyChanged("Background");
		}
		#endregion   // ClearHighlight

		#region SetHighlight
		internal override void SetHighlight()
		{
			base.SetHighlight();

			ViewModel.OnPropertyChanged("Background");
		}
		#endregion   // SetHighlight

		#region GetHighlightedItems
		internal override IEnumerable<ContentBase> GetHighlightedItems()
		{
			// Yields highlighted links, then what the renderings report, then highlighted clauses
			// and properties, and finally the type expression.
			foreach (var extension in this.extensions)
			{
				if (extension.HasHighlight())
					yield return extension;
			}

			foreach (ContentBase item in Renderings.GetHighlightedItems())
				yield return item;

			foreach (ObjectClauseContent clause in clauses)
			{
				if (clause.HasHighlight())
					yield return clause;
			}

			foreach (MathPropertyContent prop in properties)
			{
				if (prop.HasHighlight())
					yield return prop;
			}

			if (TypeExpression.HasHighlight())
				yield return TypeExpression;
		}
		#endregion   // GetHighlightedItems

		#region IsFindReplaceEnabled
		internal override bool IsFindReplaceEnabled()
		{
			return true;
		}
		#endregion   // IsFindReplaceEnabled

		#region GetFindExpression
		internal override MathOnlyObj GetFindExpression()
		{
			// The first highlighted part supplies the search term. With nothing highlighted, the
			// term is built from the object's NameID and type definition.
			ContentBase firstItem = GetHighlightedItems().FirstOrDefault();
			if (firstItem == null)
				return MathCommon.NewFindExpression(ObjectItem.Item.NameID, ObjectItem.Item.TypeDefinition);

			return firstItem.GetFindExpression();
		}
		#endregion   // GetFindExpression

		#region HasID
		internal override bool HasID(int id)
		{
			// Same order as HasHighlight; the base check runs last.
			if (Renderings.HasID(id))
				return true;

			if (clauses.HasID(id))
				return true;

			if (properties.HasID(id))
				return true;

			if (TypeExpression.HasID(id))
				return true;

			return base.HasID(id);
		}
		#endregion   // HasID

		#region RemovedById
		internal override bool RemovedById(int id, bool newUndoGroup)
		{
			// Only clauses and properties can be removed by ID. The first match becomes a remove
			// command carrying NewUndoGroup, and the result is false when no clause or property
			// has the ID.
			foreach (ObjectClauseContent clauseContent in clauses)
			{
				if (clauseContent.HasID(id))
				{
					ObjectModuleItemRemoveClause command =
						new ObjectModuleItemRemoveClause(clauseContent, this)
						{ NewUndoGroup = newUndoGroup };

					ProcessCommand(command);

					return true;
				}
			}

			foreach (MathPropertyContent propContent in properties)
			{
				if (propContent.HasID(id))
				{
					ObjectModuleItemRemoveProperty command =
						new ObjectModuleItemRemoveProperty(propContent, this)
						{ NewUndoGroup = newUndoGroup };

					ProcessCommand(command);

					return true;
				}
			}

			return false;
		}
		#endregion   // RemovedById

		#region UpdateAfterFindReplace
		internal override bool UpdateAfterFindReplace(FindItem findItem)
		{
			// Every part is visited, with no short-circuit, so all matches are updated; hasChanged
			// is true if any part changed. The renderings are not included.
			bool hasChanged = TypeExpression.UpdateAfterFindReplace(findItem);

			foreach (ObjectClauseContent clause in clauses)
			{
				if (clause.UpdateAfterFindReplace(findItem))
					hasChanged = true;
			}

			foreach (MathPropertyContent prop in properties)
			{
				if (prop.UpdateAfterFindReplace(findItem))
					hasChanged = true;
			}

			return hasChanged;
		}
		#endregion   // UpdateAfterFindReplace

		#region InsertClause
		public void InsertClause(ObjectClauseContent clauseContent, int insertIndex)
		{
			// Raises FunctionVisibility because an insert can take the clause count from 0 to 1.
			clauses.Insert(insertIndex, clauseContent);
			ViewModel.OnPropertyChanged("FunctionVisibility");
		}
		#endregion   // InsertClause

		#region DeleteClause
		public void DeleteClause(int deleteIndex)
		{
			clauses.RemoveAt(deleteIndex);
			ViewModel.OnPropertyChanged("FunctionVisibility");
		}
		#endregion   // DeleteClause

		#region DeleteProperty
		/// <summary>
		/// Returns the index the property had, which InsertProperty accepts to put it back at the
		/// same place.
		/// </summary>
		public int DeleteProperty(MathPropertyContent propertyContent)
		{
			// NOTE: function should only be used to remove Clause and Properties from their
			//       current position in the list

			int deleteIndex = properties.IndexOf(propertyContent);
			properties.RemoveAt(deleteIndex);
			ViewModel.OnPropertyChanged("PropertiesVisibility");
			return deleteIndex;
		}
		#endregion   // DeleteProperty

		#region InsertProperty
		internal void InsertProperty(int insertIndex, MathPropertyContent propertyContent)
		{
			// Clears the highlight through the parent before changing the list.
			ClearParentHighlight();

			// A negative index appends to the end of the list, so -1 adds the property as the last
			// one.
			if (insertIndex < 0)
			{
				properties.Add(propertyContent);
				return;
			}

			properties.Insert(insertIndex, propertyContent);
		}
		#endregion   // InsertProperty

		#region UpdateProperties
		/// <summary>
		/// Sets any properties in ObjectModuleItemViewModel to
		/// updated which need to change according to a new state.
		/// </summary>
		internal void UpdateProperties()
		{
			// Raises every view-model property that depends on Status, DisplayName or Description;
			// the edit-box and visibility bindings read these.
			viewModel.OnPropertyChanged("DisplayName");
			viewModel.OnPropertyChanged("IsEditingName");
			viewModel.OnPropertyChanged("NameTextVisibility");
			viewModel.OnPropertyChanged("IsEditingDescription");
			viewModel.OnPropertyChanged("DescriptionTextVisibility");
			viewModel.OnPropertyChanged("Description");
			viewModel.OnPropertyChanged("DescriptionBlockVisibility");
		}
		#endregion   // UpdateProperties

		#region EndEditing

		/// <summary>
		/// Sets the state back to View mode.
		/// </summary>
		internal void EndEditing(object sender, System.Windows.RoutedEventArgs e)
		{
			// Only an InPlaceEditBox sender does anything; any other sender is ignored.
			if (sender is InPlaceEditBox editBox)
			{
				// Hide the edit box and show the text
				editBox.Visibility = System.Windows.Visibility.Collapsed;

				if (editBox.IsEdited)
				{
					// Resets the flag before the command runs, so a later end of editing without
					// changes takes the cancel path.
					editBox.IsEdited = false;

                    // Edit boxes are told apart by their element name; any name other than the two
                    // known ones throws.
                    if (editBox.Name == "nameEditBox")
                    {
                        // The rename goes through a command; when its validation fails, the edited
                        // DisplayName is replaced by the cached name.
                        ObjectModuleItemUpdateName command = new ObjectModuleItemUpdateName(this, editBox.Text);
                        ProcessCommand(command);

						// Update the Name if the command was not Valid
						if (!command.Validation.Valid)
						{
							DisplayName = originalName;
							ViewModel.OnPropertyChanged("DisplayName");
						}
                    }
					else if (editBox.Name == "descriptionEditBox")
					{
						ObjectModuleItemUpdateDescription command = new ObjectModuleItemUpdateDescription(this, editBox.Text);
						ProcessCommand(command);
					}
					else
						throw new NotImplementedException();
				}
				else
				{
					// Cancel path: originalName holds whichever value this edit began from, so it
					// restores the name or the description.
					if (editBox.Name == "nameEditBox")
					{
						DisplayName = originalName;
						ViewModel.OnPropertyChanged("DisplayName");
					}
					else if (editBox.Name == "descriptionEditBox")
					{
                        Description = originalName;
                        ViewModel.OnPropertyChanged("Description");
                    }
				}

				// Focus is handed back through a command before leaving edit mode.
				NotifyKeyboardFocus notifyKeyboardFocus = new NotifyKeyboardFocus();
				ProcessCommand(notifyKeyboardFocus);

				// Setting Status runs UpdateProperties, which shows the text again and hides the
				// edit box.
				Status = ObjectModuleItemStatus.View;
			}
		}
		#endregion

		#region UpdateBeforeSave
		/// <summary>
		/// Prepares all phrase items that reside within this top-level
		/// content for updating.  It is typically called when saving or
		/// regenerating the parsed values.
		/// </summary>
		internal override void UpdateBeforeSave()
		{
			// Renderings take part through their expression list rather than a call of their own.
			foreach (ObjectClauseContent clause in clauses)
				clause.UpdateBeforeSave();

			foreach (MathPropertyContent prop in properties)
				prop.UpdateBeforeSave();

			TypeExpression.UpdateBeforeSave();

			foreach (MathExpressionContent expr in Renderings.GetExpressionList())
				expr.UpdateBeforeSave();
		}
		#endregion   // UpdateBeforeSave

		#region GetExpressionList
		/// <summary>
		/// Retrieves a List containing all expressions within this
		/// module item.
		/// </summary>
		/// <returns>A list of expressions.</returns>
		internal override IEnumerable<MathExpressionContent> GetExpressionList()
		{
			// Order is clauses, properties, type expression, then rendering expressions;
			// GetContentList returns the same sequence as ContentBase.
			foreach (ObjectClauseContent clause in clauses)
				yield return clause;

			foreach (MathPropertyContent prop in properties)
				yield return prop;

			yield return TypeExpression;

			foreach (MathExpressionContent expression in Renderings.GetExpressionList())
				yield return expression;
		}
		#endregion   // GetExpressionList

		#region GetContentList
		internal override IEnumerable<ContentBase> GetContentList()
		{
			foreach (ObjectClauseContent clause in clauses)
				yield return clause;

			foreach (MathPropertyContent prop in properties)
				yield return prop;

			yield return TypeExpression;

			foreach (MathExpressionContent expression in Renderings.GetExpressionList())
				yield return expression;
		}
		#endregion   // GetContentList

		#region GetClause
		internal ObjectClauseContent GetClause(ObjectClause objectClause)
		{
			// Matches by reference to the model clause; returns null when no clause content wraps
			// it.
			foreach (ObjectClauseContent contentClause in clauses)
			{
				if (contentClause.Clause == objectClause)
					return contentClause;
			}

			return null;
		}
		#endregion   // GetClause

		#region Rename
		/// <summary>
		/// Called from within an action command to rename the object.  Generally
		/// from within an ObjectModuleItemUpdateName command while responding to a user's
		/// update to the module name.
		/// </summary>
		/// <param name="newName">The new title to use for the object.</param>
		internal void Rename(string newName)
		{
			// The old NameID is read before the rename because RenameAll needs both the old and
			// the new ID, with the parameter count, to rewrite references in each clause.
			int oldIndex = ObjectItem.Item.NameID;
			ObjectItem.Rename(newName);

			if(ObjectItem.Item.Function != null)
			{
				foreach (ObjectClause clause in ObjectItem.Item.Function)
					clause.Clause.RenameAll(oldIndex, ObjectItem.Item.NameID, ObjectItem.Item.NumberOfParameters);
			}

			// DisplayName is taken back from the model, so a name the model changes during Rename
			// is what appears.
			DisplayName = ObjectItem.Item.Name;

			ViewModel.OnPropertyChanged("DisplayName");

			// Update rendering for all clauses
			foreach (ObjectClauseContent clauseContent in clauses)
				clauseContent.SetRenderingChanged(true);
		}
		#endregion   // Rename

		#region HighlightGoToExpr
		internal bool HighlightGoToExpr(GoToExpression gotoExpr)
		{
			// Tries type definition, clauses, then properties, and finally the renderings. The
			// first match is highlighted, flagged for bringing into view and marked for
			// re-rendering.
			if (ObjectItem.Item.TypeDefinition.TypeDefinition == gotoExpr.Expr)
			{
				TypeExpression.SetHighlight();
				TypeExpression.BringIntoViewFlag = true;
				TypeExpression.SetRenderingChanged(true);
				return true;
			}

			foreach (var clauseContent in clauses)
			{
				if (clauseContent.Clause.Clause == gotoExpr.Expr)
				{
					clauseContent.SetHighlight();
					clauseContent.BringIntoViewFlag = true;
					clauseContent.SetRenderingChanged(true);
					return true;
				}
			}

			foreach (var propertyContent in properties)
			{
				if (propertyContent.Property.Expression == gotoExpr.Expr)
				{
					propertyContent.SetHighlight();
					propertyContent.BringIntoViewFlag = true;
					propertyContent.SetRenderingChanged(true);
					return true;
				}
			}

			return Renderings.HighlightGoToExpr(gotoExpr);
		}
		#endregion   // HighlightGoToExpr

		#region SupportedClipboardFormats
		internal override IEnumerable<PelvetroClipboardFormat> SupportedClipboardFormats()
		{
			yield return PelvetroClipboardFormat.ObjectModuleItem;
		}
		#endregion   // SupportedClipboardFormats

		#region ClipboardData
		internal override string ClipboardData(PelvetroClipboardFormat format)
		{
			// A highlight inside the renderings takes priority. The whole item is given as XML
			// only when this item itself is highlighted and the format is ObjectModuleItem;
			// otherwise the result is null.
			if (Renderings.HasHighlight())
				return Renderings.ClipboardData(format);

			if (format == PelvetroClipboardFormat.ObjectModuleItem && Highlight == true)
				return ObjectItem.ToXml().ToString();

			return null;
		}
		#endregion   // ClipboardData

		#region CanPaste
		internal override bool CanPaste()
		{
			// True when the clipboard holds an object module item; otherwise the parent decides.
			if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.ObjectModuleItem))
				return true;
			return ParentContent != null && ParentContent.CanPaste();
		}
		#endregion   // CanPaste

		#region PasteDefault
		internal override bool PasteDefault()
		{
			if (Editable == true)
			{
				// Only renderings can take a paste here; otherwise the paste goes to the parent. A
				// non-editable item shows a message and returns false.
				if (Renderings.PasteRendering())
					return true;

				else if (ParentContent != null)
					return ParentContent.PasteDefault();
			}
			else
				NotEditableMessage();

			return false;
		}
		#endregion

		#region Enter
		internal override bool Enter()
		{
			if (Editable == true)
			{
				// Inserts a new object just after this one: an item at index 2 gives insert index
				// 3.
				int index = ParentNamespaceContent.Items.IndexOf(viewModel) + 1;

				ObjectModuleInsertObject insertObjectCommand =
					new ObjectModuleInsertObject(
						null,
						index,
						ParentNamespaceContent);

				ProcessCommand(insertObjectCommand);
			}
			else
				NotEditableMessage();

			// Always true, so the key counts as handled even when the item is not editable.
			return true;
		}
		#endregion   // Enter

		#region DeleteNoneBefore
		internal override bool DeleteNoneBefore()
		{
			// A highlighted item deletes the whole object and a highlight inside the renderings is
			// passed on. A type expression whose highlight covers its whole sub-expression returns
			// true without deleting, so the key is consumed.
			if (Highlight)
			{
				ObjectModuleDeleteObject deleteObject = new ObjectModuleDeleteObject(this, ParentNamespaceContent);
				ProcessCommand(deleteObject);
				return true;
			}
			else if (Renderings.HasHighlight())
				return Renderings.DeleteNoneBefore();

			else if (TypeExpression.HasHighlight())
			{
				if (TypeExpression.HighlightExpression == TypeExpression.SubExpr)
					return true;
			}

			return false;
		}
		#endregion

		#region Remove
		internal override bool Remove(ContentBase content)
		{
			// Only clauses and properties can be removed; any other content type throws.
			if (content is ObjectClauseContent clause)
			{
				ObjectModuleItemRemoveClause clauseRemove = new ObjectModuleItemRemoveClause(clause, this);
				ProcessCommand(clauseRemove);
				return true;
			}
			else if (content is MathPropertyContent prop)
			{
				ObjectModuleItemRemoveProperty propRemove = new ObjectModuleItemRemoveProperty(prop, this);
				ProcessCommand(propRemove);
				return true;
			}
			else
				throw new NotImplementedException();
		}
		#endregion   // Remove

		#region Insert
		internal override bool Insert()
		{
			if (Editable == true)
			{
				// Unlike Enter, this uses the item's own index, so the new object goes before it;
				// a non-editable item does nothing and shows no message.
				int index = ParentNamespaceContent.Items.IndexOf(viewModel);

				ObjectModuleInsertObject insertObjectCommand =
					new ObjectModuleInsertObject(
						null,
						index,
						ParentNamespaceContent);

				ProcessCommand(insertObjectCommand);
			}

			return true;
		}
		#endregion   // Insert

		#region InsertControl
		internal override bool InsertControl()
		{
			if (Editable == true)
			{
				// Inserts a new clause at the top of the list, then sends a highlight-change
				// notice.
				var command =
					new ObjectModuleItemInsertClause(
						null, 0, this);

				ProcessCommand(command);
				ProcessCommand(new NotifyHighlightChange(false));
			}

			return true;
		}
		#endregion   // InsertControl

		#region Command Executions

		#region EditObjectDescription
		private void CanExecuteEditObjectDescription(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			// Always enabled; Execute checks Editable and shows the message itself.
			e.CanExecute = true;
			e.Handled = true;
		}

		private void ExecuteEditObjectDescription(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			if (Editable)
			{
				// Stores the current description so EndEditing can restore it if the edit is
				// cancelled.
				originalName = Description;
				Status = ObjectModuleItemStatus.EditingDescription;
			}
			else
				NotEditableMessage();
		}
		#endregion   // EditObjectDescription

		#region RenameObject
		private void CanExecuteRenameObject(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		private void ExecuteRenameObject(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			if (Editable)
			{
				// Stores the current name so EndEditing or a failed rename can restore it.
				originalName = DisplayName;
				Status = ObjectModuleItemStatus.EditingName;
			}
			else
				NotEditableMessage();
		}
		#endregion   // RenameObject

		#region BrowseObject
		private void ExecuteBrowseObject(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// Browsing works even when the item is not editable.
			var command = new ObjectModuleItemBrowseObject(ObjectItem);

			ProcessCommand(command);
		}
		#endregion

		#endregion   // Command Executions

		#region Direction Key Highlight

		#region UpArrowCtrl
		internal override bool UpArrowCtrl()
		{
			// Acts only when a part, not the whole item, is highlighted. Ctrl clears every
			// highlight, then highlights the neighbour one step up (-1) in the same list.
			if ((Highlight == false) && (HasHighlight() == true))
			{
				if (ActiveContent is ObjectClauseContent clause)
				{
					ClearHighlight();
					return clauses.CtrlHighlight(clauses.GetItem(clause, -1));
				}

				if (ActiveContent is MathPropertyContent prop)
				{
					ClearHighlight();
					return properties.CtrlHighlight(properties.GetItem(prop, -1));
				}
			}
			return false;
		}
		#endregion   // UpArrowCtrl

		#region DownArrowCtrl
		internal override bool DownArrowCtrl()
		{
			// Same as UpArrowCtrl, moving one step down (+1).
			if ((Highlight == false) && (HasHighlight() == true))
			{
				if (ActiveContent is ObjectClauseContent clause)
				{
					ClearHighlight();
					return clauses.CtrlHighlight(clauses.GetItem(clause, 1));
				}

				if (ActiveContent is MathPropertyContent prop)
				{
					ClearHighlight();
					return properties.CtrlHighlight(properties.GetItem(prop, 1));
				}
			}
			return false;
		}
		#endregion   // DownArrowCtrl

		#region UpArrowShift
		internal override bool UpArrowShift()
		{
			// Shift keeps the current highlight and extends it to the neighbour above, without
			// clearing first.
			if ((Highlight == false) && (HasHighlight() == true))
			{
				if (ActiveContent is ObjectClauseContent clause)
					return clauses.ShiftHighlight(clauses.GetItem(clause, -1));

				if (ActiveContent is MathPropertyContent prop)
					return properties.ShiftHighlight(properties.GetItem(prop, -1));
			}
			return false;
		}
		#endregion   // UpArrowShift

		#region DownArrowShift
		internal override bool DownArrowShift()
		{
			// Same as UpArrowShift, extending one step down.
			if ((Highlight == false) && (HasHighlight() == true))
			{
				if (ActiveContent is ObjectClauseContent clause)
					return clauses.ShiftHighlight(clauses.GetItem(clause, 1));

				if (ActiveContent is MathPropertyContent prop)
					return properties.ShiftHighlight(properties.GetItem(prop, 1));
			}
			return false;
		}
		#endregion   // DownArrowShift

		#endregion   // Direction Key Highlight

		#region Mouse Event Handlers

		#region ContextMenuOpening
		/// <summary>
		/// Right-click opening of a context menu.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		internal override void ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
		{
			// Refreshes the shared context menu for this item before it opens.
			ObjectModuleItemContextMenu.Menu.Update(this);
		}
		#endregion   // ContextMenuOpening

		#region MouseLeftUpControl
		internal override void MouseLeftUpControl(ContentClickInfo info)
		{
			// A Ctrl-click on a clause or property toggles it in its own list, and Handled takes
			// that list's result.
			if (info.ClickedContent is ObjectClauseContent objectClauseContent)
			{
				info.Handled = clauses.CtrlHighlight(objectClauseContent);
				return;
			}

			if (info.ClickedContent is MathPropertyContent mathProperyContent)
			{
				info.Handled = properties.CtrlHighlight(mathProperyContent);
				return;
			}
		}
		#endregion   // MouseLeftUpControl

		#region MouseLeftUpShift
		internal override void MouseLeftUpShift(ContentClickInfo info)
		{
			// A Shift-click extends the highlight in the clicked part's list.
			if (info.ClickedContent is ObjectClauseContent objectClauseContent)
			{
				info.Handled = clauses.ShiftHighlight(objectClauseContent);
				return;
			}

			if (info.ClickedContent is MathPropertyContent mathPropertyContent)
			{
				info.Handled = properties.ShiftHighlight(mathPropertyContent);
				return;
			}
		}
		#endregion   // MouseLeftUpShift
		#endregion   // Mouse Event Handlers
	}

	/// <summary>
	/// View model bound to one ObjectModuleItemContent; its properties read the content live, and
	/// the content raises their names when they change.
	/// </summary>
	public class ObjectModuleItemViewModel : ViewModelBase
	{
		#region Public information

		private readonly ObjectModuleItemContent itemContent;
		public override ContentBase Content { get => itemContent; }
		#endregion

		#region Public Structure Navigator Properties
		public System.Collections.ObjectModel.ObservableCollection<ObjectDefinitionLinkViewModel> Extensions { get => itemContent.Extensions; }
		/// <summary>
		/// Exposed as Expressions but backed by the clause list; FunctionVisibility counts it.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<MathExpressionViewModel> Expressions { get => itemContent.Clauses; }
		public System.Collections.ObjectModel.ObservableCollection<MathExpressionViewModel> Properties { get => itemContent.Properties; }
		public ViewModelBase TypeExpression => itemContent.TypeExpression.ViewModel;
		public ViewModelBase Renderings => itemContent.Renderings.ViewModel;
		public Brush DescriptionLeadingBox => itemContent.DescriptionLeadingBox;
        #endregion

        #region Description
        public string Description
        {
			get => itemContent.Description;
            set => itemContent.Description = value;
        }
        #endregion   // Description

        #region ObjectModuleItemStatus Properties (IsEditingName, IsEditingDescription)
        public bool IsEditingName
		{
			get => (itemContent.Status == ObjectModuleItemStatus.EditingName);
		}
		public bool IsEditingDescription
		{
			get => (itemContent.Status == ObjectModuleItemStatus.EditingDescription);
		}
        #endregion

        #region Highlighting Background

		/// <summary>
		/// Used to determine if the FrameworkElement is currently
		/// highlighted.  If the item is highlighted it will return
		/// a Beige color; otherwise it will appear transparent.
		/// </summary>
		public Brush Background
		{
			get => itemContent.Background;
		}
        #endregion

        #region Visibility Properties (NameText, DescriptionBlock, DescriptionText, ExtensionSources, Properties, Function)
        public Visibility NameTextVisibility
		{
			get
			{
				if (itemContent.Status == ObjectModuleItemStatus.EditingName)
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}
		public Visibility DescriptionBlockVisibility
		{
			get
			{
				// Stays visible while the description is being edited, even when it is empty, so
				// the edit box has room.
				if ((itemContent.Description.Length <= 0) &&
					(itemContent.Status != ObjectModuleItemStatus.EditingDescription))
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}
		public Visibility DescriptionTextVisibility
		{
			get
			{
				if (itemContent.Status == ObjectModuleItemStatus.EditingDescription)
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}
		public Visibility ExtensionsVisibility
		{
			get
			{
				if (itemContent.Extensions.Count <= 0)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}
		public Visibility PropertiesVisibility
		{
			get
			{
				if (itemContent.HasVisibleProperties == false)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}
		public Visibility FunctionVisibility
		{
			get
			{
				// Collapses when there are no clauses; InsertClause and DeleteClause raise this
				// property.
				if (Expressions.Count <= 0)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}
        #endregion

        #region DisplayName Property (virtual)
        public virtual string DisplayName
		{
			get => itemContent.DisplayName;
			set => itemContent.DisplayName = value;
		}
        #endregion

        #region ImageSource
        /// <summary>
        /// Returns the ImageSource string a particular name, used to identify what
        /// type of item this is for the user.
        /// </summary>
        public string ImageSource
        {
            get => UICommon.GetImageString(ImageType.ObjectDefinition);
        }
        #endregion

        #region State Entries

        #region Constructor
        public ObjectModuleItemViewModel(ObjectModuleItemContent itemContent)
		{
			this.itemContent = itemContent;
			// Wires the content back to this view model, so content-side property notifications
			// reach the bindings.
			this.itemContent.ViewModel = this;
			CurrentMenu = ObjectModuleItemContextMenu.Menu;
		}
		#endregion

		#region Connect
		public override void Connect(System.Windows.FrameworkElement frameworkElement)
		{
			// Edit boxes get only the EndEditing hook and skip the base connect, bring-into-view
			// and mouse wiring below.
			if (frameworkElement is InPlaceEditBox editBox)
			{
				editBox.EndEditing += new System.Windows.RoutedEventHandler(EndEditing);
				return;
			}

			// executes the parent connect before any code after this is ran
			base.Connect(frameworkElement);

			// Bring the phrase into view of the window
			Content.BringIntoView();

			// Code below would only apply if a WPF element
			frameworkElement.MouseLeftButtonDown += new MouseButtonEventHandler(MouseLeftButtonDown);
			// The handlers come from the base class; Disconnect removes the same three.
			frameworkElement.MouseLeftButtonUp += new MouseButtonEventHandler(MouseLeftButtonUp);
			frameworkElement.MouseRightButtonDown += new MouseButtonEventHandler(MouseRightButtonDown);
		}
		#endregion

		#region Disconnect
		public override void Disconnect(System.Windows.FrameworkElement frameworkElement)
		{
			if (frameworkElement is InPlaceEditBox editBox)
			{
				// Removing a new delegate instance still works, since delegates with the same
				// target and method are equal.
				editBox.EndEditing -= new System.Windows.RoutedEventHandler(EndEditing);
				return;
			}

			frameworkElement.MouseLeftButtonDown -= new MouseButtonEventHandler(MouseLeftButtonDown);
			frameworkElement.MouseLeftButtonUp -= new MouseButtonEventHandler(MouseLeftButtonUp);
			frameworkElement.MouseRightButtonDown -= new MouseButtonEventHandler(MouseRightButtonDown);
		}
		#endregion
		/// <summary>
		/// Sets the state back to View mode.  Sets the new name as well.
		/// </summary>
		private void EndEditing(object sender, System.Windows.RoutedEventArgs e)
		{
			// Forwards to the content, which owns the commit and restore logic.
			itemContent.EndEditing(sender, e);
		}
		#endregion   // State Entries
	}
}
