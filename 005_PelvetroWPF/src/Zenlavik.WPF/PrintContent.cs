/*
 * Prepares math document content for printing. PrintContent copies each source expression,
 * splitting multi-line text into one expression per line, and builds a print display for each
 * copy. It then paginates: each pass picks the unprinted expressions that fit within one page
 * below the current offset and shifts them onto the page below the top margin. The offset then
 * moves to the topmost unprinted expression, but no more than one page further on. Print puts each
 * non-empty page into a FixedPage holding a MathListCanvas. PrintDocumentContent instead builds
 * flow-document blocks, and each block carries its vertical gap from the previous item as a top
 * margin.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Expression content that keeps the vertical gap between it and the preceding printed item.
    /// </summary>
    public class PrintExpressionContent : MathExpressionContent
    {
        public double YOffset;

        public PrintExpressionContent(SymExpression symExpr, double yOffset, ContentBase parentContent) : base(symExpr, parentContent)
        {
            // Stored as an absolute value, so a negative gap still gives positive spacing; for
            // example, -12 becomes 12.
            this.YOffset = System.Math.Abs(yOffset);
        }

        /// <summary>
        /// Updates only the highlight expression's display and notifies the view model;
        /// BuildExpressionBlock later updates the visuals.
        /// </summary>
        internal void GenerateDisplay()
        {
            var settingInfo = new DocumentSettingInfo(BuildModuleSettings());

            Generator.Update(HighlightExpression, settingInfo, TypeComparer);
            VisualsChanged();
        }
    }

    public class PrintContent : ContentBase
    {
        protected IDataProvider dataProvider;
        protected ViewModelList<VisualViewModel, ContentBase> expressions;

        /// <summary>
        /// Returned unchanged by BuildModuleSettings, so every print expression is generated with
        /// these settings.
        /// </summary>
        private readonly MathOnlyObj moduleSettings;

        public override IDataProvider DataProvider => dataProvider;
        public System.Collections.ObjectModel.ObservableCollection<VisualViewModel> Expressions => expressions.Items;

        /// <summary>
        /// One source item can expand into several print expressions: text is split by line and
        /// containers are split by display expression. All of them are added in source order.
        /// </summary>
        public PrintContent(IDataProvider dataProvider, ViewModelList<VisualViewModel, PositionedContent> sourceExpressions, MathOnlyObj moduleSettings) 
            : base(null)
        {
            this.dataProvider = dataProvider;
            this.moduleSettings = moduleSettings;

            expressions = new ViewModelList<VisualViewModel, ContentBase>();
            foreach (var positionedContent in sourceExpressions)
            {
                foreach (var content in BuildPrintExpressions(positionedContent.PositionedObject))
                    expressions.Add(content);
            }
        }

        /// <summary>
        /// The page size is read back from the paginator after it is set, and that effective height
        /// drives pagination.
        /// </summary>
        public DocumentPaginator Print(Size pageSize)
        {
            var fixedDocument = new FixedDocument();
            fixedDocument.DocumentPaginator.PageSize = pageSize;
            var effectiveSize = fixedDocument.DocumentPaginator.PageSize;

            foreach (var includedExpressions in PrintPages(effectiveSize.Height))
            {
                // Pages that no expression fits are dropped, so there can be fewer pages than
                // pagination passes.
                if (includedExpressions.Count > 0)
                {
                    var fixedPage = new FixedPage
                    {
                        Width = fixedDocument.DocumentPaginator.PageSize.Width,
                        Height = fixedDocument.DocumentPaginator.PageSize.Height
                    };
                    var printObject = new MathListCanvas {Expressions = includedExpressions};
                    fixedPage.Children.Add(printObject);

                    var pageContent = new PageContent();
                    ((System.Windows.Markup.IAddChild) pageContent).AddChild(fixedPage);
                    fixedDocument.Pages.Add(pageContent);
                }
            }

            return fixedDocument.DocumentPaginator;
        }

        /// <summary>
        /// Lazy: each page is yielded before its expressions are marked completed and the next
        /// offset is computed.
        /// </summary>
        private IEnumerable<System.Collections.ObjectModel.ObservableCollection<VisualViewModel>> PrintPages(double pageHeight)
        {
            // Paper margins reduce the usable height; for example, a page of 1056 with top and
            // bottom margins of 96 leaves 864.
            var margin = dataProvider.Doc.Settings.GetMargins(MemberType.Paper);
            var effectivePageHeight = pageHeight - margin.Top - margin.Bottom;
            var completed = new List<ContentBase>();

            double offset = 0;
            var maxExprY = GetMaxExprY();
            // The loop ends once the offset reaches the lowest expression bottom found by
            // GetMaxExprY.
            while (offset < maxExprY)
            {
                var includedExpressions = GetPage(offset, effectivePageHeight, margin.Top, completed);
                yield return includedExpressions;

                foreach (var expression in includedExpressions)
                    completed.Add(expression.Content);

                var defaultOffset = offset + effectivePageHeight;
                // The next page starts at the topmost unprinted expression, but no more than one
                // full page further on.
                offset = UpdateOffset(defaultOffset, completed);
            }
        }

        /// <summary>
        /// Finds the smallest display AbsY among expressions not yet completed, using -1 to mean
        /// none was found. When there is none, or the smallest lies beyond defaultOffset,
        /// defaultOffset is used. Example: with offset 0, page height 864 and remaining tops at 700
        /// and 900, the result is 700. An expression that starts on one page but does not fit there
        /// therefore begins the next page.
        /// </summary>
        private double UpdateOffset(double defaultOffset, List<ContentBase> completed)
        {
            double maxOffset = -1;
            foreach (var viewModel in Expressions)
            {
                if (!completed.Contains(viewModel.Content))
                {
                    if (viewModel.Content is MathExpressionContent expressionContent)
                    {
                        if (maxOffset < 0)
                            maxOffset = expressionContent.HighlightExpression.DisplayExpr.AbsY;
                        else if (expressionContent.HighlightExpression.DisplayExpr.AbsY < maxOffset)
                            maxOffset = expressionContent.HighlightExpression.DisplayExpr.AbsY;
                    }
                }
            }

            if (maxOffset < 0)
                maxOffset = defaultOffset;
            else if (maxOffset > defaultOffset)
                maxOffset = defaultOffset;
            return maxOffset;
        }

        /// <summary>
        /// An unprinted expression is included when its top is at or below the offset and its
        /// bottom lies above offset + pageHeight.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<VisualViewModel> GetPage(double offset, double pageHeight, double topMargin, List<ContentBase> completed)
        {
            var includedExpressions = new System.Collections.ObjectModel.ObservableCollection<VisualViewModel>();
            foreach (var viewModel in Expressions)
            {
                var expressionContent = viewModel.Content as MathExpressionContent;
                if (!completed.Contains(expressionContent))
                {
                    double exprTop = expressionContent.HighlightExpression.DisplayExpr.AbsY;
                    // Height is capped at 90% of the page so that a taller expression can still be
                    // placed. For example, with a page height of 864 an expression 1000 tall
                    // counts as 777.6, so it fits only when its top is less than 86.4 below the
                    // offset.
                    var exprHeight = System.Math.Min(pageHeight * 0.9, expressionContent.HighlightExpression.DisplayExpr.YSize);
                    double exprbottom = expressionContent.HighlightExpression.DisplayExpr.AbsY + exprHeight;

                    if (exprTop >= offset && exprbottom < offset + pageHeight)
                    {
                        double x = expressionContent.HighlightExpression.X;
                        double y = expressionContent.HighlightExpression.Y;
                        var corner = expressionContent.HighlightExpression.WhichCorner;
                        // The move is applied to the shared content itself. Its Y is shifted up by
                        // offset and down by topMargin, keeping its own corner; for example, y
                        // 1000 with offset 864 and margin 96 gives 232.
                        expressionContent.HighlightExpression.LocateAt(x, y - offset + topMargin, corner);

                        // After the move, only visuals flagged as changed are refreshed.
                        foreach (var visual in viewModel.Visuals)
                        {
                            if (visual.HasChanged)
                                visual.Update();
                        }

                        includedExpressions.Add(viewModel);
                    }
                }
            }
            return includedExpressions;
        }

        public override MathOnlyObj BuildModuleSettings()
        {
            return moduleSettings;
        }

        /// <summary>
        /// Lowest bottom edge over all expressions, computed as HighlightExpression.AbsY plus the
        /// display height. It is 0 when there are no expressions, and then PrintPages yields no
        /// pages.
        /// </summary>
        private double GetMaxExprY()
        {
            double y = 0;
            foreach (var viewModel in Expressions)
            {
                if (viewModel.Content is MathExpressionContent expressionContent)
                {
                    var exprY = expressionContent.HighlightExpression.AbsY + expressionContent.HighlightExpression.DisplayExpr.YSize;
                    if (exprY > y)
                        y = exprY;
                }
            }

            return y;
        }

        /// <summary>
        /// Text expressions go through line splitting, and containers give one print expression per
        /// display expression. Any other positioned object gives nothing.
        /// </summary>
        private IEnumerable<PositionedContent> BuildPrintExpressions(PositionedPaintObj positionedContent)
        {
            if (positionedContent is SymExpression symExpr)
            {
                if (symExpr.MathExpr.NameID == NamesText.Text)
                {
                    foreach (var expr in BuildTextExpression(symExpr))
                        yield return expr;
                }
                else
                    yield return BuildPrintExpression(symExpr);
            }
            else if (positionedContent is ExpressionContainer expressionContainer)
            {
                foreach (var expression in expressionContainer.Formatting.DisplayExpressions)
                    yield return BuildPrintExpression(expression);
            }
        }

        /// <summary>
        /// Uses the last TextDispObj found in the display tree. Without one, nothing is produced; a
        /// single line is copied as a whole.
        /// </summary>
        private IEnumerable<MathExpressionContent> BuildTextExpression(SymExpression expr)
        {
            TextDispObj textObj = null;
            foreach (var displayObject in expr.DisplayExpr)
            {
                if (displayObject is TextDispObj textDispObj)
                    textObj = textDispObj;
            }

            if (textObj != null)
            {
                if (textObj.NumberOfLines == 1)
                    yield return BuildPrintExpression(expr);
                else
                {
                    var pos = 0;
                    for (var index = 0; index < textObj.NumberOfLines; index++)
                    {
                        var textLine = textObj.GetLine(index);
                        // Each line takes its own length of DisplayText from the running position,
                        // clipped to the characters that remain. For example, 10 characters with
                        // lines of 6 and 6 give the substrings 0–6 and 6–10.
                        var length = System.Math.Min(textLine.Length, textObj.DisplayText.Length - pos);
                        var subString = textObj.DisplayText.Substring(pos, length);

                        var exprMath = new MathOnlyObj(NamesText.Text);
                        exprMath.Properties.SetText(subString);
                        var subExpr = new SymExpression(exprMath);
                        // Each line becomes a new text expression at the source's left edge. It
                        // sits below the source top by the line's Y plus its extra spacing.
                        subExpr.LocateAt(expr.AbsX, expr.AbsY + textLine.Y + textLine.ExtraSpace, DispBoxCorner.UpperLeft);

                        pos += length;
                        yield return BuildPrintExpression(subExpr);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the expression, pins the copy's upper-left corner to the source's absolute
        /// position so pagination reads document coordinates, and then generates its print display.
        /// </summary>
        private MathExpressionContent BuildPrintExpression(SymExpression expr)
        {
            var originalPosition = new Point(expr.AbsX, expr.AbsY);
            var plainExpression = new SymExpression(expr);
            plainExpression.LocateAt(originalPosition.X, originalPosition.Y, DispBoxCorner.UpperLeft);
            var printExpression = new MathExpressionContent(plainExpression, this);
            printExpression.GeneratePrintDisplay();
            return printExpression;
        }
    }

    public class PrintDocumentContent : ContentBase
    {
        protected IDataProvider dataProvider;
        protected ViewModelList<VisualViewModel, PositionedContent> expressions;

        public override IDataProvider DataProvider => dataProvider;
        public System.Collections.ObjectModel.ObservableCollection<VisualViewModel> Expressions => expressions.Items;

        public PrintDocumentContent(IDataProvider dataProvider)
            : base(null)
        {
            this.dataProvider = dataProvider;

            expressions = new ViewModelList<VisualViewModel, PositionedContent>();
        }

        /// <summary>
        /// Uses a new list settings object, not settings taken from a document module.
        /// </summary>
        public override MathOnlyObj BuildModuleSettings()
        {
            return new MathOnlyObj(NamesCode.List);
        }

        /// <summary>
        /// For each held expression, the display is generated, visuals are built and then
        /// non-highlighted rendering runs, in that order.
        /// </summary>
        internal override void GenerateDisplay(bool normalPriority = true)
        {
            foreach (var expression in expressions)
            {
                expression.GenerateDisplay(normalPriority);
                expression.PositionedObject.BuildVisuals();
                expression.RenderVisuals(RenderType.NonHighlighted);
            }
        }

        /// <summary>
        /// Recurses through content lists. Each parameter's bottom becomes previousBottom for the
        /// next parameter, so gaps are measured between siblings.
        /// </summary>
        private void BuildPrintItem(SymExpression symExpr, double previousBottom, BlockCollection blocks)
        {
            if (symExpr.MathExpr.NameID == NamesRegions.ContentList)
            {
                foreach (var paramater in symExpr.DisplayExpr.Parameters)
                {
                    BuildPrintItem(paramater.MExpr, previousBottom, blocks);
                    previousBottom = paramater.MExpr.AbsY + paramater.MExpr.YSize;
                }
            }
            else if (symExpr.MathExpr.NameID == NamesRegions.FormattedRegion && symExpr.MathExpr.ParameterCount == 2)
            {
                // Formatted regions with exactly two parameters hold the format in parameter 1 and
                // the content in parameter 2. The content is located in the display tree with
                // Find, and only bullet formats add a block.
                var formatOnlyExpr = symExpr.MathExpr.Parameter(1);
                var content = symExpr.MathExpr.Parameter(2);
                var childExpr = symExpr.Find(content);

                if (formatOnlyExpr.NameID == NamesRegions.BulletFormat)
                {
                    var table = BuildFormatTable(childExpr, previousBottom);
                    blocks.Add(table);               
                }
            }
            else
            {
                if (symExpr.MathExpr.NameID == NamesText.Text)
                {
                    // For text, the print expression is built only for its gap, which is added to
                    // the display margin's top in the paragraph.
                    var textExpr = BuildPrintExpression(symExpr, previousBottom);
                    var textMargin = new SymMargin(symExpr.DisplayExpr.Margin);

                    textMargin.Top = textMargin.Top + textExpr.YOffset;
                    var paragraph = BuildParagraph(symExpr.MathExpr, textMargin);
                    blocks.Add(paragraph);
                }
                else
                {
                    var printExpression = BuildPrintExpression(symExpr, previousBottom);
                    blocks.Add(BuildExpressionBlock(printExpression));
                }
            }
        }

        /// <summary>
        /// Builds two columns: the first cell holds a fixed one-character run, and the second is
        /// filled recursively by BuildPrintItem. The table's margins come from the content's
        /// display margin.
        /// </summary>
        private Table BuildFormatTable(SymExpression symText, double previousBottom)
        {
            var table = new Table
            {
                Columns =
                {
                    new TableColumn(), new TableColumn()
                }
            };

            var spacingMargin = symText.DisplayExpr.Margin;
            table.Margin = new Thickness(spacingMargin.Left, spacingMargin.Top, spacingMargin.Right, spacingMargin.Bottom);

            var rowGroup = new TableRowGroup();
            var row = new TableRow();
            row.Cells.Add(new TableCell(new Paragraph(new Run("a"))));
            var content = new TableCell();
            BuildPrintItem(symText, previousBottom, content.Blocks);
            row.Cells.Add(content);
            rowGroup.Rows.Add(row);
            table.RowGroups.Add(rowGroup);

            return table;
        }

        private PrintExpressionContent BuildPrintExpression(SymExpression expr, double previousBottom)
        {
            // Gap between this expression's top and the previous bottom; for example, AbsY 150
            // with previousBottom 120 gives 30. The copy is placed at 0,0 because the flow layout
            // positions the block.
            var yOffset = expr.AbsY - previousBottom;
            var plainExpression = new SymExpression(expr);
            plainExpression.LocateAt(0, 0, DispBoxCorner.UpperLeft);
            var printExpression = new PrintExpressionContent(plainExpression, yOffset, this);
            printExpression.GenerateDisplay();
            return printExpression;
        }

        /// <summary>
        /// The text comes from the expression's properties, and the given margin becomes the
        /// paragraph margin.
        /// </summary>
        private Paragraph BuildParagraph(MathOnlyObj exprOnly, SymMargin textMargin)
        {
            var text = exprOnly.Properties.GetText();
            var paragraph = new Paragraph {Margin = new Thickness(textMargin.Left, textMargin.Top, textMargin.Right, textMargin.Bottom)};
            paragraph.Inlines.Add(new Run(text));

            foreach (var settingProperty in exprOnly.GetStyleProperties())
                ApplySettingProperty(settingProperty, paragraph);
            
            return paragraph;
        }

        private void ApplySettingProperty(SettingProperty settingProperty, Paragraph paragraph)
        {
        }

        /// <summary>
        /// The canvas is assigned as the view before every visual is updated, whether changed or
        /// not.
        /// </summary>
        private BlockUIContainer BuildExpressionBlock(PrintExpressionContent expr)
        {
            var exprCanvas = new ExpressionCanvas
            {
                Expression = expr.ViewModel as IVisual,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };
            expr.View = exprCanvas;


            if (expr.ViewModel is VisualViewModel viewModel)
            {
                foreach (var visual in viewModel.Visuals)
                {
                    visual.Update();
                }
            }
            
            // The top margin is the display margin's top plus YOffset, so the gap to the previous
            // item is kept in the flow layout.
            var spacingMargin = expr.HighlightExpression.DisplayExpr.Margin;
            return new BlockUIContainer(expr.View)
            {
                Margin = new Thickness(spacingMargin.Left, spacingMargin.Top + expr.YOffset, spacingMargin.Right, spacingMargin.Bottom)
            };
        }
    }
}
