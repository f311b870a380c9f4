/*
 * Builds the bullet and numbering pickers shown in the toolbar's popups as near-square grids of
 * bordered buttons, one per list style, each bound to a list command with that style as its
 * parameter. PopulateBulletGrid and PopulateNumberingGrid share the same steps: clear the grid,
 * pick the column count from CalculateColumns, add row and column definitions, then fill cells row
 * by row. Numbering cells draw each style's expression on an ExpressionCanvas, while bullet cells
 * show the bullet character as text. Whenever the DataContext becomes a TextEditToolbarViewModel,
 * that view model is handed this control through Connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for TextEditToolbar.xaml
    /// </summary>
    public partial class TextEditToolbar : UserControl
    {
        public TextEditToolbar()
        {
            InitializeComponent();
            // Any new DataContext that is not a TextEditToolbarViewModel, including null, is
            // ignored. Connect runs again on each later assignment of a view model.
            DataContextChanged += (sender, e) => (e.NewValue as TextEditToolbarViewModel)?.Connect(this);
        }

        internal void PopulateNumberingGrid(List<NumberingType> numberingTypeList)
        {
            // A null list leaves the grid and its existing cells unchanged.
            if (numberingTypeList != null)
            {
                int number = numberingTypeList.Count;
                // For example, 7 styles give 3 columns because the square root of 7 is about 2.65,
                // and then ceil(7 / 3) = 3 rows. The last row holds only one cell.
                int numCol = CalculateColumns(number);
                // The grid is cleared before definitions are added, so repeated calls do not pile
                // up extra rows, columns or buttons.
                ClearNumberingGrid();
                int numRow = (int)Math.Ceiling((double)numberingTypeList.Count() / numCol);
                PopupNumberedGrid.ShowGridLines = false;
                PopupNumberedGrid.Background = new SolidColorBrush(Colors.White);

                for (int i = 0; i < numCol; i++)
                {
                    System.Windows.Controls.ColumnDefinition colDef = new System.Windows.Controls.ColumnDefinition() { };
                    PopupNumberedGrid.ColumnDefinitions.Add(colDef);
                }
                for (int i = 0; i < numRow; i++)
                {
                    System.Windows.Controls.RowDefinition rowDef = new System.Windows.Controls.RowDefinition();
                    PopupNumberedGrid.RowDefinitions.Add(rowDef);
                }

                int numberingIndex = 0;
                // The index moves across the columns and then down the rows. Both breaks stop as
                // soon as every item is placed, so the trailing cells of the last row stay empty.
                for (int indexRow = 0; indexRow < numRow; indexRow++)
                {
                    if (numberingIndex >= numberingTypeList.Count)
                    {
                        break;
                    }

                    for (int indexCol = 0; indexCol < numCol; indexCol++)
                    {
                        NumberingGridCell(numberingTypeList[numberingIndex], indexRow, indexCol);

                        numberingIndex++;

                        if (numberingIndex >= numberingTypeList.Count)
                        {
                            break;
                        }
                    }
                }
            }
        }

        private void NumberingGridCell(NumberingType numberingType, int rowNum, int colNum)
        {
            // This expects the DataContext to be a ViewModelBase, whose Content becomes the owning
            // content of each preview expression.
            ContentBase matrixContent = (DataContext as ViewModelBase).Content;
            MathExpressionContent mathExpr = new MathExpressionContent(numberingType.NumberingExpr, null, matrixContent);
            // GenerateDisplay must run before ViewModel is read into the canvas below.
            mathExpr.GenerateDisplay(true);
            ExpressionCanvas canvasDisp = new ExpressionCanvas()
            {
                DataContext = mathExpr,
                Expression = mathExpr.ViewModel as IVisual,
                Focusable = false,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };
            // The canvas is linked back to the content before the visuals are updated. Visuals are
            // refreshed only when the view model is a VisualViewModel.
            mathExpr.View = canvasDisp;
            VisualViewModel matrixViewModel = mathExpr.ViewModel as VisualViewModel;
            if (matrixViewModel != null)
            {
                foreach (ViewModelVisual vl in matrixViewModel.Visuals)
                {
                    vl.Update();
                }
            }

            // Clicking runs NumberedListCommand with this numbering type as its parameter.
            // Focusable is false, so the button does not take keyboard focus when clicked.
            Button numberButton = new Button()
            {
                Command = TextEditCommandList.NumberedListCommand,
                CommandParameter = numberingType,
                Content = canvasDisp,
                Focusable = false
            };

            // Each cell is a fixed 40 by 40 with a 2-unit margin on every side, so a cell takes up
            // 44 by 44 in the grid.
            Border numberingBorder = new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.Black,
                Child = numberButton,
                Margin = new Thickness(2, 2, 2, 2),
                Width = 40,
                Height = 40
            };

            // The grid's attached properties place the border in the cell chosen by the fill loop.
            Grid.SetRow(numberingBorder, rowNum);
            Grid.SetColumn(numberingBorder, colNum);

            PopupNumberedGrid.Children.Add(numberingBorder);
        }
        private void ClearNumberingGrid()
        {
            PopupNumberedGrid.ColumnDefinitions.Clear();
            PopupNumberedGrid.RowDefinitions.Clear();
            PopupNumberedGrid.Children.Clear();
        }
        /// <summary>
        /// This follows the same clear, size and fill steps as PopulateNumberingGrid. It runs on
        /// PopupBulletGrid and builds cells with BulletGridCell.
        /// </summary>
        public void PopulateBulletGrid(List<BulletType> bulletTypeList)
        {
            if (bulletTypeList != null)
            {
                int number = bulletTypeList.Count;
                int numCol = CalculateColumns(number);
                ClearBulletGrid();
                // The row count rounds up so a partial last row still gets a definition. For
                // example, 5 bullets give 3 columns and 2 rows.
                int numRow = (int)Math.Ceiling((double)bulletTypeList.Count() / numCol);
                PopupBulletGrid.ShowGridLines = false;
                PopupBulletGrid.Background = new SolidColorBrush(Colors.White);

                for (int i = 0; i < numCol; i++)
                {
                    System.Windows.Controls.ColumnDefinition colDef = new System.Windows.Controls.ColumnDefinition(){ };
                    PopupBulletGrid.ColumnDefinitions.Add(colDef);
                }
                for (int i = 0; i < numRow; i++)
                {
                    System.Windows.Controls.RowDefinition rowDef = new System.Windows.Controls.RowDefinition();
                    PopupBulletGrid.RowDefinitions.Add(rowDef);
                }

                int bulletIndex = 0;
                for (int indexRow = 0; indexRow < numRow; indexRow++)
                {
                    if (bulletIndex >= bulletTypeList.Count)
                    {
                        break;
                    }

                    for (int indexCol = 0; indexCol < numCol; indexCol++)
                    {
                        BulletGridCell(bulletTypeList[bulletIndex], indexRow, indexCol);

                        bulletIndex++;

                        if (bulletIndex >= bulletTypeList.Count)
                        {
                            break;
                        }
                    }
                }
            }
        }

        private void ClearBulletGrid()
        {
            PopupBulletGrid.ColumnDefinitions.Clear();
            PopupBulletGrid.RowDefinitions.Clear();
            PopupBulletGrid.Children.Clear();
        }

        /// <summary>
        /// Rounding the square root up keeps the grid close to square. For example, 4 items give 2
        /// columns, 5 items give 3 columns and 10 items give 4 columns.
        /// </summary>
        private int CalculateColumns(int count) => (int)Math.Ceiling(Math.Sqrt(count));

        private void BulletGridCell(BulletType bullet, int rowNum, int colNum)
        {
            // The bullet character is shown as bold 18-point text, centred inside the button.
            string bulletText = bullet.BulletChar;
            TextBlock textBlock = new TextBlock()
            {
                Text = bulletText,
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Focusable = false
            };

            // Clicking runs BulletedListCommand with the whole BulletType as its parameter, not
            // just the character.
            Button bulletButton = new Button()
            {
                Command = TextEditCommandList.BulletedListCommand,
                CommandParameter = bullet,
                Content = textBlock,
                Focusable = false
            };

            Border bulletBorder = new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.Black,
                Child = bulletButton,
                Margin = new Thickness(2, 2, 2, 2),
                Width = 40,
                Height = 40
            };

            Grid.SetRow(bulletBorder, rowNum);
            Grid.SetColumn(bulletBorder, colNum);

            PopupBulletGrid.Children.Add(bulletBorder);
        }

        /// <summary>
        /// Both popups are closed whether or not either one is open.
        /// </summary>
        internal void ClosePopups()
        {
            PopupBullet.IsOpen = false;
            PopupNumbered.IsOpen = false;
        }
    }
}
