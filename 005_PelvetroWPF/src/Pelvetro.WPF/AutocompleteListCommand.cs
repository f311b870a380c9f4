/*
 * Offers the entries of a show-list expression embedded in a command result as autocomplete
 * choices. The constructor finds the first well-formed show-list node in the result and records
 * its location. Update reads that node's list parameter into NameList. ApplyResult either hands
 * the choice to the command processor or substitutes it into the result. If the result still holds
 * show lists after substitution, a new list of this type is queued as pending, and a copy with all
 * show lists stripped is processed, so the next choice is offered after this one.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine ;
using Pelvetro.VisualDisplay ;


namespace Pelvetro.WPF
{
    internal class AutocompleteListCommand : AutocompleteListBase
    {
        public override AutocompleteStatus Status { get ; protected set; } 

        public override bool ShowAllVisible
        {
            get { return false; }
        }

        public override bool RenderingChanged
        {
            get { return NameList.FirstOrDefault(item => item.RenderingChanged) != null; }
        }


        #region Object Locator

        /// <summary>
        /// Placement comes from the process entry, because the base expression content is null for
        /// this list.
        /// </summary>
        public override ILocator GetAutocompleteLocator(EditableContentBase docContent)
        {
            return entry.GetAutocompleteLocator();
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Passes null to the base, so Content is null. If the result has no well-formed show list,
        /// location stays null and neither Update nor ApplyResult fills or applies anything.
        /// </summary>
        public AutocompleteListCommand(ProcessEntryBase entry, MathOnlyObj resultExpr, CommandGroupInfo info) : base(null)
        {
            this.entry = entry;
            this.resultExpr = resultExpr;
            this.info = info;
            MathOnlyObj showListLocation = GetShowListLocations(resultExpr).FirstOrDefault() ;
            location = (showListLocation != null) ? MathLocation.Create(resultExpr, showListLocation) : null;

            Status = AutocompleteStatus.New ;
        }

        #endregion


        #region Method Overrides
        public override bool ShortcutsEnabled
        {
            get { return true; }
        }

        private readonly CommandGroupInfo info;
        private readonly MathOnlyObj resultExpr;
        private readonly MathLocation location;
        private readonly ProcessEntryBase entry;

        /// <summary>
        /// Does nothing for a null choice or a missing location. Otherwise there are three
        /// outcomes: a command-style show list runs its own command, a choice that is itself a
        /// command is run, and any other choice is substituted into the result and processed.
        /// </summary>
        public override void ApplyResult(AutocompleteItemContent selectedContent)
        {
            if (selectedContent != null && location != null)
            {
                EditableContentBase docContent = entry.GetModule();
                MathOnlyObj showListExpr = location.Get(resultExpr);
                MathOnlyObj result = selectedContent.MathExpr;

                // A show-list-command node carries its own command expression, which is run with
                // the chosen expression as its argument.
                if (showListExpr.NameID == NamesActiveDotCode.ShowListCommand)
                {
                    MathOnlyObj commandExpression = showListExpr.Parameter(3);
                    info.Processor.ProcessSymCommand(commandExpression, result);
                }
                else if (MathCommon.NameList.GetNamespaceName(result.NameID) == "Active.Commands")
                {
                    info.Processor.ProcessSymCommand(result);
                }
                else
                {
                    if (!result.HasHighlightProperty())
                    {
                        result.SetHighlightProperty();
                    }
                    // Replaces the show-list node in place within resultExpr, so the shared result
                    // now carries the choice.
                    location.Get(resultExpr).ReplaceBy(result);

                    if (MathOnlyObj.HasShowList(resultExpr))
                    {
                        // Add pending autocomplete to next autocomplete location
                        AutocompleteListCommand list = new AutocompleteListCommand(entry, resultExpr, info);
                        docContent.AutoComplete.AddPending(list, list.GetAutocompleteLocator(docContent));
                        // Processes a copy, so stripping show lists for display leaves resultExpr
                        // intact for the pending list that still points into it.
                        MathOnlyObj refreshExpr = new MathOnlyObj(resultExpr);
                        RemoveShowLists(refreshExpr);

                        info.Processor.ProcessResult(entry, refreshExpr, info);

                    }
                    else
                    {
                        info.Processor.ProcessResult(entry, resultExpr, info);
                    }
                }

                // Ending this list after a choice lets a pending list, if one was queued, take
                // over.
                Status = AutocompleteStatus.Cancelled ;
            }
        }

        /// <summary>
        /// Replaces each ShowList or ShowListCommand node with its parameter 1, then descends into
        /// the node's parameters so that nested show lists are stripped as well.
        /// </summary>
        private void RemoveShowLists(MathOnlyObj resultExpr)
        {
            if (resultExpr.NameID == NamesActiveDotCode.ShowList || resultExpr.NameID == NamesActiveDotCode.ShowListCommand)
            {
                resultExpr.ReplaceBy(resultExpr.Parameter(1));
            }

            foreach (MathOnlyObj param in resultExpr)
            {
                RemoveShowLists(param);
            }
        }

        /// <summary>
        /// Always returns 0, so the first item is selected. Items are produced only when the
        /// recorded node still has the expected shape: ShowList with 2 parameters or
        /// ShowListCommand with 3, with parameter 2 being a List.
        /// </summary>
        public override int Update(string selectedName, AutocompleteSettings settings, Canceler cancel)
        {
            Status = AutocompleteStatus.Building;

            ClearNameList();
            EditableContentBase docContent = entry.GetModule();

            if (location != null)
            {
                MathOnlyObj showListExpr = location.Get(resultExpr);
                if (showListExpr != null)
                {
                    if ((showListExpr.NameID == NamesActiveDotCode.ShowList && showListExpr.ParameterCount == 2) ||
                        (showListExpr.NameID == NamesActiveDotCode.ShowListCommand && showListExpr.ParameterCount == 3))
                    {
                        MathOnlyObj list = showListExpr.Parameter(2) ;

                        if (list.NameID == NamesActiveDotCode.List)
                        {
                            foreach (MathOnlyObj param in list)
                            {
                                // Clears any highlight on each entry before it is wrapped as an
                                // item.
                                param.ClearHighlight() ;
                                SymExpression symExpression = new SymExpression(param) ;
                                AutocompleteItemContent item = new AutocompleteItemContent(
                                    MathCommon.NewText(string.Empty), symExpression, null, "Auto",
                                    System.Windows.Visibility.Collapsed, string.Empty, docContent.AutoComplete.Content);
                                // Cancellation is checked once per entry; items added before it
                                // stay in NameList, and Status ends as Cancelled.
                                if (cancel.Canceled)
                                {
                                    break;
                                }

                                NameList.Add(item);
                            }
                        }
                    }

                    Status = cancel.Canceled ? AutocompleteStatus.Cancelled : AutocompleteStatus.Complete;
                }
                else
                {
                    Status = AutocompleteStatus.Complete ;
                }
            }

            return 0 ;
        }

        /// <summary>
        /// Searches depth-first in parameter order and yields a matching node without searching
        /// inside it. For example, in f(ShowList(a, List(b, c)), g) the first result is the
        /// ShowList node, and nothing nested in it is visited.
        /// </summary>
        private IEnumerable<MathOnlyObj> GetShowListLocations(MathOnlyObj expr)
        {
            if (expr.NameID == NamesActiveDotCode.ShowList && expr.ParameterCount == 2)
            {
                yield return expr;
            }
            else if (expr.NameID == NamesActiveDotCode.ShowListCommand && expr.ParameterCount == 3)
            {
                yield return expr;
            }
            else
            {
                foreach (MathOnlyObj param in expr)
                {
                    foreach (MathOnlyObj loc in GetShowListLocations(param))
                    {
                        yield return loc;
                    }
                }
            }
        }

        #endregion

        #region Updating

        public override void UpdateRendering()
        {
            foreach (AutocompleteItemContent item in NameList)
            {
                item.UpdateRendering();
            }
        }

        #endregion
    }
}
