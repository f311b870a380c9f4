/*
 * Converts expression trees into flow-document blocks. BuildPrintItem walks a SymExpression tree
 * and recurses through content lists. It turns bullet-formatted regions into two-column tables,
 * text into paragraphs, and any other expression into a canvas inside a BlockUIContainer. Each
 * expression copy is re-anchored at the origin. Its vertical gap from the previous item's bottom
 * is kept as YOffset and added to the block's top margin.
 */
using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using Pelvetro.DataController;
  using Pelvetro.Engine;
  using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
  public class PrintDocumentContent : ContentBase
  {
    /// <summary>
    /// Expressions added to the document in the correct order.
    /// </summary>
  protected ViewModelList<VisualViewModel, PositionedContent> expressions ;

    protected IDataProvider dataProvider ;

  public override IDataProvider DataProvider
  {
    get
    {
      return dataProvider;
    }
  }

    public ObservableCollection<VisualViewModel> Expressions
    {
    get
    {
      return expressions.Items ;
    }
    }

    public PrintDocumentContent( IDataProvider dataProvider )
    :
    base( null )
    {
    this.dataProvider = dataProvider;
    expressions = new ViewModelList< VisualViewModel, PositionedContent >() ;
    }

  public override MathOnlyObj BuildModuleSettings()
  {
    // Creates a new settings object on each call.
    return new MathOnlyObj( NamesCode.List );
    }

  /// <summary>
  /// In list order, each held expression has its display generated and its visuals built, then
  /// rendered immediately.
  /// </summary>
  internal override void GenerateDisplay(bool normalPriority = true)
  {
    foreach (var expression in expressions)
    {
      expression.GenerateDisplay(normalPriority);
      expression.PositionedObject.BuildVisuals();
      expression.RenderVisuals(RenderType.Immediate);
    }
  }

  private void BuildPrintItem(SymExpression symExpr, double previousBottom, BlockCollection blocks)
  {
    // Within a content list, previousBottom advances to each child's bottom, so each child's gap
    // is measured from the sibling above it.
    if (symExpr.MathExpr.NameID == NamesRegions.ContentList)
    {
      foreach (ParamDispObj paramDispObj in symExpr.DisplayExpr.Parameters)
      {
        BuildPrintItem(paramDispObj.MExpr, previousBottom, blocks);
        previousBottom = paramDispObj.MExpr.AbsY + paramDispObj.MExpr.YSize;
      }
    }
    else if (symExpr.MathExpr.NameID == NamesRegions.FormattedRegion &&
             symExpr.MathExpr.ParameterCount == 2)
    {
      // Handles only regions with exactly two parameters: parameter 1 is the format and parameter
      // 2 is the content. Formats other than the bullet format add no block.
      var formatExpr = symExpr.MathExpr.Parameter(1);
      var contentExpr = symExpr.MathExpr.Parameter(2);
      var contentSymExpr = symExpr.Find(contentExpr);
      if (formatExpr.NameID == NamesRegions.BulletFormat)
      {
          var table = BuildFormatTable(contentSymExpr, previousBottom);
          blocks.Add(table);
      }
    }
    else if (symExpr.MathExpr.NameID == NamesText.Text)
    {
      var expressionContent = BuildPrintExpression(symExpr, previousBottom);
      // Copies the margin and adds the gap to the previous item to its top. Example: a previous
      // bottom of 120 and text at Y 150 give an extra 30.
      var margin = new SymMargin(symExpr.DisplayExpr.Margin);
      margin.Top += expressionContent.YOffset;
      var paragraph = BuildParagraph(symExpr.MathExpr, margin);
      blocks.Add(paragraph);
    }
    else
    {
      var expressionContent = BuildPrintExpression(symExpr, previousBottom);
      var block = BuildExpressionBlock(expressionContent);
      blocks.Add(block);
    }
  }

  private Table BuildFormatTable(SymExpression symText, double previousBottom)
  {
    var table = new Table();
    table.Columns.Add(new TableColumn());
    table.Columns.Add(new TableColumn());
    var margin = symText.DisplayExpr.Margin;
    table.Margin = new Thickness(margin.Left, margin.Top, margin.Right, margin.Bottom);
    var rowGroup = new TableRowGroup();
    var bulletRow = new TableRow();
    bulletRow.Cells.Add(new TableCell(new Paragraph(new Run("a"))));
    var expressionCell = new TableCell();
    // Fills the content cell by recursing into BuildPrintItem, so the bullet content can be any
    // kind of item.
    BuildPrintItem(symText, previousBottom, expressionCell.Blocks);
    bulletRow.Cells.Add(expressionCell);
    rowGroup.Rows.Add(bulletRow);
    table.RowGroups.Add(rowGroup);
    return table;
  }

  private PrintExpressionContent BuildPrintExpression(SymExpression expr, double previousBottom)
    {
      // The copy is placed at the origin because the flow layout positions the block; only the
      // vertical gap is kept.
      var symExpr = new SymExpression(expr);
    var yOffset = expr.AbsY - previousBottom;
      symExpr.LocateAt(0, 0, DispBoxCorner.TL);
      var newExpressionContent = new PrintExpressionContent(symExpr, yOffset, this);
    newExpressionContent.GenerateDisplay();
    return newExpressionContent;
    }

  private Paragraph BuildParagraph(MathOnlyObj exprOnly, SymMargin textMargin)
  {
    var text = exprOnly.Properties.GetText();
    var paragraph = new Paragraph
      {
        Margin = new Thickness(textMargin.Left, textMargin.Top, textMargin.Right, textMargin.Bottom)
      };
      paragraph.Inlines.Add(new Run(text));
    foreach (var styleProperty in exprOnly.GetStyleProperties())
    {
          ApplySettingProperty(styleProperty, paragraph);
    }

    return paragraph;
  }

  private void ApplySettingProperty(SettingProperty settingProperty, Paragraph paragraph)
  {
  }

  private BlockUIContainer BuildExpressionBlock(PrintExpressionContent expr)
    {
      // The canvas becomes the content's View and hosts its visual view model. All visuals are
      // updated before the block is created.
      var expressionCanvas = new ExpressionCanvas { Expression = expr.ViewModel as IVisual };
      expr.View = expressionCanvas;
      expressionCanvas.HorizontalAlignment = HorizontalAlignment.Left;
    if (expr.ViewModel is VisualViewModel visualViewModel)
    {
      foreach (var viewModelVisual in visualViewModel.Visuals)
      {
          viewModelVisual.Update();
      }
    }

    var margin = expr.HighlightExpression.DisplayExpr.Margin;
    var blockContainer = new BlockUIContainer(expr.View);
    blockContainer.Margin = new Thickness(margin.Left, margin.Top + expr.YOffset, margin.Right,
                                                  margin.Bottom);
    return blockContainer;
  }
  }
}
