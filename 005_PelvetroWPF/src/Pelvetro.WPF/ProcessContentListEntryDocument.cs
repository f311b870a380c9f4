/*
 * Wraps a document ExpressionContainer as one process entry built from per-child entries, so a
 * command function receives the container's children as a single ContentList expression and its
 * result is written back. The constructor builds child entries from the container, and
 * GetProcessExpr joins their expressions. ProcessResult either maps each result parameter onto the
 * matching child (Items, DeleteItems, InsertItem or a direct replacement) or, when that mapping is
 * refused without an error, inserts the result anew and deletes the whole container.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Linq;

namespace Pelvetro.WPF
{
	internal class ProcessContentListEntryDocument : ProcessListEntryDocumentBase
	{
		private readonly DocumentModuleContent docContent;
		private readonly ExpressionContainerContent containerContent;

		internal override PositionedPaintObj OriginalObject => containerContent.ExprContainer;

		public ProcessContentListEntryDocument(ExpressionContainerContent containerContent, CommandFunctionInfo functionInfo)
			: base(functionInfo, NamesActiveDotRegions.ContentList)
		{
			this.containerContent = containerContent;
			// docContent is the container's parent cast to DocumentModuleContent; it resolves each
			// child object to its positioned content here and again when the container is
			// dissolved in ReplaceContentList.
			docContent = containerContent.ParentContent as DocumentModuleContent;

			// Children are visited in container order, so entries[i] lines up with the i-th child
			// that produced an entry; a child for which BuildEntryDocument returns null gets no
			// entry and is not counted by the index-based result handling.
			foreach (var posObj in containerContent.ExprContainer)
			{
				var posContent = docContent.GetPositionedContent(posObj);
				var entry = BuildEntryDocument(posContent, functionInfo);
				if (entry != null)
				{
					AddEntry(entry);
				}
			}
		}

		internal override EditableContentBase GetModule()
		{
			return containerContent.ParentContent as EditableContentBase;
		}

		internal override ILocator GetAutocompleteLocator()
		{
			// The first child entry that can supply a locator wins; only when none can does the
			// locator fall back to the container as a whole.
			foreach (var entry in entries)
			{
				var locator = entry.GetAutocompleteLocator();
				if (locator != null)
				{
					return locator;
				}
			}

			return new ContainerLocator(containerContent, GetModule());
		}

		internal override void Delete(ProcessInfo info)
		{
			// The container is detached from an enclosing container first, then its children are
			// deleted through the base, and only then is the container's own positioned content
			// deleted.
			if (containerContent.ExprContainer.ParentObj is ExpressionContainer parentContainer)
			{
				ProcessCommand(new DocumentRemoveFromContainer(containerContent.ExprContainer, parentContainer), info);
			}

			base.Delete(info);

			ProcessCommand(new DocumentDeletePositionedContent(containerContent), info);
		}

		internal override MathOnlyObj GetProcessExpr()
		{
			var expr = new MathOnlyObj(objectNameId);
			foreach (var entry in entries)
			{
				expr.Add(entry.GetProcessExpr());
			}

			// A highlighted container marks the whole joined expression as highlighted.
			if (containerContent.ExprContainer.IsHighlighted())
			{
				expr.SetHighlightProperty(1);
			}

			// When neither this container nor any ancestor is highlighted the list goes through
			// CollapseLists; inside a highlight the ContentList is returned as built.
			if (!IsInHighlight())
			{
				return CollapseLists(expr);
			}
			else
			{
				return expr;
			}
		}

		private bool IsInHighlight()
		{
			// Walks up the ParentObj chain starting at the container itself; a parent that is not
			// a PositionedPaintObj becomes null and ends the loop.
			PositionedPaintObj current = containerContent.ExprContainer;
			while (current != null)
			{
				if (current.IsHighlighted())
				{
					return true;
				}

				current = current.ParentObj as PositionedPaintObj;
			}

			return false;
		}

		internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
		{
			var info = GetInfo(groupInfo);
			resultExpr = CorrectResultExpr(resultExpr, objectNameId);

			// A refusal that recorded an error, such as a parameter-count mismatch, leaves the
			// document untouched.
			if (CanReplaceParameters(resultExpr))
			{
				ReplaceContentList(resultExpr, info);
			}
			else if (!functionInfo.ErrorMessage.HasError)
			{
				//our parameters must have been completely replaced so delete our expression and insert new result
				InsertDocumentResult(resultExpr, info);
				Delete(info);
			}
		}

		private bool CanReplaceParameters(MathOnlyObj resultExpr)
		{
			//if the result is a highlight and the expression at hand is highlighted it must be the result of a highlight command
			//(if not for the above, contentlists starting with 1 parameter, like: <>$A, $B get returned as {$A} which we cannot handle properly)
			if (resultExpr.HasHighlightProperty() && containerContent.ExprContainer.IsHighlighted())
			{
				return false;
			}
			else if (resultExpr.NameID == NamesActiveDotRegions.ContentList)
			{
				if (!ValidParameterCount(resultExpr))
				{
					// The error names the function that produced the result; recording it also
					// makes ProcessResult skip the insert-and-delete fallback.
					string origFuncName = MathCommon.NameList.GetName(functionInfo.FunctionNameId);
					functionInfo.ErrorMessage.AddError("The ContentList returned by the function " + origFuncName + " must represent the same number of parameters as the ContentList passed to the function.");
					return false;
				}

				return true;
			}

			return false;
		}

		private void ReplaceContentList(MathOnlyObj resultExpr, ProcessInfo info)
		{
			var container = containerContent.ExprContainer;

			// ParentIndex counts slots inside this container from its start and follows where the
			// next child sits as entries are skipped, inserted or replaced, while i indexes the
			// original entries.
			var groupedContentInfo = new ProcessInfo(info); //since we are processing as a group we need to let it know about our parent container and index
			groupedContentInfo.ParentContainer = container;
			groupedContentInfo.ParentIndex = 0;

			// The container's highlight is made to match the result's highlight.
			if (resultExpr.HasHighlightProperty())
			{
				if (!container.ContainerExpr.HasHighlightProperty())
				{
					container.ContainerExpr.SetHighlightProperty(1);
				}
			}
			else
			{
				if (container.ContainerExpr.HasHighlightProperty())
				{
					container.ContainerExpr.ClearHighlightProperty();
				}
			}

			// Example with four entries and a result of Items(2), DeleteItems(1), x, with
			// GetEntryCount yielding 2 and 1: i and ParentIndex go to 2; entries[2] is deleted and
			// i becomes 3 while ParentIndex stays 2, as the deleted child no longer takes a slot;
			// entries[3] receives x, ending with i at 4 and ParentIndex at 3.
			int i = 0;
			foreach (var resultEntry in resultExpr)
			{
				if (resultEntry.NameID == NamesActiveDotRegions.Items && resultEntry.ParameterCount == 1)
				{
					// Reading entries[i] throws ArgumentOutOfRangeException when the skip starts
					// past the last entry.
					_ = entries[i];
					var itemCount = GetEntryCount(resultEntry.Parameter(1));
					i += itemCount;
					groupedContentInfo.ParentIndex += itemCount;
				}
				else if (resultEntry.NameID == NamesActiveDotRegions.DeleteItems && resultEntry.ParameterCount == 1)
				{
					int itemCount = GetEntryCount(resultEntry.Parameter(1));
					for (int j = 0; j < itemCount; j++)
					{
						entries[j + i].Delete(groupedContentInfo);
					}
					i += itemCount;
				}
				else if (resultEntry.NameID == NamesActiveDotRegions.InsertItem && resultEntry.ParameterCount == 1)
				{
					var insertExpr = resultEntry.Parameter(1);
					InsertDocumentResult(insertExpr, groupedContentInfo);
					// An inserted item takes a container slot but consumes no original entry, so i
					// stays put.
					groupedContentInfo.ParentIndex++;
				}
				else
				{
					entries[i].ProcessResult(resultEntry, groupedContentInfo.GroupInfo);
					groupedContentInfo.ParentIndex++;
					i++;
				}
			}

			// A container left with one child or none is dissolved: the child is detached, the
			// container's content is deleted, and the child takes the container's place in the
			// enclosing container when both exist.
			if (container.Count < 2)
			{
				//delete the container and assign our single child to be our container's parent object.
				var singleChild = container.FirstOrDefault();
				if (singleChild != null)
				{
					ProcessCommand(new DocumentRemoveFromContainer(singleChild, container), groupedContentInfo);
				}

				var replaceWithContent = docContent.GetPositionedContent(container);
				if (replaceWithContent != null)
				{
					ProcessCommand(new DocumentDeletePositionedContent(replaceWithContent), groupedContentInfo);
				}

				if (container.ParentObj is ExpressionContainer parentContainer && singleChild != null)
				{
					ProcessCommand(new DocumentReplaceInContainer(container, singleChild, parentContainer), groupedContentInfo);
				}
			}
		}

		internal override ExpressionContainer GetParentContainer()
		{
			if (containerContent.ExprContainer.ParentObj is ExpressionContainer parent)
			{
				return parent;
			}

			return null;
		}

		internal override int GetParentContainerIndex()
		{
			var parent = GetParentContainer();
			if (parent == null)
			{
				// -1 when the container is not inside another ExpressionContainer.
				return -1;
			}

			return parent.IndexOf(containerContent.ExprContainer);
		}
	}
}
