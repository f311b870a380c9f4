/*
 * Prepares expressions for fixed-page printing. The constructor copies each positioned expression
 * into a print-only MathExpressionContent, and splits multi-line text into one expression per line
 * so that page breaks can fall between lines. Print then slices the expressions by vertical
 * position into pages. Each page's height is the page height less the document module's top and
 * bottom margins. The expressions on a page are shifted into page coordinates and placed on a
 * MathListCanvas in a FixedDocument. Each new page starts at the top of the highest unprinted
 * expression, so an expression moves whole to the next page instead of being cut.
 */
using Pelvetro.Engine;
using Pelvetro.DataController;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using Pelvetro.VisualDisplay;
using System.Linq;

namespace Pelvetro.WPF
{
  public class PrintContent : ContentBase
  {
    protected ViewModelList<VisualViewModel, ContentBase> expressions;

    protected IDataProvider dataProvider;

    /// <summary>
    /// Returned unchanged by BuildModuleSettings.
    /// </summary>
    private readonly MathOnlyObj moduleSettings;

    public override IDataProvider DataProvider
    {
      get { return dataProvider; }
    }

    public override ITypeComparer TypeComparer { get { return dataProvider.TypeComparer; } }

    public override MathObjectGenerator Generator { get { return dataProvider.Generator; } }

    public ObservableCollection<VisualViewModel> Expressions
    {
      get { return expressions.Items; }
    }

    public PrintContent(IDataProvider dataProvider, ViewModelList<VisualViewModel, PositionedContent> sourceExpressions,
                        MathOnlyObj moduleSettings)
      : base(null)
    {
      this.dataProvider = dataProvider;
      this.moduleSettings = moduleSettings;
      expressions = new ViewModelList<VisualViewModel, ContentBase>();
      // Each source is expanded by BuildPrintExpressions, so one source can add zero, one or
      // several print expressions.
      foreach (PositionedContent positionedContent in sourceExpressions)
      {
        foreach (PositionedContent positionedPaintObj in BuildPrintExpressions(positionedContent.PositionedObject))
        {
          expressions.Add(positionedPaintObj);
        }
      }
    }

    public DocumentPaginator Print(Size pageSize)
    {
      var document = new FixedDocument();
      document.DocumentPaginator.PageSize = pageSize;
      var pageHeight = document.DocumentPaginator.PageSize.Height;
      foreach (var page in PrintPages(pageHeight))
      {
        // A slice with no expressions produces no page, so a vertical gap taller than a page does
        // not print a blank page.
        if (page.Count > 0)
        {
          var fixedPage = new FixedPage
                          {
                            Width = document.DocumentPaginator.PageSize.Width,
                            Height = document.DocumentPaginator.PageSize.Height
                          };
          var canvas = new MathListCanvas { Expressions = page };
          fixedPage.Children.Add(canvas);
          var pageContent = new PageContent();
          ((IAddChild)pageContent).AddChild(fixedPage);
          document.Pages.Add(pageContent);
        }
      }

      return document.DocumentPaginator;
    }

    /// <summary>
    /// Yields one collection per page until the offset reaches the lowest expression bottom. The
    /// items on each page are marked completed, so they are never placed twice.
    /// </summary>
    private IEnumerable<ObservableCollection<VisualViewModel>> PrintPages(double pageHeight)
    {
      var margin = dataProvider.Doc.Settings.GetMargins(MemberType.DocumentModule);
      // Example: a page height of 1056 with top and bottom margins of 48 leaves 960 for content.
      var effectivePageHeight = pageHeight - margin.Top - margin.Bottom;
      var completed = new List<ContentBase>();
      var offset = 0.0;
      var maxExprY = GetMaxExprY();
      while (offset < maxExprY)
      {
        var includedExpressions = GetPage(offset, effectivePageHeight, margin.Top, completed);
        yield return includedExpressions;
        foreach (var visualViewModel in includedExpressions)
        {
          completed.Add(visualViewModel.Content);
        }

        offset = UpdateOffset(offset + effectivePageHeight, completed);
      }
    }

    /// <summary>
    /// The next page starts at the smallest top among the unprinted expressions, but never beyond
    /// defaultOffset, the end of the current page. Example: with effective height 960 and offset 0,
    /// an expression with top 900 and height 100 does not fit, because its bottom 1000 is not below
    /// 960, so the next offset is 900 and it opens the next page. When nothing is left,
    /// defaultOffset is used.
    /// </summary>
    private double UpdateOffset(double defaultOffset, List<ContentBase> completed)
    {
      var offsetValue = -1.0;
      foreach (VisualViewModel expression in Expressions)
      {
        if (!completed.Contains(expression.Content))
        {
          var exprContent = expression.Content as MathExpressionContent;
          if (exprContent != null)
          {
            if (offsetValue < 0)
            {
              offsetValue = exprContent.HighlightExpression.DisplayExpr.AbsY;
            }
            else if (exprContent.HighlightExpression.DisplayExpr.AbsY < offsetValue)
            {
              offsetValue = exprContent.HighlightExpression.DisplayExpr.AbsY;
            }
          }
        }
      }

      if (offsetValue < 0)
      {
        offsetValue = defaultOffset;
      }
      else if (offsetValue > defaultOffset)
      {
        offsetValue = defaultOffset;
      }

      return offsetValue;
    }

    /// <summary>
    /// An expression is included only if its top is at or after the offset and its bottom is before
    /// offset + pageHeight. For this test its height is capped at 90% of the page, so an expression
    /// taller than that still fits on a page that starts at its top.
    /// </summary>
    private ObservableCollection<VisualViewModel> GetPage(double offset, double pageHeight, double topMargin,
                                                           List<ContentBase> completed)
    {
      var includedExpressions = new ObservableCollection<VisualViewModel>();
      foreach (VisualViewModel expression in Expressions)
      {
        var exprContent = expression.Content as MathExpressionContent;
        if (!completed.Contains(exprContent))
        {
          var exprTop = exprContent.HighlightExpression.DisplayExpr.AbsY;
          var exprHeight = System.Math.Min(pageHeight * 0.9, exprContent.HighlightExpression.DisplayExpr.YSize);
          var exprBottom = exprContent.HighlightExpression.DisplayExpr.AbsY + exprHeight;
          if (exprTop >= offset && exprBottom < offset + pageHeight)
          {
            var absX = exprContent.HighlightExpression.X;
            var absY = exprContent.HighlightExpression.Y;
            var whichCorner = exprContent.HighlightExpression.WhichCorner;
            // Moves the expression into page coordinates by subtracting the page offset and adding
            // the top margin. Example: Y 1000 on a page starting at 900 with a top margin of 48
            // lands at 148.
            exprContent.HighlightExpression.LocateAt(absX, absY - offset + topMargin, whichCorner);
            foreach (var viewModelVisual in expression.Visuals)
            {
              // After the move, only the visuals marked as changed are refreshed.
              if (viewModelVisual.HasChanged)
              {
                viewModelVisual.Update();
              }
            }

            includedExpressions.Add(expression);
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
    /// Returns the bottom of the lowest expression; PrintPages stops once the page offset reaches
    /// it. With no expressions the result is 0, which gives no pages.
    /// </summary>
    private double GetMaxExprY()
    {
      var maxY = 0.0;
      foreach (VisualViewModel visualViewModel in Expressions)
      {
        var exprContent = visualViewModel.Content as MathExpressionContent;
        if (exprContent != null)
        {
          var exprBottom = exprContent.HighlightExpression.AbsY +
                    exprContent.HighlightExpression.DisplayExpr.YSize;
          if (exprBottom > maxY)
          {
            maxY = exprBottom;
          }
        }
      }

      return maxY;
    }

    /// <summary>
    /// Text expressions are split by line, other SymExpressions become one copy each, and each
    /// display expression of an ExpressionContainer becomes a copy. Any other object yields
    /// nothing.
    /// </summary>
    private IEnumerable<PositionedContent> BuildPrintExpressions(PositionedPaintObj positionedContent)
    {
      var symExpr = positionedContent as SymExpression;
      if (symExpr != null)
      {
        if (symExpr.MathExpr.NameID == NamesText.Text)
        {
          foreach (var textContent in BuildTextExpression(symExpr))
          {
            yield return textContent;
          }
        }
        else
        {
          yield return BuildPrintExpression(symExpr);
        }
      }
      else
      {
        var exprContainer = positionedContent as ExpressionContainer;
        if (exprContainer != null)
        {
          foreach (var containerSymExpr in exprContainer.Formatting.DisplayExpressions)
          {
            yield return BuildPrintExpression(containerSymExpr);
          }
        }
      }
    }

    private IEnumerable<MathExpressionContent> BuildTextExpression(SymExpression expr)
    {
      TextDispObj textObj = null;
      // If the display holds several TextDispObj items, the last one is used; if it holds none, no
      // expression is produced.
      foreach (MathDispObj mathDispObj in expr.DisplayExpr)
      {
        if (mathDispObj is TextDispObj textDispObj)
        {
          textObj = textDispObj;
        }
      }

      if (textObj != null)
      {
        if (textObj.NumberOfLines == 1)
        {
          yield return BuildPrintExpression(expr);
        }
        else
        {
          int pos = 0;
          for (int i = 0; i < textObj.NumberOfLines; i++)
          {
            PelvetroTextLine textLine = textObj.GetLine(i);
            // Each line takes its Length characters from DisplayText, clamped to the characters
            // that remain so that Substring never runs past the end. Example: 10 characters with
            // line lengths 6 and 5 give 6, then min(5, 4) = 4.
            int length = System.Math.Min(textLine.Length, textObj.DisplayText.Length - pos);
            string text = textObj.DisplayText.Substring(pos, length);
            var textOnly = new MathOnlyObj(NamesText.Text);
            textOnly.Properties.SetText(text);
            var textExpr = new SymExpression(textOnly);
            // Each line becomes its own top-left anchored text expression, at the original X and
            // at the original Y plus the line's Y and extra spacing.
            textExpr.LocateAt(expr.AbsX, expr.AbsY + textLine.Y + textLine.ExtraSpace, DispBoxCorner.TL);
            pos += length;
            yield return BuildPrintExpression(textExpr);
          }
        }
      }
    }

    /// <summary>
    /// Copies the expression, anchors the copy's top-left corner at the source's absolute position
    /// and generates its print display under this content.
    /// </summary>
    private MathExpressionContent BuildPrintExpression(SymExpression expr)
    {
      var locX = expr.AbsX;
      var locY = expr.AbsY;
      var symExpr = new SymExpression(expr);
      symExpr.LocateAt(locX, locY, DispBoxCorner.TL);
      var newExpressionContent = new MathExpressionContent(symExpr, this);
      newExpressionContent.GeneratePrintDisplay();
      return newExpressionContent;
    }
  }
}
