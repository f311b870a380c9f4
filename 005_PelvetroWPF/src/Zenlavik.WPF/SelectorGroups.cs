/*
 * Commands that insert or delete expressions in a document module, or shift expressions
 * vertically. Insert and delete are each other's undo: each builds the other from the same
 * expression list. The space command undoes itself with the offset negated. Insert and delete also
 * add or remove the SymExpression items in the controller's index.
 */
using Zenlavik.VisualDisplay;
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine;
using Zenlavik.DataController;
using System.Windows;
using static Zenlavik.Engine.MathCommon;

namespace Zenlavik.WPF
{
    public class DocumentInsertExpressionList : ExpressionListCommand
    {
        public List<MathExpressionContent> ExprList { get; private set; }

        public override IEnumerable<PaintObj> ContentList => ExprList.Select(item => item.HighlightExpression);

        public DocumentInsertExpressionList(List<MathExpressionContent> exprList)
            : base(ActionCommandType.DocumentInsertExpressionList)
        {
            ExprList = exprList;
        }

        /// <summary>
        /// Only SymExpression items are kept; other positioned objects are dropped without notice.
        /// </summary>
        public DocumentInsertExpressionList(IEnumerable<PositionedPaintObj> symContentList, ContentBase parentContent)
            : base(ActionCommandType.DocumentInsertExpressionList)
        {
            ExprList = new List<MathExpressionContent>();
            foreach (PositionedPaintObj item in symContentList)
            {
                if (item is SymExpression expr)
                    ExprList.Add(new MathExpressionContent(expr, parentContent));
            }
        }

        public override void Execute()
        {
            // When the container is not a document module, Execute returns and leaves Status
            // unchanged.
            if (!(Container.Member is DocumentModule module))
                return;

            foreach (var item in ExprList)
            {
                module.Add(item.HighlightExpression);
            }

            // Only highlight expressions that are SymExpression are indexed, using their MathExpr
            // and this container.
            foreach (var item in ContentList.Where(item => item is SymExpression).Cast<SymExpression>())
            {
                Controller.IndexManager.AddExprToIndexer(item.MathExpr, Container);
            }

            Status = ActionCommandStatus.Finished;
            if (Undo == null)
            {
                Undo = new DocumentDeleteExpressionList(ExprList) { CommandSource = CommandSource };
            }
        }
    }

    public class DocumentDeleteExpressionList : ExpressionListCommand
    {
        public List<MathExpressionContent> ExprList { get; private set; }

        public override IEnumerable<PaintObj> ContentList => ExprList.Select(item => item.HighlightExpression);

        public DocumentDeleteExpressionList(IEnumerable<MathExpressionContent> exprList)
            : base(ActionCommandType.DocumentDeleteExpressionList)
        {
            // ToList copies the sequence, so the command keeps its own list.
            ExprList = exprList.ToList();
        }

        public override void Execute()
        {
            // Unlike insert, a container that is not a document module marks the command Failed.
            if (!(Container.Member is DocumentModule module))
            {
                Status = ActionCommandStatus.Failed;
                return;
            }

            foreach (var item in ExprList)
            {
                module.Remove(item.HighlightExpression);
            }

            foreach (var item in ContentList.Where(item => item is SymExpression).Cast<SymExpression>())
            {
                Controller.IndexManager.DeleteExprFromIndexer(item.MathExpr);
            }

            Status = ActionCommandStatus.Finished;
            if (Undo == null)
            {
                Undo = new DocumentInsertExpressionList(ExprList) { CommandSource = CommandSource };
            }
        }
    }

    public class DocumentInsertSpace : ExpressionListCommand
    {
        private readonly double SpaceAdded;
        private readonly List<PositionedContent> exprList;

        public override IEnumerable<PaintObj> ContentList => exprList.Select(item => item.PositionedObject);

        public DocumentInsertSpace(List<PositionedContent> exprList, double spaceAdded)
            : base(ActionCommandType.DocumentInsertSpace)
        {
            this.exprList = exprList;
            SpaceAdded = spaceAdded;
        }

        public override void Execute()
        {
            foreach (var item in exprList)
            {
                PositionedPaintObj po = item.PositionedObject;
                // Only Y moves, while X and the corner are kept. Example: Y 100 with 20 added
                // becomes 120, and the undo with -20 returns it to 100.
                po.LocateAt(po.X, po.Y + SpaceAdded, po.WhichCorner);

                item.RenderVisuals(RenderType.Full);
            }

            Status = ActionCommandStatus.Finished;
            if (Undo == null)
            {
                Undo = new DocumentInsertSpace(exprList, -SpaceAdded) { CommandSource = CommandSource };
            }
        }
    }
}
