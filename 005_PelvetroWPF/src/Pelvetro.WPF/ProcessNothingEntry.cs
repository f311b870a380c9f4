/*
 * An entry with no document object behind it: the function receives a highlighted EmptyBox, the
 * position is the module's last click point, and results, deletion and highlight queries all do
 * nothing.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Collections.Generic;

namespace Pelvetro.WPF
{
	internal class ProcessNothingEntry : ProcessEntryDocumentBase
	{
		private readonly EditableContentBase moduleContent;

		/// <summary>
		/// Position is the point where the module was last clicked.
		/// </summary>
		internal override double AbsX => moduleContent.LastClick.X;
		internal override double AbsY => moduleContent.LastClick.Y;
		internal override PositionedPaintObj OriginalObject => null;

		public ProcessNothingEntry(CommandFunctionInfo functionInfo, EditableContentBase moduleContent)
			: base(functionInfo)
		{
			this.moduleContent = moduleContent;
		}

		internal override EditableContentBase GetModule()
		{
			return moduleContent;
		}

		internal override ILocator GetAutocompleteLocator()
		{
			return null;
		}

		internal override bool Contains(MathExpressionContent exprContent)
		{
			return false;
		}

		internal override void Delete(ProcessInfo info)
		{ }

		internal override MathExpressionContent GetFirstContent()
		{
			return null;
		}

		internal override MathOnlyObj GetProcessExpr()
		{
			// Highlight property 1 is set on the empty box, the same value set on highlighted
			// results elsewhere.
			var emptyBoxHighlighted = new MathOnlyObj(NamesCore.EmptyBox);
			emptyBoxHighlighted.SetHighlightProperty(1);
			return emptyBoxHighlighted;
		}

		/// <summary>
		/// The result is discarded; this entry issues no document commands.
		/// </summary>
		internal override void ProcessResult(MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
		{ }

		internal override ExpressionContainer GetParentContainer()
		{
			return null;
		}

		internal override int GetParentContainerIndex()
		{
			return -1;
		}

		internal override IEnumerable<ProcessEntryBase> GetHighlightedEntries()
		{
			yield break;
		}
	}
}
