/*
 * Lays out child display objects as a grid. It is built either from a rendering expression, whose
 * parameter 1 holds the components and parameter 2 the properties, or by copying another grid. The
 * properties fill a private GridInfo with spacing overrides and the row-object name, and they add
 * GridLine separators that share that GridInfo. CalculateSize runs GridInfo.Update on the
 * parameters before the base sizing, so row and column positions are ready when children are
 * positioned. ToExpression turns the children and properties back into a grid definition.
 */
using Pelvetro.Engine;
using System.Collections.Generic;

namespace Pelvetro.VisualDisplay
{
    public class GridDispObj : GroupDispBase
    {
        /// <summary>
        /// Stays -1 until a GridRowObject property sets it.
        /// </summary>
        public int GridRowObjNameId => info.GridRowObjNameId;

        /// <summary>
        /// Shared by reference with every GridLine and with the element positioners that GridInfo
        /// creates, so one Update moves all of them together.
        /// </summary>
        private readonly GridInfo info = new GridInfo();
        public readonly List<GridLine> Lines = new List<GridLine>();
        private readonly MathOnlyObj propertyExpr;

        /// <summary>
        /// Copying clones each child and casts it to ParamDispObj, so a child of any other type
        /// throws InvalidCastException. The copy gets its own GridInfo and rebuilds its Lines by
        /// replaying the shared property expression.
        /// </summary>
        public GridDispObj(GridDispObj grid) : base(grid)
        {
            foreach (MathDispObj child in grid.childList)
            {
                ParamDispObj newChild = (ParamDispObj)child.CloneMe();
                newChild.ParentObj = this;
                childList.Add(newChild);
                // Setting SizeChanged makes the CalculateSize call at the end of the constructor
                // actually run info.Update.
                SizeChanged = true;
            }

            info.GridRowObjNameId = grid.info.GridRowObjNameId;
            propertyExpr = grid.propertyExpr;
            // This replay also adds fresh GridLine objects bound to this copy's info, so no line
            // is shared with the source grid.
            FromRenderingDefinitionProperties(propertyExpr);
            RelativeScale = grid.RelativeScale;
            CalculateSize();
        }

        public GridDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter, 
                           PaintObj parentObj)
        {
            ParentObj = parentObj;
            // Parameters are 1-based: 1 is the component list and 2 is the property list.
            MathOnlyObj components = renderingExpr.Parameter(1);
            propertyExpr = renderingExpr.Parameter(2);
            styleSettings.Update(renderingExpr, classConverter);
            BuildFormatExpression(GetStyleProperties(null, propertyExpr));
            // When the style has no classes, a Class expression with an empty Parameters child is
            // put in their place.
            if (StylesAndClasses == null)
            {
                MathOnlyObj style = new MathOnlyObj(NamesStyleSheets.Class);
                style.Add(new MathOnlyObj(NamesStyleSheets.Parameters));
                StylesAndClasses = style;
            }
            BuildParameters(components, classConverter);
            FromRenderingDefinitionProperties(propertyExpr);
        }

        public override void Shutdown()
        {
            foreach (GridLine line in Lines)
            {
                line.Shutdown();
            }

            Lines.Clear();
            base.Shutdown();
        }

        public override void CalculateSize()
        {
            // Nothing is recomputed unless SizeChanged is set. When it is, info.Update runs first
            // so that child positioning inside base.CalculateSize sees the current cell positions.
            if (SizeChanged)
            {
                info.Update(Parameters);
                base.CalculateSize();
            }
        }

        public override MathDispObj CloneMe()
        {
            return new GridDispObj(this);
        }

        internal override MathOnlyObj ToExpression()
        {
            MathOnlyObj components = new MathOnlyObj(NamesRenderingDefinition.Components);
            foreach (MathDispObj childObj in childList) components.Add(childObj.ToExpression());
            return NamesRenderingDefinition.BuildGrid(components, ToProperties());
        }

        /// <summary>
        /// The body is empty, so a grid never reports a validation problem.
        /// </summary>
        internal override void Validate()
        {
        }

        internal override void FromRenderingDefinitionProperty(MathOnlyObj property)
        {
            // The base class handles the shared properties first, and each grid property is then
            // matched by name and exact parameter count; a mismatch in either is ignored.
            base.FromRenderingDefinitionProperty(property);
            if (property.NameID == NamesRenderingDefinition.CenterLineIndex &&
                property.ParameterCount == 1)
            {
                // The cast truncates, so 2.9 becomes index 2.
                CenterLineIndex = (int)property.Parameter(1).Value.Value;
            }
            else if (property.NameID == NamesRenderingDefinition.HorizontalSpacing &&
                     property.ParameterCount == 1)
            {
                double spacing = property.Parameter(1).Value.Value;
                // Values outside 0 to 1000, both ends included, are dropped and the defaults (16
                // horizontal, 4 vertical) remain.
                if (spacing >= 0 && spacing <= 1000)
                {
                    info.HorizontalSpacing = spacing;
                }
            }
            else if (property.NameID == NamesRenderingDefinition.VerticalSpacing &&
                     property.ParameterCount == 1)
            {
                double spacing = property.Parameter(1).Value.Value;
                if (spacing >= 0 && spacing <= 1000)
                {
                    info.VerticalSpacing = spacing;
                }
            }
            else if (property.NameID == NamesRenderingDefinition.RowSpacing &&
                     property.ParameterCount == 2)
            {
                int rowNum = (int)property.Parameter(1).Value.Value;
                double spacing = property.Parameter(2).Value.Value;
                // A negative row number or an out-of-range spacing drops the whole property.
                if (rowNum >= 0 && spacing >= 0 && spacing <= 1000)
                {
                    info.SetRowSpacing(rowNum, spacing);
                }
            }
            else if (property.NameID == NamesRenderingDefinition.ColumnSpacing &&
                     property.ParameterCount == 2)
            {
                int columnNum = (int)property.Parameter(1).Value.Value;
                double spacing = property.Parameter(2).Value.Value;
                if (columnNum >= 0 && spacing >= 0 && spacing <= 1000)
                {
                    info.SetColumnSpacing(columnNum, spacing);
                }
            }
            else if (property.NameID == NamesRenderingDefinition.HorizontalLine &&
                     property.ParameterCount == 2)
            {
                MathOnlyObj rowNum = property.Parameter(1);
                // A line whose row number has no numeric value is skipped without an error.
                if (rowNum.Value != null)
                {
                    int rowNumber = (int)rowNum.Value.Value;
                    // The line keeps this grid and the shared info, so its endpoints follow the
                    // layout's later updates.
                    GridLine line = new GridLine(rowNumber, info, this) { HorizontalLine = true };
                    line.FromRenderingDefinitionProperties(property.Parameter(2));
                    Lines.Add(line);
                }
            }
            else if (property.NameID == NamesRenderingDefinition.VerticalLine &&
                     property.ParameterCount == 2)
            {
                MathOnlyObj columnNum = property.Parameter(1);
                if (columnNum.Value != null)
                {
                    int columnNumber = (int)columnNum.Value.Value;
                    GridLine line = new GridLine(columnNumber, info, this) { HorizontalLine = false };
                    line.FromRenderingDefinitionProperties(property.Parameter(2));
                    Lines.Add(line);
                }
            }
            else if (property.NameID == NamesRenderingDefinition.GridRowObject &&
                     property.ParameterCount == 1)
            {
                MathOnlyObj gridRowName = property.Parameter(1);
                // Only the NameID of the parameter is kept; GridInfo uses it to decide which rows
                // to split into cells.
                info.GridRowObjNameId = gridRowName.NameID;
            }
        }

        /// <summary>
        /// Flattens one level of nesting: a child named Components contributes each of its own
        /// children, and any other child is added directly.
        /// </summary>
        private void BuildParameters(MathOnlyObj components,
                                     IClassConverter classConverter)
        {
            foreach (MathOnlyObj child in components)
            {
                if (child.NameID == NamesRenderingDefinition.Components)
                {
                    foreach (MathOnlyObj component in child)
                    {
                        AddChild2List(BuildComponent(component,
                                                     classConverter));
                    }

                    continue;
                }

                AddChild2List(BuildComponent(child, classConverter));
            }
        }
    }
}
