/*
 * Builds the toolbar's two popup picker grids, one of bullet characters and one of rendered
 * numbering expressions, and defines the small item types those pickers and name lists use. Each
 * list is laid out in a near-square grid whose column count is the ceiling of the square root of
 * the item count, filled row by row. Every cell is a bordered 40x40 button bound to
 * BulletedListCommand or NumberedListCommand with the chosen type as its CommandParameter, so a
 * selection is handled through those commands rather than click handlers. Each populate call
 * clears its grid first, so it can be repeated, and numbering cells read Content from a
 * DataContext expected to be a ViewModelBase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using Zenlavik.DataController;
using System.ComponentModel;

namespace Zenlavik.WPF
    {
    /// <summary>
    /// Interaction logic for TextEditToolbar.xaml
    /// </summary>
    public partial class TextEditToolbar : UserControl
        {
        #region construction

        public TextEditToolbar()
            {
            // Creates the XAML-declared elements such as PopupNumberedGrid and PopupBullet; it
            // must run before any grid or popup method here touches them.
            InitializeComponent();
            }

        //Numbering Grid
        #region NumberingGrid

        internal void PopulateNumberingGrid(List<NumberingType> numberingTypeList)
            {
            // A null list leaves the grid exactly as it was, including any earlier cells.
            if (numberingTypeList != null)
                {
                //calculate columns and rows
                int count = numberingTypeList.Count;
                // With 5 items, Sqrt(5) is about 2.24, which rounds up to 3 columns.
                int cols = CalculateColumns(count);

                // Clearing before adding definitions keeps repeated calls from stacking extra
                // rows, columns and old buttons in the same grid.
                ClearNumberingGrid();

                // Dividing by a double lets Ceiling count a partly filled last row; for 5 items in
                // 3 columns that gives 2 rows, where integer division would give 1.
                int rows = (int)Math.Ceiling(count / (double)cols);

                //setup the grid
                this.PopupNumberedGrid.ShowGridLines = false;
                this.PopupNumberedGrid.Background = new SolidColorBrush(Colors.White);

                //add columns
                for (int i = 0; i < cols; i++)
                    {
                    ColumnDefinition column = new ColumnDefinition();
                    this.PopupNumberedGrid.ColumnDefinitions.Add(column);
                    }

                //add rows
                for (int i = 0; i < rows; i++)
                    {
                    RowDefinition row = new RowDefinition();
                    this.PopupNumberedGrid.RowDefinitions.Add(row);
                    }

                //add numbering types

                int bulletIndex = 0;
                // Cells are filled row-major, and the outer check stops once every item is placed,
                // so only the last row can be short.
                for (int row = 0; row < rows; row++)
                    {
                    if (bulletIndex >= numberingTypeList.Count)
                        break;  //done
                    for (int col = 0; col < cols; col++)
                        {
                        // For 5 items in 3 columns, items 0 to 2 fill row 0 and items 3 and 4 take
                        // columns 0 and 1 of row 1.
                        NumberingGridCell(numberingTypeList[bulletIndex], row, col);
                        bulletIndex++;
                        if (bulletIndex >= numberingTypeList.Count)
                            break;  //done
                        }
                    }
                }
            }

        private void NumberingGridCell(NumberingType numberingType, int rowNum, int colNum)
            {
            // The cast uses as, so a DataContext that is not a ViewModelBase gives null here and
            // reading Content then throws.
            ContentBase content = (this.DataContext as ViewModelBase).Content;
            MathExpressionContent numExpr = new MathExpressionContent(numberingType.NumberingExpr, null, content);
            // The display is generated before the canvas exists, so ViewModel is already set when
            // it is handed to the canvas below.
            numExpr.GenerateDisplay(true);
            ExpressionCanvas expressionCanvas = new ExpressionCanvas();
            expressionCanvas.DataContext = numExpr;
            expressionCanvas.Expression = numExpr.ViewModel as IVisual;
            expressionCanvas.Focusable = false;
            expressionCanvas.HorizontalAlignment = HorizontalAlignment.Left;
            expressionCanvas.VerticalAlignment = VerticalAlignment.Top;
            // Links the content back to its canvas, so the content and the canvas each refer to
            // the other.
            numExpr.View = expressionCanvas;
            VisualViewModel viewModel = numExpr.ViewModel as VisualViewModel;
            // Visuals are refreshed only when the view model is a VisualViewModel; any other kind
            // is shown without this update.
            if (viewModel != null)
                foreach (ViewModelVisual viewModelVisual in viewModel.Visuals)
                    viewModelVisual.Update();
            // Neither the button nor the canvas can take focus, so clicking a cell does not move
            // keyboard focus into the popup.
            Button button = new Button() { Command = TextEditCommandList.NumberedListCommand, CommandParameter = numberingType, Content = expressionCanvas , Focusable = false};
            Border border = new Border() { BorderThickness = new Thickness(1), BorderBrush = Brushes.Black, Child = button, Margin = new Thickness(2, 2, 2, 2), Width = 40, Height = 40 };
            // Row and column go on the border, not the button, because the border is the direct
            // child of the grid.
            Grid.SetRow(border, rowNum);
            Grid.SetColumn(border, colNum);
            this.PopupNumberedGrid.Children.Add(border);
            }

        private void ClearNumberingGrid()
            {
            this.PopupNumberedGrid.ColumnDefinitions.Clear();
            this.PopupNumberedGrid.RowDefinitions.Clear();
            this.PopupNumberedGrid.Children.Clear();
            }

        #endregion

        //Bullet Grid
        #region BulletGrid

        public void PopulateBulletGrid(List<BulletType> bulletTypeList)
            {
            if (bulletTypeList != null)
                {

                //calculate columns and rows
                int count = bulletTypeList.Count;
                // Same sizing as the numbering grid: 10 bullets give 4 columns and Ceiling(10 /
                // 4.0) = 3 rows.
                int cols = CalculateColumns(count);

                ClearBulletGrid();

                int rows = (int)Math.Ceiling(count / (double)cols);

                //setup the grid
                this.PopupBulletGrid.ShowGridLines = false;
                this.PopupBulletGrid.Background = new SolidColorBrush(Colors.White);

                //add columns
                for (int i = 0; i < cols; i++)
                    {
                    ColumnDefinition column = new ColumnDefinition();
                    this.PopupBulletGrid.ColumnDefinitions.Add(column);
                    }

                //add rows
                for (int i = 0; i < rows; i++)
                    {
                    RowDefinition row = new RowDefinition();
                    this.PopupBulletGrid.RowDefinitions.Add(row);
                    }

                //add bullets

                int bulletIndex = 0;
                for (int row = 0; row < rows; row++)
                    {
                    if (bulletIndex >= bulletTypeList.Count)
                        break;  //done
                    for (int col = 0; col < cols; col++)
                        {
                        // Bullet cells are placed in the same row-major order, with the inner
                        // break ending the short last row.
                        BulletGridCell(bulletTypeList[bulletIndex], row, col);
                        bulletIndex++;
                        if (bulletIndex >= bulletTypeList.Count)
                            break;  //done
                        }
                    }
                }
            }

        private void ClearBulletGrid()
            {
            this.PopupBulletGrid.ColumnDefinitions.Clear();
            this.PopupBulletGrid.RowDefinitions.Clear();
            this.PopupBulletGrid.Children.Clear();
            }
        #endregion

        //Common Functions
        #region Common Functions

        private int CalculateColumns(int count)
            {
            // A perfect square fills the grid exactly, so 9 items give 3 columns and 3 full rows.
            return (int)Math.Ceiling(Math.Sqrt(count));
            }

        //Create bullet buttons
        private void BulletGridCell(BulletType bullet, int rowNum, int colNum)
            {
            string bulletChar = bullet.BulletChar;
            // BulletChar is null when the bullet expression was not a Text name, and the button
            // then shows no text.
            TextBlock bulletText = new TextBlock() { Text = bulletChar, FontSize = 18, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Focusable = false };
            Button button = new Button() { Command = TextEditCommandList.BulletedListCommand, CommandParameter = bullet, Content = bulletText, Focusable = false };
            Border border = new Border() { BorderThickness = new Thickness(1), BorderBrush = Brushes.Black, Child = button, Margin = new Thickness(2, 2, 2, 2), Width = 40, Height = 40 };
            Grid.SetRow(border, rowNum);
            Grid.SetColumn(border, colNum);
            this.PopupBulletGrid.Children.Add(border);
            }

        #endregion

        #region "Popup code"

        //close popups from another control
        internal void ClosePopups()
            {
            // Both popups are closed whatever their current state, so this can be called when
            // neither is open.
            this.PopupBullet.IsOpen = false;
            this.PopupNumbered.IsOpen = false;
            }

        #endregion

        #endregion
    }

    /// <summary>
    /// Holds one bullet choice: the expression it came from and, for text bullets only, the
    /// character shown in the picker.
    /// </summary>
    public class BulletType
        {
        public string BulletChar;
        public MathOnlyObj BulletExpr;

        public BulletType(MathOnlyObj bulletTypeExpr)
            {
            this.BulletExpr = bulletTypeExpr;
            // Only a Text-named expression sets BulletChar, and that branch treats the expression
            // as a PropertyMember to read its text.
            if (BulletExpr.NameID == NamesText.Text)
                BulletChar = ((PropertyMember)BulletExpr).Properties.GetText();
            }
        }

    /// <summary>
    /// Holds one numbering choice; the expression is rendered into its picker cell by
    /// NumberingGridCell.
    /// </summary>
    public class NumberingType
        {
        public MathOnlyObj NumberingExpr;

        public NumberingType(MathOnlyObj numberingTypeExpr)
            {
            this.NumberingExpr = numberingTypeExpr;
            }
        }

    /// <summary>
    /// A list item keyed by a numeric name ID, whose displayed Name comes from a caller, the data
    /// provider or the shared name list.
    /// </summary>
    public class NameItemViewModel : MathNotifyBase
        {
        public int NameID;

        /// <summary>
        /// Gets the name of the module for list boxs, combo boxes and other things
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        public NameItemViewModel(int nameId, string name)
            {
            NameID = nameId;
            Name = name;
            }

        /// <summary>
        /// Looks for a display name in the provider's object definitions before falling back to the
        /// global name list.
        /// </summary>
        public NameItemViewModel(int nameId, IDataProvider dataProvider = null)
            {
            NameID = nameId;

            //get from the .TextEdit properties
            if (dataProvider != null)
                {
                IObjectTypeList objList = dataProvider.GetObjectDefinitionList(nameId);
                if (objList != null)
                    {
                    foreach (IObjectDefinition objDef in objList.Items)
                        {
                        foreach (ObjectProperty objProp in objDef.GetProperties())
                            {

                            // Only a DisplayName property with exactly one parameter counts, and
                            // since the loops never break, the last match found wins.
                            if (objProp.Expression.NameID == Zenlavik.Engine.NamesProperties.DisplayName && objProp.Expression.ParameterCount == 1)
                                {
                                //display name is a property
                                MathOnlyObj objView = objProp.Expression.Parameter(1);
                                this.Name = ((PropertyMember)objView).Properties.GetText();
                                }
                            }
                        }
                    }
                }

            //else get from the name list
            if (Name == null)
                Name = MathCommon.NameList.GetName(nameId);
            }

        public override int GetHashCode()
            {
            // The hash uses only NameID, matching Equals, so two items with the same ID land in
            // the same hash bucket.
            return NameID;
            }

        public override bool Equals(object obj)
            {
            NameItemViewModel nameObj = obj as NameItemViewModel;
            // Any NameItemViewModel, subclasses included, equals another with the same NameID;
            // Name and extra fields such as Font are ignored.
            return nameObj != null && nameObj.NameID == this.NameID;
            }

        public override string ToString()
            {
            // List boxes and combo boxes that show items without a template display this Name.
            return this.Name;
            }


        }
    public class FontFamilyItemViewModel : NameItemViewModel
        {
        public FontFamily Font { get; set; }
        /// <summary>
        /// The index is stored as NameID, so two font items compare equal when their indexes match,
        /// even if their fonts differ.
        /// </summary>
        public FontFamilyItemViewModel(int index, string name, FontFamily font) : base(index, name)
            {
            Font = font;
            }
        }

    public class FontTypefaceItemViewModel : NameItemViewModel
        {
        public FamilyTypeface Typeface { get; set; }
        /// <summary>
        /// As with fonts, the index becomes NameID, and it alone decides equality between typeface
        /// items.
        /// </summary>
        public FontTypefaceItemViewModel(int index, string name, FamilyTypeface typeface) : base(index, name)
            {
            Typeface = typeface;
            }
        }
    }
