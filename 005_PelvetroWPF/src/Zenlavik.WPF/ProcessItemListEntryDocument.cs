/*
 * Collects several document entries into one ItemList expression for a command function and
 * spreads the function's result back over them. GetProcessExpr sends the inherited entries in
 * reading order, and the module and autocomplete locator are taken from the entries. ProcessResult
 * expects an ItemList whose parameter count is valid. It walks that list's parameters with a
 * cursor into entries: Items skips entries, DeleteItems deletes them, InsertItem adds new content,
 * and any other parameter goes to the next entry. Any other result is inserted as new content and
 * the list is deleted, unless it is a three-parameter ShowListCommand.
 */
using System.Linq;

namespace Zenlavik.WPF
{
    class ProcessItemListEntryDocument : ProcessListEntryDocumentBase
    {
        internal override PositionedPaintObj OriginalObject
        {
            get {
                return null; 
            }
        }

        internal ProcessItemListEntryDocument(DataController.CommandFunctionInfo functionInfo)
            : base(functionInfo, Engine.NamesActiveDotRegions.ItemList)
        {
        }

        internal override EditableContentBase GetModule()
        {
            // An empty list has no module; otherwise the first entry's module stands for the whole
            // list.
            if (entries.Count == 0)
                return null;

            return entries[0].GetModule();
        }

        internal override ILocator GetAutocompleteLocator()
        {
            foreach (ProcessEntryDocumentBase entry in entries)
            {
                ILocator locator = entry.GetAutocompleteLocator();

                if (locator != null)
                    return locator; 
            }

            return null;
        }

        internal override Engine.MathOnlyObj GetProcessExpr()
        {
            Engine.MathOnlyObj processExpr = new Engine.MathOnlyObj(objectNameId);

            // Sorted by AbsY and then AbsX. For example, an entry at y=10, x=50 is sent before one
            // at y=20, x=0.
            foreach (ProcessEntryDocumentBase entry in entries.OrderBy(e => e.AbsY).ThenBy(e => e.AbsX))
            {
                processExpr.Add(entry.GetProcessExpr());
            }

            // An empty list yields null rather than an ItemList with no parameters.
            if (processExpr.ParameterCount == 0)
                return null; 

            return processExpr;
        }

        internal override void ProcessResult(Engine.MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
        {
            ProcessInfo info = GetInfo(groupInfo);

            resultExpr = CorrectResultExpr(resultExpr, objectNameId); 

            if (resultExpr.NameID == objectNameId)
            {
                if (ValidParameterCount(resultExpr))
                {
                    ReplaceItemList(resultExpr, info);
                }
                else
                {
                    // A result with an invalid parameter count records an error and leaves every
                    // entry untouched.
                    string functionName = MathCommon.NameList.GetName(functionInfo.FunctionNameId);

                    functionInfo.ErrorMessage.AddError("The ItemList returned by the function " + functionName 
                                                        + " must represent the same number of parameters as the ItemList passed to the function.");
                }
            }            
            else if (resultExpr.NameID != Engine.NamesActiveDotCode.ShowListCommand || resultExpr.ParameterCount != 3)
            {
                // Insert Results Before, and Delete the Current Item...            
                InsertDocumentResult(resultExpr, info);
                // Runs for any result not named ItemList, unless it is a ShowListCommand with
                // exactly three parameters. The new content is inserted before the list is
                // deleted.
                Delete(info);
            }
        }

        private void ReplaceItemList(Engine.MathOnlyObj resultExpr, ProcessInfo info)
        {
            // Cursor into entries. Items and DeleteItems advance it by the count that
            // GetEntryCount gives for their parameter, and each plain result advances it by one.
            // Example: Items whose list counts 2, followed by a plain result, sends that result to
            // entries[2].
            int entryIndex = 0;

            foreach(Engine.MathOnlyObj processExpr in resultExpr)
            {
                if (processExpr.NameID == Engine.NamesActiveDotRegions.Items && processExpr.ParameterCount == 1)
                {
                    ProcessEntryDocumentBase entry = entries[entryIndex];
                    Engine.MathOnlyObj updatedList = processExpr.Parameter(1);

                    entryIndex += GetEntryCount(updatedList);  
                }
                else if (processExpr.NameID == Engine.NamesActiveDotRegions.DeleteItems && processExpr.ParameterCount == 1)
                {
                    Engine.MathOnlyObj updatedList = processExpr.Parameter(1);
                    int deleteCount = GetEntryCount(updatedList);

                    // Deletes entries from the cursor onward. With the cursor at 1 and a count of
                    // 3, entries 1, 2 and 3 are deleted.
                    for (int i = 0; i < deleteCount; i++)
                    {
                        entries[i + entryIndex].Delete(info);  
                    }

                    entryIndex += deleteCount;
                }
                else if (processExpr.NameID == Engine.NamesActiveDotRegions.InsertItem && processExpr.ParameterCount == 1)
                {
                    Engine.MathOnlyObj insertedListItem = processExpr.Parameter(1);

                    InsertDocumentResult(insertedListItem, info);
                    // InsertItem consumes no existing entry, so the cursor stays where it is.
                    // Instead, info.ParentIndex moves on by one, so a following insertion uses the
                    // next index.
                    info.ParentIndex++; 
                }
                else
                {
                    // ProcessListItem: It would be easier to use the highlight groups for this...                
                    entries[entryIndex].ProcessResult(processExpr, info.GroupInfo);  
                    entryIndex++;
                }   

                // If there is an error...
                if (functionInfo.ErrorMessage.HasError)
                {
                    // Stops at the first error recorded by any entry, so later parameters are
                    // never applied.
                    break; 
                }
            }
        }

        internal override ExpressionContainer GetParentContainer()
        {
            // ItemLists are top Level...
            return null;
        }

        internal override int GetParentContainerIndex()
        {
            return -1; 
        }
    }
}
