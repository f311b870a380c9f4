using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Linq;

namespace Pelvetro.WPF
{
	/// <summary>
	/// Groups entries that have no shared container, so there is no original object, no parent
	/// container and no parent index.
	/// </summary>
	internal class ProcessItemListEntryDocument : ProcessListEntryDocumentBase
	{
		internal override PositionedPaintObj OriginalObject => null;

		internal ProcessItemListEntryDocument(CommandFunctionInfo functionInfo)
			: base(functionInfo, NamesActiveDotRegions.ItemList)
		{ }

		/// <summary>
		/// The module is taken from the first entry. It is null when the list is empty.
		/// </summary>
		internal override EditableContentBase GetModule()
		{
			if (entries.Count > 0)
			{
				return entries[0].GetModule();
			}

			return null;
		}

		internal override ILocator GetAutocompleteLocator()
		{
			foreach (var entry in entries)
			{
				var locator = entry.GetAutocompleteLocator();
				if (locator != null)
				{
					return locator;
				}
			}

			return null;
		}

		internal override MathOnlyObj GetProcessExpr()
		{
			var expr = new MathOnlyObj(objectNameId);
			foreach (var entry in entries
				.OrderBy(e => e.AbsY) //get these in the output ordered by the way the user sees them
				.ThenBy(e => e.AbsX))
			{
				expr.Add(entry.GetProcessExpr());
			}

			//if we end up without any parameters, we have needed to delete all our items and we must return null so that our
			//parent container then deletes us
			if (expr.ParameterCount == 0)
			{
				return null;
			}
			return expr;
		}

		internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
		{
			var info = GetInfo(groupInfo);
			resultExpr = CorrectResultExpr(resultExpr, objectNameId);

			// A result with our own name is applied entry by entry. Any other result, except a
			// three-parameter ShowListCommand, replaces all the items.
			if (resultExpr.NameID == objectNameId)
			{
				if (ValidParameterCount(resultExpr))
				{
					ReplaceItemList(resultExpr, info);
				}
				else
				{
					string origFuncName = MathCommon.NameList.GetName(functionInfo.FunctionNameId);
					functionInfo.ErrorMessage.AddError("The ItemList returned by the function " + origFuncName + " must represent the same number of parameters as the ItemList passed to the function.");
				}
			}
			else if (!(resultExpr.NameID == NamesActiveDotCode.ShowListCommand && resultExpr.ParameterCount == 3)) //special for list message stuff
			{
				//When the result is not our objectNameId, we insert a new result and delete our existing items.
				InsertDocumentResult(resultExpr, info);
				Delete(info);
			}
		}

		private void ReplaceItemList(MathOnlyObj resultExpr, ProcessInfo info)
		{
			// Here ParentIndex moves only on InsertItem, and Items(n) only skips n entries.
			int i = 0;
			foreach (var resultItem in resultExpr)
			{
				if (resultItem.NameID == NamesActiveDotRegions.Items && resultItem.ParameterCount == 1)
				{
					_ = entries[i];
					var itemCount = GetEntryCount(resultItem.Parameter(1));
					i += itemCount;
				}
				else if (resultItem.NameID == NamesActiveDotRegions.DeleteItems && resultItem.ParameterCount == 1)
				{
					int itemCount = GetEntryCount(resultItem.Parameter(1));
					for (int j = 0; j < itemCount; j++)
					{
						entries[j + i].Delete(info);
					}
					i += itemCount;
				}
				else if (resultItem.NameID == NamesActiveDotRegions.InsertItem && resultItem.ParameterCount == 1)
				{
					var insertExpr = resultItem.Parameter(1);
					InsertDocumentResult(insertExpr, info);
					info.ParentIndex++;
				}
				else
				{
					entries[i].ProcessResult(resultItem, info.GroupInfo);
					i++;
				}

				// Processing stops at the first error from any entry, so later entries stay
				// unchanged.
				if (functionInfo.ErrorMessage.HasError)
				{
					return;
				}
			}
		}

		internal override ExpressionContainer GetParentContainer()
		{
			return null;
		}

		internal override int GetParentContainerIndex()
		{
			return -1;
		}
	}
}
