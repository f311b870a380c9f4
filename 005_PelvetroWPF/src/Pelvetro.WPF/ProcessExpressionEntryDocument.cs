/*
 * Represents one math expression in a document, or a located part of it, as a process entry. The
 * location picks the sub-expression handed to the function: the highlighted part for functions
 * that work on highlights, otherwise the whole expression. ProcessResult compares the function's
 * result with that sub-expression and, when they differ, replaces it in place through a
 * DocumentReplaceExpression command. For a whole-expression ContentList, FormattedRegion or
 * DeleteItems result it instead restructures the document by inserting new content and deleting
 * the original.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Collections.Generic;

namespace Pelvetro.WPF
{
	internal class ProcessExpressionEntryDocument : ProcessEntryDocumentBase
	{
		/// <summary>
		/// Path from HighlightExpression.MathExpr to the processed sub-expression; an empty
		/// location (Count 0) means the whole expression.
		/// </summary>
		private MathLocation location;

		internal override double AbsX => OriginalExpr.HighlightExpression.AbsX;
		internal override double AbsY => OriginalExpr.HighlightExpression.AbsY;
		internal override PositionedPaintObj OriginalObject => OriginalExpr.HighlightExpression;
		public MathExpressionContent OriginalExpr { get; private set; }

		public ProcessExpressionEntryDocument(MathExpressionContent originalExpr, CommandFunctionInfo functionInfo)
			: base(functionInfo)
		{
			OriginalExpr = originalExpr;
			SetLocation(functionInfo.ParameterType);
		}

		public ProcessExpressionEntryDocument(MathExpressionContent originalExpr, MathLocation location, CommandFunctionInfo functionInfo)
			: base(functionInfo)
		{
			OriginalExpr = originalExpr;
			// The given location is used as is, without deriving it from the highlight.
			this.location = location;
		}

		internal override EditableContentBase GetModule()
		{
			// Walks up the parent contents and returns the nearest EditableContentBase, or null
			// when none is found.
			for (var parentContent = OriginalExpr.ParentContent; parentContent != null; parentContent = parentContent.ParentContent)
			{
				if (parentContent is EditableContentBase contentModule)
				{
					return contentModule;
				}
			}

			return null;
		}

		internal override ILocator GetAutocompleteLocator()
		{
			if (OriginalExpr.SubExpr != null)
			{
				// The locator points at SubExpr as found inside the highlight expression; with no
				// SubExpr there is nothing to offer.
				var optionsLocation = MathLocation.Create(OriginalExpr.HighlightExpression.MathExpr, OriginalExpr.SubExpr.MathExpr);
				return new ExpressionLocator(OriginalExpr, optionsLocation, GetModule());
			}

			return null;
		}

		protected override ProcessInfo GetInfo(CommandGroupInfo groupInfo)
		{
			// Unlike the base, the ProcessInfo is built around the expression content instead of
			// the module.
			return new ProcessInfo(this, OriginalExpr, groupInfo);
		}

		internal override MathExpressionContent GetFirstContent()
		{
			return OriginalExpr;
		}

		internal override bool Contains(MathExpressionContent exprContent)
		{
			return exprContent == OriginalExpr;
		}

		internal override MathOnlyObj GetProcessExpr()
		{
			// Hands the function a copy of the located sub-expression.
			return new MathOnlyObj(location.Get(OriginalExpr.HighlightExpression.MathExpr));
		}

		internal override void Delete(ProcessInfo info)
		{
			if (OriginalExpr.HighlightExpression.ParentObj is ExpressionContainer parentContainer)
			{
				ProcessCommand(new DocumentRemoveFromContainer(OriginalExpr.HighlightExpression, parentContainer), info);
			}

			ProcessCommand(new DocumentDeletePositionedContent(OriginalExpr), info);
		}

		private void ReplaceResult(MathOnlyObj resultExpr, ProcessInfo info)
		{
			// A nested ContentList is unpacked the same way: its first parameter replaces
			// recursively and the rest are inserted as new content.
			if (resultExpr.NameID == NamesRegions.ContentList && resultExpr.ParameterCount > 0)
			{
				ReplaceResult(resultExpr.Parameter(1), info);

				for (int i = 2; i <= resultExpr.ParameterCount; i++)
				{
					InsertDocumentResult(resultExpr.Parameter(i), info);
				}
			}
			else
			{
				ReplaceExpression(resultExpr, info);
			}
		}

		internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
		{
			var processExpr = GetProcessExpr();
			// A result equal in structure and in properties, highlight included, leaves the
			// document untouched.
			if (processExpr.IsSameAs(resultExpr) && processExpr.IsPropertiesSameAs(resultExpr, true))
			{
				return;
			}

			var info = GetInfo(groupInfo);

			// The restructuring cases apply only when the whole expression was processed; a result
			// for a sub-expression falls through to an in-place replacement.
			if (resultExpr.NameID == NamesActiveDotRegions.FormattedRegion && location.Count == 0)
			{
				InsertNewFormattedContent(resultExpr, info);
				Delete(info);
			}
			else if (resultExpr.NameID == NamesActiveDotRegions.ContentList && resultExpr.ParameterCount > 0 && location.Count == 0)
			{
				// Already inside a content-list container, the first parameter replaces this
				// expression and the rest are inserted into that same container; elsewhere a new
				// container is built and this expression is deleted.
				if (info.ParentContainer != null && info.ParentContainer.ContainerExpr.NameID == NamesRegions.ContentList)
				{
					ReplaceResult(resultExpr.Parameter(1), info);

					for (int i = 2; i <= resultExpr.ParameterCount; i++)
					{
						InsertDocumentResult(resultExpr.Parameter(i), info);
					}
				}
				else
				{
					InsertNewContentListContainer(resultExpr, info);
					Delete(info);
				}
			}
			else if (resultExpr.NameID == NamesActiveDotRegions.DeleteItems && resultExpr.ParameterCount == 1 && location.Count == 0)
			{
				Delete(info);
			}
			else
			{
				ReplaceExpression(resultExpr, info);
			}
		}

		internal override IEnumerable<ProcessEntryBase> GetHighlightedEntries()
		{
			// Yields itself only when its highlight expression carries a highlight.
			if (OriginalExpr.HighlightExpression.HasHighlight())
			{
				yield return this;
			}
		}

		private void SetLocation(FunctionParameterType parameterType)
		{
			if (parameterType == FunctionParameterType.HighlightExpression)
			{
				// The location is where the highlight property sits within the expression.
				var foundLocation = OriginalExpr.HighlightExpression.MathExpr.FindHighlightProperty();
				location = MathLocation.Create(OriginalExpr.HighlightExpression.MathExpr, foundLocation);
			}

			//deal with functions that don't operate on highlights yet we are treating the expression as the highlight
			if (location == null)
			{
				// With no highlight location found, or a function that does not work on
				// highlights, the whole expression is processed.
				location = new MathLocation();
			}
		}

		internal override void ReplaceExpressionAtLocation(MathOnlyObj resultExpr, MathLocation location, CommandGroupInfo groupInfo)
		{
			// Works like ReplaceExpression but against the given location, leaving this entry's
			// own location unchanged.
			var originalExpr = location.Get(OriginalExpr.HighlightExpression.MathExpr);

			MoveActiveToRoot(resultExpr);
			if (!originalExpr.IsSameAs(resultExpr) || !originalExpr.IsPropertiesSameAs(resultExpr, true))
			{
				if (!resultExpr.HasHighlight() && functionInfo.ParameterType == FunctionParameterType.HighlightExpression)
				{
					resultExpr.SetHighlightProperty(1);
				}

				var exprRepl = new ExpressionReplacement(OriginalExpr, resultExpr, location);
				if (exprRepl.NewEditMode != EditType.Unchanged)
				{
					//decided to not change the edit mode on this replacement
					if (exprRepl.NewEditMode == OriginalExpr.EditMode)
					{
						exprRepl.NewEditMode = EditType.Unchanged;
					}
				}

				DocumentReplaceExpression replExprDocCommand = OriginalExpr.GetReplaceExprCommand(exprRepl);
				replExprDocCommand.SetHasChanged = functionInfo.SetHasChanged;

				var info = GetInfo(groupInfo);
				ProcessCommand(replExprDocCommand, info);
			}
		}

		private void ReplaceExpression(MathOnlyObj resultExpr, ProcessInfo info)
		{
			// Timed under the label ProcessResultExpression and stopped once any command has been
			// issued.
			var timing = SymTimer.Start("ProcessResultExpression");

			//deal with functions that don't operate on highlights yet we are treating the expression as the highlight
			if (location == null)
			{
				location = new MathLocation();
			}

			var originalExpr = location.Get(OriginalExpr.HighlightExpression.MathExpr);

			// MoveActiveToRoot runs on the result before the comparison, so both the comparison
			// and the replacement see the adjusted result.
			MoveActiveToRoot(resultExpr);
			if (!originalExpr.IsSameAs(resultExpr) || !originalExpr.IsPropertiesSameAs(resultExpr, true))
			{
				// For a highlight-expression function whose result lost its highlight, highlight 1
				// is set so the replaced part stays highlighted.
				if (!resultExpr.HasHighlight() && functionInfo.ParameterType == FunctionParameterType.HighlightExpression)
				{
					resultExpr.SetHighlightProperty(1);
				}

				var exprRepl = new ExpressionReplacement(OriginalExpr, resultExpr, location);
				// An edit mode equal to the current one is reset to Unchanged, so the replacement
				// carries no edit-mode switch.
				if (exprRepl.NewEditMode != EditType.Unchanged)
				{
					//decided to not change the edit mode on this replacement
					if (exprRepl.NewEditMode == OriginalExpr.EditMode)
					{
						exprRepl.NewEditMode = EditType.Unchanged;
					}
				}

				DocumentReplaceExpression replExprDocCommand = OriginalExpr.GetReplaceExprCommand(exprRepl);
				// Whether the document is marked as changed follows the function's setting.
				replExprDocCommand.SetHasChanged = functionInfo.SetHasChanged;

				ProcessCommand(replExprDocCommand, info);
			}
			timing.Stop();
		}

		internal override ExpressionContainer GetParentContainer()
		{
			if (OriginalExpr.HighlightExpression.ParentObj is ExpressionContainer parentContainer)
			{
				return parentContainer;
			}

			return null;
		}

		internal override int GetParentContainerIndex()
		{
			var container = GetParentContainer();
			if (container == null)
			{
				// -1 when the expression is not inside an ExpressionContainer.
				return -1;
			}

			return container.IndexOf(OriginalExpr.HighlightExpression);
		}
	}
}
