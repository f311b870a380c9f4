/*
 * Property-grid pages for the rendering editor, covering lines, groups and the whole edited
 * object, described to the grid by Category, DisplayName, PropertyOrder, Description and
 * ItemsSource attributes. Editable setters write into the item's display object and then call
 * UpdateAfterChange on the editor content. Text fields go through the shared validator first; on
 * rejection they show its message and leave the value untouched. Each plain class and its "2"
 * variant differ only in the ItemsSource that lists the reference corners. The whole-object page
 * is read-only and reports no selected object.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Zenlavik.WPF
{
    // The property objects of the rendering editor (RenderingEditorContent.BuildPropertyObject) for lines, groups and
    // the edited object itself, in the shape of those in RenderingEditorProperties.cs: the "2" variants are used when
    // the item is offset from a symbol or line (not a parameter or group), so their reference corner has no centerline.

    public class PropertiesLine : PropertiesLineBase
    {
        public PropertiesLine(RenderingEditorContent content) : base(content)
        {
        }

        #region Editable Properties
        /// <summary>
        /// The ItemsSource type supplies the drop-down choices; PropertiesLine2 differs only by
        /// using DispBoxCornerSource here.
        /// </summary>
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
                // The display object is changed first, so UpdateAfterChange sees the new corner.
                content.UpdateAfterChange();
            }
        }
        #endregion Editable Properties

    }
    public class PropertiesLine2 : PropertiesLineBase
    {
        public PropertiesLine2(RenderingEditorContent content) : base(content)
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

    public class PropertiesGroupBase : PropertiesItemBase
    {
        /// <summary>
        /// The read-only group properties require the selected display object to be a MathGroupObj.
        /// </summary>
        private MathGroupObj Group => displayObject as MathGroupObj;

        public PropertiesGroupBase(RenderingEditorContent content) : base(content)
        {
        }

        #region Properties
        /// <summary>
        /// This property has no setter, so the grid shows it without allowing edits.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Group type")]
        [Description("A normal group, or a mirror group that repeats its items for each item of a list")]
        public MathGroupType GroupType => Group.GroupType;

        [Category("Properties")]
        [DisplayName("Items")]
        [Description("Number of items in the group")]
        public int ItemCount => Group.Count;
        #endregion Properties

        #region Editable Properties
        [Category("Editable Properties")]
        [DisplayName("X offset")]
        [PropertyOrder(1)]
        [Description("Offset in the X direction to the defined offset point of the offset object")]
        public string XOffset
        {
            // The value is shown with up to three decimals and no trailing zeros: 1.23456 shows
            // "1.235" and 2.0 shows "2".
            get => displayObject.XOffset.ToString("0.###");
            set
            {
                // The accepted range is -100 to 100 inclusive. Text outside it, or text that is
                // not a number, shows the validator's message and keeps the old offset.
                if (validator.ValidateDouble(value, -100, 100))
                {
                    // The text is parsed again here because ValidateDouble only reports success,
                    // not the number.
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

        /// <summary>
        /// Every group variant uses the parameter corner list for this corner; only the reference
        /// corner's list changes between PropertiesGroup and PropertiesGroup2.
        /// </summary>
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
                displayObject.MyOffsetCorner = value;
                content.UpdateAfterChange();
            }
        }

        [Category("Editable Properties")]
        [PropertyOrder(5)]
        [Description("The scale for this group")]
        public string Scale
        {
            get => displayObject.RelativeScale.ToString("0.###");
            set
            {
                // Scale must lie between 0.1 and 10 inclusive, so "0.05" or "20" is rejected with
                // a message.
                if (validator.ValidateDouble(value, 0.1, 10))
                {
                    displayObject.RelativeScale = Double.Parse(value);
                    // The size is recalculated after the scale changes and before
                    // UpdateAfterChange runs.
                    EditObject.CalculateSize();
                    content.UpdateAfterChange();
                }
                else
                {
                    validator.ShowError();
                }
            }
        }
        #endregion Editable Properties

    }
    public class PropertiesGroup : PropertiesGroupBase
    {
        public PropertiesGroup(RenderingEditorContent content) : base(content)
        {
        }

        #region Editable Properties
        /// <summary>
        /// PropertyOrder 4 puts the reference corner after X offset, Y offset and My offset
        /// connection (1 to 3) from the base, with Scale at 5 in last place.
        /// </summary>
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
    public class PropertiesGroup2 : PropertiesGroupBase
    {
        public PropertiesGroup2(RenderingEditorContent content) : base(content)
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
    /// Properties of the edited object itself (nothing selected in the rendering editor).
    /// </summary>
    public class PropertiesMathObj : PropertiesBase
    {
        private readonly RenderingEditorContent content;
        /// <summary>
        /// The object is always read through the content, so the page shows whatever object the
        /// editor currently holds as EditedObject.
        /// </summary>
        private MathObj EditObject => content.EditedObject;

        public PropertiesMathObj(RenderingEditorContent content)
        {
            this.content = content;
        }

        #region Properties
        [Category("Properties")]
        [Description("Name of the object rendered")]
        public string Name => EditObject.Name;

        [Category("Properties")]
        [Description("Number of parameters in the rendering")]
        public int Parameters => EditObject.Parameters.Count();

        [Category("Properties")]
        [Description("Number of items (parameters, symbols, lines and groups) in the rendering")]
        public int Items => EditObject.Group.Count;

        /// <summary>
        /// The size is formatted with up to three decimals, like the offsets and the scale.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Width")]
        [Description("Horizontal size of the rendering")]
        public string XSize => EditObject.XSize.ToString("0.###");

        [Category("Properties")]
        [DisplayName("Height")]
        [Description("Vertical size of the rendering")]
        public string YSize => EditObject.YSize.ToString("0.###");
        #endregion Properties

        public override PaintObj GetSelectedObject()
        {
            // Returns null because this page describes the whole object and no item is selected.
            return null;
        }
    }
}
