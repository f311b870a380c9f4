/*
 * Draws a grid of character cells, one for each code from 1 up to one below numChar, in the font,
 * style and weight held by three dependency properties. A left click on a cell appends that
 * character to the Symbol of a SymbolEditorContent view model. Loading the control or changing any
 * of the three properties calls UpdateTable, which runs Recalculate to size the grid from the
 * current ActualWidth and then re-renders the single DrawingVisual. The click handler reuses the
 * last computed cell size and column count, so its hit-testing matches the grid as last drawn.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for SymbolTable.xaml
    /// </summary>
    public partial class SymbolTable
    {
        /// <summary>
        /// All three properties share CurrentChangedCallback, so any font, style or weight change
        /// redraws the whole table.
        /// </summary>
        public static readonly DependencyProperty CurrentFontProperty                             // WPF properties can be bound in XAML.
                = DependencyProperty.Register("CurrentFont", typeof(FontFamily), typeof(SymbolTable),
                new PropertyMetadata(ResourceManager.DefaultFont,
                    CurrentChangedCallback));

        public static readonly DependencyProperty CurrentFontStyleProperty                          // WPF properties can be bound in XAML.
                = DependencyProperty.Register("CurrentFontStyle", typeof(FontStyle), typeof(SymbolTable),
                new PropertyMetadata(ResourceManager.DefaultTextStyle,
                    CurrentChangedCallback));

        public static readonly DependencyProperty CurrentFontWeightProperty                         // WPF properties can be bound in XAML.
                = DependencyProperty.Register("CurrentFontWeight", typeof(FontWeight), typeof(SymbolTable),
                new PropertyMetadata(ResourceManager.DefaultWeight,
                    CurrentChangedCallback));

        private static void CurrentChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The null-conditional call skips redrawing when the owner is not a SymbolTable.
            var symTable = obj as SymbolTable;
            symTable?.UpdateTable();
        }

        public FontFamily CurrentFont
        {
            get { return (FontFamily)GetValue(CurrentFontProperty); }
            set { SetValue(CurrentFontProperty, value); }
        }

        public FontStyle CurrentFontStyle
        {
            get { return (FontStyle)GetValue(CurrentFontStyleProperty); }
            set { SetValue(CurrentFontStyleProperty, value); }
        }

        public FontWeight CurrentFontWeight
        {
            get { return (FontWeight)GetValue(CurrentFontWeightProperty); }
            set { SetValue(CurrentFontWeightProperty, value); }
        }

        /// <summary>
        /// This value sets the drawn text size and is also the base for the row height and cell
        /// width.
        /// </summary>
        readonly int charSetPoints = 12;
        /// <summary>
        /// Codes that are drawn, or accepted from a click, stop one below this value.
        /// </summary>
        readonly int numChar = 262;

        /// <summary>
        /// Only Recalculate sets these four values, and both drawing and hit-testing read them.
        /// </summary>
        double verticalIncrement;
        int chrPerLine;
        double cellWidth;
        int lines;


        readonly Brush drawingBrush = Brushes.AliceBlue;
        readonly Pen drawingPen = new Pen(Brushes.LightGray, 2);
        readonly DrawingVisual tableGrid;


        public SymbolTable()
        {
            InitializeComponent();
            tableGrid = new DrawingVisual();
            // The visual is attached only once; each UpdateTable replaces its content through
            // RenderOpen.
            tableCanvas.AddVisual(tableGrid);
        }

        private void Recalculate()
        {
            // At 12 points the row height is 18 and the cell width is 27.9.
            verticalIncrement = (int)Math.Round(charSetPoints * 1.5);
            cellWidth = verticalIncrement * 1.55;
            // For an ActualWidth of 566, (566 - 8) / 27.9 rounds to 20 cells per line.
            chrPerLine = (int)Math.Round((ActualWidth - 8) / cellWidth);
            // With 20 cells per line, 262 / 20 = 13.1 rounds up to 14 lines.
            lines = (int)Math.Ceiling(numChar / (double)chrPerLine);
        }

        public void UpdateTable()
        {
            Recalculate();
            using (var dc = tableGrid.RenderOpen())
            {
                var charSetFont = CurrentFont;
                // The <= bound draws chrPerLine + 1 vertical lines, which closes the right edge of
                // the last column.
                for (var i = 0; i <= chrPerLine; i++)
                {
                    dc.DrawLine(drawingPen, new Point((i * cellWidth) + 1, 0.0), new Point((i * cellWidth) + 1, (lines + 1) * verticalIncrement));
                }

                // Text starts about 40 percent into each cell, which is 11 units for a cell width
                // of 27.9.
                var x = (int)(cellWidth * 0.4);
                var y = 0.0;
                // Row j holds codes chrPerLine * j + 1 through chrPerLine * (j + 1); the extra
                // pass draws the closing horizontal line.
                for (var j = 0; j <= lines + 1; j++)
                {
                    dc.DrawLine(drawingPen, new Point(0.0, y), new Point(cellWidth * chrPerLine, y));
                    for (var k = 1; k <= chrPerLine; k++)
                    {
                        // Because k starts at 1, code 0 is never drawn, and cells at or above
                        // numChar stay empty.
                        if (((chrPerLine * j) + k) < numChar)
                        {
                            var dVal = new FormattedText(new string((char)((chrPerLine * j) + k), 1),
                                                                            CultureInfo.CurrentCulture,
                                                                            FlowDirection.LeftToRight, new Typeface(charSetFont, CurrentFontStyle, CurrentFontWeight, FontStretches.Normal),
                                                                            charSetPoints,
                                                                            Brushes.Black,
                                                                            VisualTreeHelper.GetDpi(tableGrid).PixelsPerDip);
                            // Column k is placed (k - 1) cell widths across and 3 units below the
                            // row's top line.
                            dc.DrawText(dVal, new Point(x + ((k - 1) * cellWidth), y + 3));
                        }
                    }

                    y += verticalIncrement;
                }
            }
        }

        private void SymbolTable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is SymbolEditorContent vm)
            {
                var point = e.GetPosition(this);
                var xValue = (int)Math.Round(point.X) - 4;
                var yValue = (int)Math.Round(point.Y) - 4;
                // For a click at (60, 40), the column is 56 / 27.9 + 1, truncated to 3.
                var hIndex = (int)((xValue / cellWidth) + 1);
                if (hIndex <= chrPerLine)
                {
                    // Continuing the example, floor(36 / 18) = 2 rows, so charLoc = 2 * 20 + 3 =
                    // 43, the same code drawn in that cell.
                    var charLoc = ((int)Math.Floor(yValue / verticalIncrement) * chrPerLine) + hIndex;
                    if (charLoc < numChar)
                    {
                        vm.Symbol += (char)charLoc;
                    }
                    else
                    {
                        // A click on an empty cell past the last code beeps instead of adding a
                        // character.
                        UICommon.WarningBeep();
                    }
                }
                else
                {
                    UICommon.WarningBeep();
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Drawing waits for Loaded because Recalculate needs a laid-out ActualWidth.
            UpdateTable();
        }
    }
}
