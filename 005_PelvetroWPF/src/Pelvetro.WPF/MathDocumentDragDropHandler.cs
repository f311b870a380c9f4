using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Pelvetro.DataController;

namespace Pelvetro.WPF;

/// <summary>
/// Drag and drop of a document module: the highlighted expressions are dragged out as a
/// DraggedExpressionListClipboardData, and dropped ones are pasted where the mouse lets go, keeping their places
/// relative to each other. Expressions moved within the same document are removed from where they were.
/// </summary>
public class MathDocumentDragDropHandler : DragSourceBase, IDropHandler
{
    private readonly DocumentModuleContent docContent;
    private readonly DocumentDropHandler dropHandler;
    private List<MathExpressionContent> draggedContents = new();

    private static string Format => PelvetroClipboard.FormatName(PelvetroClipboardFormat.DragExpressions);

    public MathDocumentDragDropHandler(DocumentModuleContent docContent)
    {
        this.docContent = docContent;
        dropHandler = new DocumentDropHandler(this);
    }

    #region Drag source

    public override DragType CanDrag(ClickInfo info)
    {
        return docContent.CanDrag(info);
    }

    public override IDataObject GetData(ClickInfo info)
    {
        // Only expressions highlighted as a whole are remembered, since only those are removed
        // after a move.
        draggedContents = docContent.GetHighlightedItems().OfType<MathExpressionContent>()
            .Where(content => content.SubExpr == content.HighlightExpression).ToList();
        return docContent.BuildDragDataObject();
    }

    // a move within this document removes the expressions from where they were
    public override void Dropped(DragDropEffects dragResult)
    {
        // The list is emptied after any drag, so a later drag never removes these again.
        if (dragResult == DragDropEffects.Move)
        {
            foreach (var content in draggedContents)
                docContent.Remove(content);
        }
        draggedContents = new();
    }

    public override void SetError(Exception ex)
    {
        docContent.DataProvider.SubmitException(ex);
    }

    #endregion

    #region Drop handler

    void IDropHandler.Attach(UIElement element)
    {
        dropHandler.Attach(element);
        // The feedback handler is taken off in Shutdown, only while VisualSource is a UIElement.
        element.GiveFeedback += docContent.GiveFeeback;
    }

    void IDropHandler.Shutdown()
    {
        dropHandler.Shutdown();
    }

    public override void Shutdown()
    {
        if (VisualSource is UIElement element)
            element.GiveFeedback -= docContent.GiveFeeback;
        dropHandler.Shutdown();
        base.Shutdown();
    }

    private class DocumentDropHandler : DropHandlerBase
    {
        private readonly MathDocumentDragDropHandler owner;

        public DocumentDropHandler(MathDocumentDragDropHandler owner)
        {
            this.owner = owner;
        }

        protected override IDropProcessor GenerateDropProcessor(object sender, DragEventArgs e)
        {
            // The drop is ignored when the expression format is absent or the document is
            // read-only.
            if (!e.Data.GetDataPresent(Format) || !owner.docContent.Editable)
                return new DoNothingDropProcessor();
            return new ExpressionListDropProcessor(owner.docContent);
        }

        public override void SetError(Exception ex)
        {
            owner.SetError(ex);
        }
    }

    private class ExpressionListDropProcessor : DropProcessorBase
    {
        private readonly DocumentModuleContent docContent;
        private DraggedExpressionListClipboardData data;

        public ExpressionListDropProcessor(DocumentModuleContent docContent)
        {
            this.docContent = docContent;
        }

        // expressions of this document move (unless Ctrl is held), those of another one are copied
        public override void DragOver(object sender, DragEventArgs e)
        {
            base.DragOver(sender, e);
            e.Effects = GetEffect(e);
        }

        public override void Drop(object sender, DragEventArgs e)
        {
            base.Drop(sender, e);
            e.Effects = GetEffect(e);
            // Nothing is pasted when the data is missing or holds no expressions.
            if (GetData(e) is not { ExprList.Count: > 0 })
                return;

            Point dropPoint = e.GetPosition(docContent.MouseElement());
            // Every expression moves by the offset that puts the first one under the mouse. First
            // at (100,50) and dropped at (300,80) gives (200,30), so one at (120,90) lands at
            // (320,120).
            double dx = dropPoint.X - data.ExprList[0].AbsX;
            double dy = dropPoint.Y - data.ExprList[0].AbsY;
            // Only the first paste opens a new undo group, so one undo takes back the whole drop.
            bool newUndoGroup = true;
            foreach (var expr in data.ExprList)
            {
                docContent.PasteExpression(expr, new Point(expr.AbsX + dx, expr.AbsY + dy), newUndoGroup);
                newUndoGroup = false;
            }
        }

        private DraggedExpressionListClipboardData GetData(DragEventArgs e)
        {
            // Parsed once per processor and reused by DragOver, Drop and GetEffect.
            return data ??= DraggedExpressionListClipboardData.FromXml((string)e.Data.GetData(Format));
        }

        private DragDropEffects GetEffect(DragEventArgs e)
        {
            // Missing data counts as coming from another document, so it is copied.
            bool fromThisDocument = GetData(e)?.SourceId == docContent.ID;
            return fromThisDocument && !e.KeyStates.HasFlag(DragDropKeyStates.ControlKey) ? DragDropEffects.Move : DragDropEffects.Copy;
        }
    }

    #endregion
}
