/*
 * Shared base for process entries tied to document objects; it turns a function's result
 * expression into new document content. InsertDocumentResult picks by the result's name: a
 * ContentList of more than one parameter becomes a content-list container, an ItemList becomes its
 * parameters stacked downward, a two-parameter FormattedRegion becomes a formatting container, and
 * anything else becomes a plain expression. Each insertion issues an insert command and then, when
 * the ProcessInfo names a parent container, an add command at ParentIndex; nested parameters
 * recurse through InsertDocumentResult.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
	public abstract class ProcessEntryDocumentBase : ProcessEntryBase
	{
		/// <summary>
		/// The document object this entry represents; subclasses return null when there is none.
		/// </summary>
		internal abstract PositionedPaintObj OriginalObject { get; }
		internal abstract double AbsX { get; }
		internal abstract double AbsY { get; }

		internal abstract ExpressionContainer GetParentContainer();
		internal abstract int GetParentContainerIndex();

		protected ProcessEntryDocumentBase(CommandFunctionInfo functionInfo) : base(functionInfo)
		{ }

		protected override ProcessInfo GetInfo(CommandGroupInfo groupInfo)
		{
			return new ProcessInfo(this, GetModule(), groupInfo);
		}

		protected PositionedPaintObj InsertDocumentResult(MathOnlyObj resultExpr, ProcessInfo info)
		{
			if (resultExpr.NameID == NamesActiveDotRegions.ContentList)
			{
				// A ContentList of zero or one parameter is inserted as a single expression, the
				// ContentList itself included, instead of as a container.
				if (resultExpr.ParameterCount <= 1)
				{
					return InsertNewExpression(resultExpr, info);
				}
				else
				{
					return InsertNewContentListContainer(resultExpr, info);
				}
			}
			else if (resultExpr.NameID == NamesActiveDotRegions.ItemList)
			{
				return InsertNewItems(resultExpr, info);
			}
			else if (resultExpr.NameID == NamesActiveDotRegions.FormattedRegion && resultExpr.ParameterCount == 2)
			{
				return InsertNewFormattedContent(resultExpr, info);
			}
			else
			{
				return InsertNewExpression(resultExpr, info);
			}
		}

		protected PositionedPaintObj InsertNewExpression(MathOnlyObj resultExpr, ProcessInfo info)
		{
			var module = GetModule();
			// The result is copied into a new MathOnlyObj before wrapping, and the expression's
			// upper-left corner is placed at info.X, info.Y.
			var newExpr = new SymExpression(new MathOnlyObj(resultExpr));
			newExpr.LocateAt(info.X, info.Y, DispBoxCorner.UpperLeft);

			ProcessCommand(new DocumentInsertPositionedContent(new MathExpressionContent(newExpr, module)), info);

			AddToParent(newExpr, info);

			return newExpr;
		}

		protected PositionedPaintObj InsertNewContentListContainer(MathOnlyObj resultExpr, ProcessInfo info)
		{
			var module = GetModule();
			var container = new ExpressionContainer(NamesRegions.ContentList);
			container.LocateAt(info.X, info.Y, DispBoxCorner.UpperLeft);
			if (resultExpr.GetHighlightProperty() != null)
			{
				container.SetHighlight(true);
			}

			ProcessCommand(new DocumentInsertPositionedContent(new ExpressionContainerContent(container, module)), info);

			// Children share a copy of info with this container as their parent; each non-null
			// child moves the next one down by its height plus 10.
			var parameterInfo = new ProcessInfo(info);
			parameterInfo.ParentContainer = container;

			for (int i = 1; i <= resultExpr.ParameterCount; i++)
			{
				var docObject = InsertDocumentResult(resultExpr.Parameter(i), parameterInfo);
				if (docObject != null)
				{
					parameterInfo.Y += docObject.YSize + 10; //add spacing
					parameterInfo.ParentIndex++;
				}
			}

			// The container joins its own parent only after its children are inserted.
			AddToParent(container, info);

			return container;
		}

		protected PositionedPaintObj InsertNewItems(MathOnlyObj resultExpr, ProcessInfo info)
		{
			var module = GetModule();

			// Items are inserted with the caller's own info, so the Y offset and ParentIndex
			// advanced here stay advanced for the caller; three items leave ParentIndex three
			// higher.
			for (int i = 1; i <= resultExpr.ParameterCount; i++)
			{
				var item = new MathOnlyObj(resultExpr.Parameter(i)); //copy
				var docObject = InsertDocumentResult(item, info);

				// The display is regenerated before the inserted object's YSize is read for
				// spacing.
				module.GenerateDisplay(true);
				info.Y += docObject.YSize + 10; //add spacing
				info.ParentIndex++;
			}

			return null; //we don't need to create any commands here as we have done so in the above recursive calls
		}

		protected PositionedPaintObj InsertNewFormattedContent(MathOnlyObj resultExpr, ProcessInfo info)
		{
			var module = GetModule();
			var formatObj = resultExpr.Parameter(1);
			var resultObj = resultExpr.Parameter(2);

			var container = new ExpressionContainer(NamesRegions.FormattedRegion);

			// An invalid format only records an error; the content is still inserted, without that
			// format.
			if (!container.Formatting.Add(formatObj))
			{
				functionInfo.ErrorMessage.AddError($"The format expression \"{formatObj}\" is invalid and will be ignored");
			}

			container.LocateAt(info.X, info.Y, DispBoxCorner.UpperLeft);
			if (resultExpr.HasHighlightProperty())
			{
				container.SetHighlight(true);
			}

			ProcessCommand(new DocumentInsertPositionedContent(new ExpressionContainerContent(container, module)), info);

			var parameterInfo = new ProcessInfo(info);
			parameterInfo.ParentContainer = container;

			InsertDocumentResult(resultObj, parameterInfo);

			AddToParent(container, info);

			return container;
		}

		private static void AddToParent(PositionedPaintObj positionedObj, ProcessInfo info)
		{
			// With no parent container the object stays a free-standing positioned content.
			if (info.ParentContainer != null)
			{
				ProcessCommand(new DocumentAddToContainer(positionedObj, info.ParentContainer, info.ParentIndex), info);
			}
		}
	}
}
