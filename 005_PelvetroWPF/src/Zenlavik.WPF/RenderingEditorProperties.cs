/*
 * Exposes the item highlighted in a rendering editor as objects that an Xceed PropertyGrid can
 * display and edit. Three IItemsSource classes supply the drop-down choices for corner and
 * line-type properties, and the grid finds them through ItemsSource attributes. PropertiesItemBase
 * captures the content's highlighted child once and shows read-only facts about it. Subclasses for
 * parameters, symbol strings and lines add editable properties whose setters write to that object
 * and then call content.UpdateAfterChange. Text inputs go through the shared InputValidator first,
 * and the symbol classes keep a symbol's ScalesTo list in step with a comma-separated list of
 * parameter names and a scale direction.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.ComponentModel;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Eleven corner choices: the 3x3 grid of positions plus the CL and CR "centerline" entries,
    /// which DispBoxCornerSource leaves out. It is referenced by the parameter offset corners and
    /// by PropertiesSymbolString's reference corner.
    /// </summary>
    public class ParamDispBoxCornerSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection collection = new ItemCollection();
            collection.Add(DispBoxCorner.TL, "Top left");
            collection.Add(DispBoxCorner.TM, "Top middle");
            collection.Add(DispBoxCorner.TR, "Top right");
            collection.Add(DispBoxCorner.ML, "Middle left");
            collection.Add(DispBoxCorner.CL, "Centerline left");
            collection.Add(DispBoxCorner.MM, "Middle middle");
            collection.Add(DispBoxCorner.CR, "Centerline right");
            collection.Add(DispBoxCorner.MR, "Middle right");
            collection.Add(DispBoxCorner.BL, "Bottom left");
            collection.Add(DispBoxCorner.BM, "Bottom middle");
            collection.Add(DispBoxCorner.BR, "Bottom right");
            return collection;
        }
    }
    /// <summary>
    /// Nine corner choices, the plain 3x3 grid without the centerline entries. Properties that use
    /// it cannot select CL or CR from the drop-down.
    /// </summary>
    public class DispBoxCornerSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection collection = new ItemCollection();
            collection.Add(DispBoxCorner.TL, "Top left");
            collection.Add(DispBoxCorner.TM, "Top middle");
            collection.Add(DispBoxCorner.TR, "Top right");
            collection.Add(DispBoxCorner.ML, "Middle left");
            collection.Add(DispBoxCorner.MM, "Middle middle");
            collection.Add(DispBoxCorner.MR, "Middle right");
            collection.Add(DispBoxCorner.BL, "Bottom left");
            collection.Add(DispBoxCorner.BM, "Bottom middle");
            collection.Add(DispBoxCorner.BR, "Bottom right");
            return collection;
        }
    }
    /// <summary>
    /// Pairs each of the six LineTypes values with the label shown in the line-type drop-down.
    /// </summary>
    public class LineTypeSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection collection = new ItemCollection();
            collection.Add(LineTypes.Solid, "Solid");
            collection.Add(LineTypes.Dash, "Dashed");
            collection.Add(LineTypes.DashDot, "Dash dot");
            collection.Add(LineTypes.DashDotDot, "Dash dot dot");
            collection.Add(LineTypes.Dot, "Dotted");
            collection.Add(LineTypes.Wavy, "Wavy");
            return collection;
        }
    }

    /// <summary>
    /// Common base so a holder such as the view model's PropertiesObject can keep any properties
    /// object and get the painted item it describes.
    /// </summary>
    public abstract class PropertiesBase
    {
        public abstract PaintObj GetSelectedObject();
    }
    public class PropertiesItemBase : PropertiesBase
    {
        /// <summary>
        /// Owning editor content. It supplies the edited expression, and every setter calls its
        /// UpdateAfterChange after a write.
        /// </summary>
        protected RenderingEditorContent content;
        /// <summary>
        /// Item that was highlighted when this object was built. It is not reassigned here, so this
        /// instance keeps describing that item even if the highlight later moves.
        /// </summary>
        protected MathDispObj displayObject;
        /// <summary>
        /// Read through content on every access, so it follows whatever object the content is
        /// editing at that moment.
        /// </summary>
        protected MathObj EditObject => content.EditedObject;
        /// <summary>
        /// One validator per properties object. Its ShowError follows whichever Validate call ran
        /// last in a setter.
        /// </summary>
        protected InputValidator validator = new InputValidator();

        public PropertiesItemBase(RenderingEditorContent content)
        {
            // Snapshots the highlight at construction. Properties read through displayObject from
            // then on and do not track later selection changes.
            displayObject = content.HighlightChild;
            this.content = content;
        }

        #region Properties
        [Category("Properties")]
        [Description("Object type")]
        public string ObjectType
        {
            get
            {
                // Checks the three known display types in order. Any other type falls through to
                // an empty string, so the grid shows a blank type.
                if (displayObject is ParamDispObj)
                {
                    return "Parameter";
                }
                else if (displayObject is SymStrObj)
                {
                    return "Symbol";
                }
                else if (displayObject is PelvetroLineObj)
                {
                    return "Line";
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        [Category("Properties")]
        [Description("Location of the selected item")]
        public string Location
        {
            get
            {
                // Position is relative to the edited expression's top-left corner, not absolute.
                // For example, an item TL at (12.5, 4) in an expression whose TL is (10, 1) shows
                // "(2.5, 3)".
                double xDisp = displayObject.GetCornerX(DispBoxCorner.TL) - EditObject.GetCornerX(DispBoxCorner.TL);
                double yDisp = displayObject.GetCornerY(DispBoxCorner.TL) - EditObject.GetCornerY(DispBoxCorner.TL);
                // "0.###" keeps at most three decimals and drops trailing zeros. For example,
                // 2.5004 shows as 2.5.
                return $"({xDisp.ToString("0.###")}, {yDisp.ToString("0.###")})";
            }
        }
        [Category("Properties")]
        [DisplayName("Width")]
        [Description("Horizontal size of the selected item")]
        public string XSize => displayObject.XSize.ToString("0.###");


        [Category("Properties")]
        [DisplayName("Height")]
        [Description("Vertical size of the selected item")]
        public string YSize => displayObject.YSize.ToString("0.###");

        /// <summary>
        /// Returns the snapshotted item, not the content's current highlight.
        /// </summary>
        public override PaintObj GetSelectedObject()
        {
            return displayObject;
        }
        #endregion Properties

    }
    /// <summary>
    /// Editable properties common to parameters. The two subclasses differ only in which corner
    /// list the reference corner offers.
    /// </summary>
    public class PropertiesParameterBase : PropertiesItemBase
    {
        /// <summary>
        /// An 'as' cast: it is null when the snapshotted item is not a ParamDispObj. Scale,
        /// BackgroundColor and IsText dereference it directly.
        /// </summary>
        private ParamDispObj Param => displayObject as ParamDispObj;

        public PropertiesParameterBase(RenderingEditorContent content) : base(content)
        {
        }

        #region Editable Properties
        [Category("Editable Properties")]
        [DisplayName("X offset")]
        [PropertyOrder(1)]
        [Description("Offset in the X direction to the defined offset point of the offset object")]
        public string XOffset
        {
            get => displayObject.XOffset.ToString("0.###");
            set
            {
                // Text is parsed only after the validator accepts it as a double within -100..100.
                if (validator.ValidateDouble(value, -100, 100))
                {
                    displayObject.XOffset = Double.Parse(value);
                    // Refresh after every accepted write so the rendering and grid reflect the new
                    // offset.
                    content.UpdateAfterChange();
                }
                else
                {
                    // On rejection the offset is left unchanged, so the getter keeps reporting the
                    // previous value.
                    validator.ShowError();
                }
            }
        }

        [Category("Editable Properties")]
        [DisplayName("Y offset")]
        [PropertyOrder(2)]
        [Description("Offset in the Y direction to the defined offset point of the offset object")]
        public string YOffset
        {
            get => displayObject.YOffset.ToString("0.###");
            set
            {
                if (validator.ValidateDouble(value, -100, 100))
                {
                    displayObject.YOffset = Double.Parse(value);
                    content.UpdateAfterChange();
                }
                else
                {
                    validator.ShowError();
                }
            }
        }

        [Category("Editable Properties")]
        [DisplayName("My offset connection")]
        [PropertyOrder(3)]
        [Description("Determines which position on the selected item is used when calculating the offset for this item")]
        [ItemsSource(typeof(ParamDispBoxCornerSource))]
        public DispBoxCorner MyOffsetCorner
        {
            get => displayObject.MyOffsetCorner;
            set
            {
                // No validation is needed here: the grid restricts input to the
                // ParamDispBoxCornerSource entries.
                displayObject.MyOffsetCorner = value;
                content.UpdateAfterChange();
            }
        }

        [Category("Editable Properties")]
        [PropertyOrder(5)]
        [Description("The scale for this parameter")]
        public string Scale
        {
            get => Param.RelativeScale.ToString("0.###");
            set
            {
                // Relative scale is limited to 0.1..10. For example, "0.05" and "12" are both
                // rejected.
                if (validator.ValidateDouble(value, 0.1, 10))
                {
                    Param.RelativeScale = Double.Parse(value);
                    // Scaling changes the item's size, so the edited expression's size is
                    // recalculated before the refresh draws it.
                    EditObject.CalculateSize();
                    content.UpdateAfterChange();
                }
                else
                {
                    validator.ShowError();
                }
            }
        }

        [Category("Editable Properties")]
        [DisplayName("Background color")]
        [PropertyOrder(6)]
        [Description("The background color of the parameter")]
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        public System.Windows.Media.Color BackgroundColor
        {
            // Reads and writes the CurrentBackground color slot; the grid edits it with Xceed's
            // ColorEditor.
            get => Param.GetColor(ColorLocation.CurrentBackground);
            set
            {
                Param.SetColor(ColorLocation.CurrentBackground, value);
                content.UpdateAfterChange();
            }
        }
        [Category("Editable Properties")]
        [DisplayName("Is text")]
        [PropertyOrder(7)]
        [Description("If true, the caret will will be placed on this parameter when editing in Text mode. If false the caret will skip over this parameter.")]
        public bool IsText
        {
            get => Param.IsText;
            set
            {
                // Affects caret movement in Text mode, per the description above; refreshed like
                // the other setters.
                Param.IsText = value;
                content.UpdateAfterChange();
            }
        }
        #endregion Editable Properties

    }
    /// <summary>
    /// Reference corner may also be a centerline position (eleven choices). PropertyOrder 4 places
    /// it between "My offset connection" (3) and Scale (5).
    /// </summary>
    public class PropertiesParameter : PropertiesParameterBase
    {
        public PropertiesParameter(RenderingEditorContent content) : base(content)
        {
        }

        #region Editable Properties
        [Category("Editable Properties")]
        [DisplayName("Reference offset connection")]
        [PropertyOrder(4)]
        [Description("Determines which position on the referenced item is used when calculating the offset for this item")]
        [ItemsSource(typeof(ParamDispBoxCornerSource))]
        public DispBoxCorner RefOffsetCorner
        {
            get => displayObject.RefOffsetCorner;
            set
            {
                displayObject.RefOffsetCorner = value;
                content.UpdateAfterChange();
            }
        }
        #endregion Editable Properties

    }
    /// <summary>
    /// Same as PropertiesParameter, except the reference corner offers only the nine grid
    /// positions.
    /// </summary>
    public class PropertiesParameter2 : PropertiesParameterBase
    {
        public PropertiesParameter2(RenderingEditorContent content) : base(content)
        {
        }

        #region Editable Properties
        [Category("Editable Properties")]
        [DisplayName("Reference offset connection")]
        [PropertyOrder(4)]
        [Description("Determines which position on the referenced item is used when calculating the offset for this item")]
        [ItemsSource(typeof(DispBoxCornerSource))]
        public DispBoxCorner RefOffsetCorner
        {
            get => displayObject.RefOffsetCorner;
            set
            {
                displayObject.RefOffsetCorner = value;
                content.UpdateAfterChange();
            }
        }
        #endregion Editable Properties

    }

    /// <summary>
    /// Adds scaling information for symbols. The two fields remember the user's last direction and
    /// name list so they can be shown while the symbol's ScalesTo list is empty.
    /// </summary>
    public class PropertiesSymbol : PropertiesItemBase
    {
        protected SymObj Symbol => displayObject as SymObj;
        protected string scaleParameters = string.Empty;
        /// <summary>
        /// Returned by GetScaleDirection only while ScalesTo is empty. Once ScalesTo has entries,
        /// the direction is derived from them instead.
        /// </summary>
        protected HorVerType  scaleDir = HorVerType.None;

        public PropertiesSymbol(RenderingEditorContent content) : base(content)
        {
            // At this point scaleDir is still None. If ScalesTo is empty this keeps the initial
            // empty string; otherwise it stores the joined names of the existing entries.
            scaleParameters = GetScaleParameters();
        }

        #region Properties
        [Category("Properties")]
        [Description("Defines whether the size of this symbol is scaled vertically or horizontally to the size of parameters in this expression")]
        public HorVerType ScaleDirection => GetScaleDirection();


        [Category("Properties")]
        [Description("Defines which parameters in this expression are used for scaling")]
        public string ScalesToParameter => GetScaleParameters();
        #endregion Properties
        /// <summary>
        /// With no direction, the stored text is returned unchanged. Otherwise the names in
        /// ScalesTo are joined with ", ": entries named a and b give "a, b".
        /// </summary>
        protected string GetScaleParameters()
        {
            if (GetScaleDirection() == HorVerType.None)
            {
                return scaleParameters;
            }
            else
            {
                System.Text.StringBuilder sb = null;
                foreach (SymScaleObj scaleObj in Symbol.ScalesTo)
                {
                    if (sb == null)
                    {
                        sb = new System.Text.StringBuilder(scaleObj.Name);
                    }
                    else
                    {
                        sb.Append($", {scaleObj.Name}");
                    }
                }
                // Reached when a direction is stored but ScalesTo is empty. The loop added
                // nothing, so the result is an empty string.
                if (sb == null)
                {
                    return string.Empty;
                }
                else
                {
                    return sb.ToString();
                }
            }
        }
        protected void SetScaleParameters(string value)
        {
            // Can throw ApplicationException if ScalesTo already holds entries with different
            // directions.
            HorVerType sdir = GetScaleDirection();  //Find if any parameters are in ScalesTo
            UpdateScaling(value, sdir);
            // The text is stored after UpdateScaling even when that method returned early on an
            // unknown name, so it can differ from what ScalesTo holds.
            scaleParameters = value;
        }
        /// <summary>
        /// Empty ScalesTo returns the stored field. Otherwise entries must agree: [Horizontal,
        /// Horizontal] gives Horizontal, while [Horizontal, Vertical] throws.
        /// </summary>
        protected HorVerType GetScaleDirection()
        {
            if (Symbol.ScalesTo.Count == 0)
            {
                return scaleDir;
            }
            else
            {
                // This local shadows the field, so deriving the direction here never changes the
                // stored scaleDir.
                HorVerType scaleDir = HorVerType.None;
                foreach (SymScaleObj scaleObj in Symbol.ScalesTo)   //All parameters in scaleTo should have the same scale
                {
                    if (scaleDir == HorVerType.None) //First parameter, sets scaleDir
                    {
                        scaleDir = scaleObj.Dir;
                    }
                    else if (scaleDir != scaleObj.Dir) //If there are more they should all be this same scaleDir
                    {
                        throw new ApplicationException($"Found mixed scaling");
                    }
                }
                return scaleDir;
            }
        }
        /// <summary>
        /// Set scale constraints on the selected symbol.
        /// </summary>
        /// <param name="value"></param>
        protected void SetScaleDirection(HorVerType value)
        {
            // Rebuilds ScalesTo from the stored names using the new direction. Choosing None
            // clears ScalesTo, because no names are parsed.
            UpdateScaling(scaleParameters, value);
            scaleDir = value;
        }
        /// <summary>
        /// Linear search of the edited expression's parameters by exact, case-sensitive name. The
        /// first match wins, and null means no parameter has that name.
        /// </summary>
        private ParamDispObj GetParameterByName(string nxtParamName)
        {
            foreach (ParamDispObj p in EditObject.Parameters)
            {
                if (p.MExpr.DisplayExpr.Name == nxtParamName)
                {
                    return p;    //Found
                }
            }
            return null;    //If name not found in list
        }
        private void UpdateScaling(string scaleParameters, HorVerType scaleDir)
        {
            System.Collections.Generic.List<ParamDispObj> refParams = new System.Collections.Generic.List<ParamDispObj> ();
            // With no direction, refParams stays empty, so the code below clears ScalesTo.
            if (scaleDir != HorVerType.None)
            {
                // Spaces are removed before splitting on commas. For example, "a, b" gives
                // ["a","b"], and "a,,b" gives an empty middle entry that is skipped below.
                string[] parameters = scaleParameters.Replace(" ", string.Empty).Split(',');
                foreach(string paramName in parameters)
                {
                    if (paramName.Length > 0)
                    {
                        var parameter = GetParameterByName(paramName);
                        if (parameter != null)
                        {
                            refParams.Add(parameter);
                        }
                        else
                        {
                            // One unknown name abandons the whole update before ScalesTo is
                            // touched, so the list is either fully replaced or left as it was.
                            return;
                        }
                    }
                }
            }
            // Rebuilds from scratch with one shared direction, which keeps GetScaleDirection from
            // seeing mixed directions. A name listed twice is added twice.
            Symbol.ScalesTo.Clear();    //Add and/or remove parameters to ScaleTo acccording to the new string
            foreach (ParamDispObj p in refParams)
            {
                Symbol.ScalesTo.Add(new SymScaleObj(p, scaleDir));
            }
        }
    }
    /// <summary>
    /// Editable properties for symbol strings. Unlike parameters, their own offset corner offers
    /// only the nine grid positions.
    /// </summary>
    public class PropertiesSymbolStringBase : PropertiesSymbol
    {
        public PropertiesSymbolStringBase(RenderingEditorContent content) : base(content)
        {
        }

        #region Editable Properties
        [Category("Editable Properties")]
        [DisplayName("X offset")]
        [PropertyOrder(1)]
        [Description("Offset in the X direction to the defined offset point of the offset object")]
        public string XOffset
        {
            get => displayObject.XOffset.ToString("0.###");
            set
            {
                if (validator.ValidateDouble(value, -100, 100))
                {
                    displayObject.XOffset = Double.Parse(value);
                    content.UpdateAfterChange();
                }
                else
                {
                    validator.ShowError();
                }
            }
        }

        [Category("Editable Properties")]
        [DisplayName("Y offset")]
        [PropertyOrder(2)]
        [Description("Offset in the Y direction to the defined offset point of the offset object")]
        public string YOffset
        {
            get => displayObject.YOffset.ToString("0.###");
            set
            {
                if (validator.ValidateDouble(value, -100, 100))
                {
                    displayObject.YOffset = Double.Parse(value);
                    content.UpdateAfterChange();
                }
                else
                {
                    validator.ShowError();
                }
            }
        }

        [Category("Editable Properties")]
        [DisplayName("My offset connection")]
        [PropertyOrder(3)]
        [Description("Determines which position on the selected item is used when calculating the offset for this item")]
        [ItemsSource(typeof(DispBoxCornerSource))]
        public DispBoxCorner MyOffsetCorner
        {
            get => displayObject.MyOffsetCorner;
            set
            {
                displayObject.MyOffsetCorner = value;
                content.UpdateAfterChange();
            }
        }

        [Category("Editable Properties")]
        [PropertyOrder(5)]
        [Description("The scale for this parameter")]
        public string Scale
        {
            // Uses RelativeScale on the display object directly, with no cast to a subtype.
            get => displayObject.RelativeScale.ToString("0.###");
            set
            {
                if (validator.ValidateDouble(value,0.1,10))
                {
                    displayObject.RelativeScale = Double.Parse(value);
                    // Size is recalculated before the refresh, for the same reason as the
                    // parameter scale.
                    EditObject.CalculateSize();
                    content.UpdateAfterChange();
                }
                else
                {
                    validator.ShowError();
                }
            }
        }

        [Category("Editable Properties")]
        [DisplayName("Symbol color")]
        [PropertyOrder(6)]
        [Description("The color of the symbol")]
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        public System.Windows.Media.Color SymbolColor
        {
            // The symbol's color is stored in the CurrentText slot, not a background slot.
            get => Symbol.GetColor(ColorLocation.CurrentText); 
            set
            {
                Symbol.SetColor(ColorLocation.CurrentText, value);
                content.UpdateAfterChange();
            }
        }
        #endregion Editable Properties

    }
    /// <summary>
    /// Reference corner offers all eleven positions, including the centerline ones.
    /// </summary>
    public class PropertiesSymbolString : PropertiesSymbolStringBase
    {
        public PropertiesSymbolString(RenderingEditorContent content) : base(content)
        { 
        }

        #region Editable Properties
        [Category("Editable Properties")]
        [DisplayName("Reference offset connection")]
        [PropertyOrder(4)]
        [Description("Determines which position on the referenced item is used when calculating the offset for this item")]
        [ItemsSource(typeof(ParamDispBoxCornerSource))]
        public DispBoxCorner RefOffsetCorner
        {
            get => displayObject.RefOffsetCorner;
            set
            {
                displayObject.RefOffsetCorner = value;
                content.UpdateAfterChange();
            }
        }
        #endregion Editable Properties

    }
    /// <summary>
    /// Reference corner is limited to the nine grid positions.
    /// </summary>
    public class PropertiesSymbolString2 : PropertiesSymbolStringBase
    {
        public PropertiesSymbolString2(RenderingEditorContent content) : base(content)
        { 
        }

        #region Editable Properties
        [Category("Editable Properties")]
        [DisplayName("Reference offset connection")]
        [PropertyOrder(4)]
        [Description("Determines which position on the referenced item is used when calculating the offset for this item")]
        [ItemsSource(typeof(DispBoxCornerSource))]
        public DispBoxCorner RefOffsetCorner
        {
            get => displayObject.RefOffsetCorner;
            set
            {
                displayObject.RefOffsetCorner = value;
                content.UpdateAfterChange();
            }
        }
        #endregion Editable Properties

    }

    /// <summary>
    /// Line properties. Deriving from PropertiesSymbol means the grid also shows ScaleDirection and
    /// ScalesToParameter for lines.
    /// </summary>
    public class PropertiesLineBase : PropertiesSymbol
    {
        /// <summary>
        /// An 'as' cast: it is null when the snapshotted item is not a PelvetroLineObj. Every
        /// line-specific property dereferences it.
        /// </summary>
        private PelvetroLineObj Line => displayObject as PelvetroLineObj;
        public PropertiesLineBase(RenderingEditorContent content) : base(content)
        {
        }

        #region Editable Properties
        [Category("Editable Properties")]
        [DisplayName("X offset")]
        [PropertyOrder(1)]
        [Description("Offset in the X direction to the defined offset point of the offset object")]
        public string XOffset
        {
            get => displayObject.XOffset.ToString("0.###");
            set
            {
                if (validator.ValidateDouble(value, -100, 100))
                {
                    displayObject.XOffset = Double.Parse(value);
                    content.UpdateAfterChange();
                }
                else
                {
                    validator.ShowError();
                }
            }
        }

        [Category("Editable Properties")]
        [DisplayName("Y offset")]
        [PropertyOrder(2)]
        [Description("Offset in the Y direction to the defined offset point of the offset object")]
        public string YOffset
        {
            get => displayObject.YOffset.ToString("0.###");
            set
            {
                if (validator.ValidateDouble(value, -100, 100))
                {
                    displayObject.YOffset = Double.Parse(value);
                    content.UpdateAfterChange();
                }
                else
                {
                    validator.ShowError();
                }
            }
        }

        [Category("Editable Properties")]
        [DisplayName("My offset connection")]
        [PropertyOrder(3)]
        [Description("Determines which position on the selected item is used when calculating the offset for this item")]
        [ItemsSource(typeof(DispBoxCornerSource))]
        public DispBoxCorner MyOffsetCorner
        {
            get => displayObject.MyOffsetCorner;
            set
            {
                displayObject.MyOffsetCorner = value;
                content.UpdateAfterChange();
            }
        }

        [Category("Editable Properties")]
        [DisplayName("Line width")]
        [PropertyOrder(5)]
        [Description("The line width for this line")]
        public string Width
        {
            // An integer, shown without the "0.###" formatting used for the other sizes.
            get => Line.Width.ToString();
            set
            {
                // Only whole numbers from 1 to 100 are accepted before int.Parse runs.
                if (validator.ValidateInteger(value, 1, 100))
                {
                    Line.Width = int.Parse(value);
                    content.UpdateAfterChange();
                }
                else
                {
                    validator.ShowError();
                }
            }
        }

        [Category("Editable Properties")]
        [DisplayName("Line type")]
        [PropertyOrder(6)]
        [Description("The type of line drawn")]
        [ItemsSource(typeof(LineTypeSource))]
        public Zenlavik.Engine.LineTypes LineType
        {
            get => Line.LineType;
            set
            {
                Line.LineType = value;
                content.UpdateAfterChange();
            }
        }

        [Category("Editable Properties")]
        [DisplayName("Length - horizontal")]
        [PropertyOrder(7)]
        [Description("The length of the line in the horizontal direction")]
        public string LineLengthX
        {
            get => Line.XLength.ToString("0.###");
            set
            {
                // Negative lengths are allowed within -1000..1000.
                if (validator.ValidateDouble(value, -1000, 1000))
                {
                    // Parsed as float and then widened, so the stored double has float precision.
                    // For example, "0.1" becomes about 0.10000000149.
                    Line.XLength = (double) float.Parse(value);
                    // Here the refresh is requested before the edited object's size is
                    // recalculated, the reverse of the order in LineLengthY.
                    content.UpdateAfterChange();
                    EditObject.CalculateSize();
                }
                else
                {
                    validator.ShowError();
                }


            }
        }
        [Category("Editable Properties")]
        [DisplayName("Length - vertical")]
        [PropertyOrder(8)]
        [Description("The length of the line in the vertical direction")]
        public string LineLengthY
        {
            get => Line.YLength.ToString("0.###");
            set
            {
                if (validator.ValidateDouble(value, -1000, 1000))
                {
                    Line.YLength = (double) float.Parse(value);
                    // Size is recalculated before the refresh, because changing a line's extent
                    // changes the expression's extent.
                    EditObject.CalculateSize();
                    content.UpdateAfterChange();
                }
                else
                {
                    validator.ShowError();
                }
            }

        }

        [Category("Editable Properties")]
        [DisplayName("Line color")]
        [PropertyOrder(9)]
        [Description("The color of the line")]
        [Editor(typeof(ColorEditor), typeof(ColorEditor))]
        public System.Windows.Media.Color LineColor
        {
            // Line color uses the CurrentText slot, the same slot as a symbol's color.
            get => Line.GetColor(ColorLocation.CurrentText);
            set
            {
                Line.SetColor(ColorLocation.CurrentText, value);
                content.UpdateAfterChange();
            }
        }
        #endregion Editable Properties

        #region Properties
        [Category("Properties")]
        [DisplayName("Line length")]
        [Description("The total length of the line")]
        public string LineLength => Line.LineLength.ToString("0.###");


        [Category("Properties")]
        [DisplayName("Line angle")]
        [Description("The angle of the line")]
        public string LineAngle => Line.LineAngle.ToString("0.###");

        #endregion Properties

    }
}
