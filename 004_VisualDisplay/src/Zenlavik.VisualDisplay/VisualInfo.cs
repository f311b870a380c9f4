/*
 * Keeps lightweight snapshots of display objects' layout, colours and content, so a later pass can
 * ask whether a node must be redrawn. Update copies values from a live object into a snapshot and
 * returns whether that snapshot type can hold the object. HasChanged compares a live object
 * against the stored values. VisualInfoGroup keeps one child snapshot per child position and
 * creates, replaces or drops them as the group's children change. VisualInfoMathObj holds one
 * group snapshot plus its background layers, and each subclass calls the base Update and
 * HasChanged for position, size and colours before handling its own fields.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
    /// <summary>
    /// This is essentially a snapshot of parameters from the VisualPaintObj node
    /// Only sufficient parameters are copied to determine if that node is required to be redrawn
    /// This is not copied from the parent VisualPaintObj, since that object would keep pointers to the 
    /// current child nodes and consequently prevent garbage collection
    /// </summary>
    public class VisualInfoBase
    {
        /// <summary>
        /// Absolute position and size, stored unrounded; HasChanged rounds them to thousandths,
        /// while Equals and GetHashCode use them as stored.
        /// </summary>
        public double AbsX;

        public double AbsY;

        public double XSize;

        public double YSize;

        /// <summary>
        /// Null means no colour is set; both colours are compared as nullable values, so null and a
        /// set colour always differ.
        /// </summary>
        public Color? BackgroundColor;

        public Color? ForegroundColor;

        /// <summary>
        /// Copied on Update and compared only by HasChanged.
        /// </summary>
        public bool PositionAdorners;

        /// <summary>
        /// Taken from PositionedPaintObj objects, and Left for any other object; HasChanged
        /// compares it only when the live object is a PositionedPaintObj.
        /// </summary>
        public AlignmentType MarginAlignment;

        #region Methods
        /// <summary>
        /// Each coordinate is scaled by its own multiplier and truncated to int before summing, so
        /// AbsX 2.5 contributes 3092. Colour channels are added as plain bytes, and a null colour
        /// adds nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = (int)(AbsX * 1237);
            hash += (int)(AbsY * 9101);
            hash += (int)(XSize * 11101);
            hash += (int)(YSize * 12307);
            if (BackgroundColor != null)
            {
                Color c = (Color)BackgroundColor;
                hash += c.A;
                hash += c.R;
                hash += c.G;
                hash += c.B;
            }
            if (ForegroundColor != null)
            {
                Color c = (Color)ForegroundColor;
                hash += c.A;
                hash += c.R;
                hash += c.G;
                hash += c.B;
            }
            return hash;
        }

        /// <summary>
        /// Equality is exact on the four doubles and the two nullable colours; any object that is
        /// not a VisualInfoBase is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is VisualInfoBase visual)
            {
                if (AbsX != visual.AbsX) { return false; }
                if (AbsY != visual.AbsY) { return false; }
                if (XSize != visual.XSize) { return false; }
                if (YSize != visual.YSize) { return false; }
                if (BackgroundColor != visual.BackgroundColor) { return false; }
                if (ForegroundColor != visual.ForegroundColor) { return false; }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always returns true here. Subclasses return false when the object is not the kind they
        /// track, and VisualInfoGroup uses that to replace the child snapshot. Subclasses call this
        /// first, so the base fields are overwritten even when they then reject the object.
        /// </summary>
        public virtual bool Update(VisualPaintObj displayObject)
        {
            AbsX = displayObject.AbsX;
            AbsY = displayObject.AbsY;
            XSize = displayObject.XSize;
            YSize = displayObject.YSize;
            BackgroundColor = displayObject.BackgroundColor;
            ForegroundColor = displayObject.ForegroundColor;
            PositionAdorners = displayObject.PositionAdorners;

            if (displayObject is PositionedPaintObj positionedVisual)
            {
                MarginAlignment = positionedVisual.MarginAlignment;
            }
            else
            {
                MarginAlignment = AlignmentType.Left;
            }
            return true;
        }

        /// <summary>
        /// Position and size count as changed only if they differ after rounding to thousandths,
        /// while the colours and the adorner flag must match exactly.
        /// </summary>
        public virtual bool HasChanged(VisualPaintObj displayObject)
        {
            if (!CompareDoubles(AbsX, displayObject.AbsX, 1000)) { return true; }
            if (!CompareDoubles(AbsY, displayObject.AbsY, 1000)) { return true; }
            if (!CompareDoubles(XSize, displayObject.XSize, 1000)) { return true; }
            if (!CompareDoubles(YSize, displayObject.YSize, 1000)) { return true; }
            if (displayObject.ForegroundColor != ForegroundColor) { return true; }
            if (displayObject.BackgroundColor != BackgroundColor) { return true; }
            if (displayObject.PositionAdorners != PositionAdorners) { return true; }
            if (displayObject is PositionedPaintObj positionedObj
                && positionedObj.MarginAlignment != MarginAlignment) { return true; }
            return false;
        }

        #region Private support for HasChanged
        /// <summary>
        /// Scales both values and rounds to the nearest integer before comparing. With multiplier
        /// 1000, 10.0004 and 10.0 both give 10000 and match, while 10.0006 gives 10001 and counts
        /// as a change. Math.Round here rounds midpoints to the even neighbour.
        /// </summary>
        private bool CompareDoubles(double value1, double value2, int multiplier)
        {
            int v1 = (int)Math.Round(value1 * multiplier);
            int v2 = (int)Math.Round(value2 * multiplier);
            return v1 == v2;
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Adds nothing to the base snapshot; it is compared and updated only through the base members.
    /// </summary>
    public class VisualInfoContainer : VisualInfoBase
    {
    }


    public class VisualInfoMathObj : VisualInfoBase
    {
        #region Fields
        public string Name { get; private set; }

        /// <summary>
        /// Snapshot of the math object's Group, kept in step by Update and checked by HasChanged.
        /// </summary>
        private readonly VisualInfoGroup groupInfo = new VisualInfoGroup();

        /// <summary>
        /// Holds the layers as a set, so their order is not kept; BackgroundHasChanged compares it
        /// against the live layers.
        /// </summary>
        public System.Collections.Generic.HashSet<BackgroundLayer> BackgroundLayers = new System.Collections.Generic.HashSet<BackgroundLayer>();

        #endregion
        #region Construction
        public VisualInfoMathObj()
        {
        }
        /// <summary>
        /// Update is virtual, but groupInfo and BackgroundLayers are already set by their field
        /// initialisers when it runs from here.
        /// </summary>
        public VisualInfoMathObj(MathObj displayObject)
        {
            Update(displayObject);
        }
        #endregion
        #region Methods
        #region Equals and GetHashCode
        /// <summary>
        /// Returns true only when the object is a MathObj and the group snapshot accepted its
        /// Group. The background set is cleared and rebuilt on each call.
        /// </summary>
        public override bool Update(VisualPaintObj displayObject)
        {
            if (base.Update(displayObject))
            {
                if (displayObject is MathObj mathDisplayObj)
                {
                    Name = mathDisplayObj.Name;
                    BackgroundLayers.Clear();
                    foreach(BackgroundLayer background in mathDisplayObj.BackgroundLayers)
                    {
                        BackgroundLayers.Add(background);
                    }

                    if (groupInfo.Update(mathDisplayObj.Group))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A non-MathObj throws here instead of counting as a change, but only once the base
        /// comparison has found no difference.
        /// </summary>
        public override bool HasChanged(VisualPaintObj displayObject)
        {
            if(base.HasChanged(displayObject))
            { return true; }

            if (displayObject is MathObj mathDisplayObj)
            {
                return groupInfo.HasChanged(mathDisplayObj.Group) || BackgroundHasChanged(mathDisplayObj);
            }
            throw new Exception("Invalid display object");
        }

        /// <summary>
        /// Checks set equality: first the counts, then that every live layer is stored. A live list
        /// holding one layer twice, such as [a, a] against a stored {a}, gives counts 2 and 1 and
        /// so reports a change.
        /// </summary>
        public bool BackgroundHasChanged(MathObj mathDisplayObj)
        {
            if(mathDisplayObj.BackgroundLayers.Count() != BackgroundLayers.Count)
            {
                return true;
            }
            foreach (BackgroundLayer background in mathDisplayObj.BackgroundLayers)
            {
                if (!BackgroundLayers.Contains(background))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// VisualInfoGroup inherits GetHashCode from VisualInfoBase, so the group adds only its own
        /// position, size and colours, not its children.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() + groupInfo.GetHashCode();
        }

        /// <summary>
        /// The group comparison uses the inherited base Equals, so it covers the group's own
        /// position, size and colours; obj must also be a VisualInfoMathObj to be equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                if(obj is VisualInfoMathObj mathObj)
                {
                    return groupInfo.Equals(mathObj.groupInfo);
                }
            }
            return false;
        }
        #endregion

        #endregion
    }


    public class VisualInfoGroup : VisualInfoBase
    {
        #region Fields
        /// <summary>
        /// Keyed by child position. The keys always run from 0 to Count - 1, and the add and trim
        /// steps in Update rely on that.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int,VisualInfoBase> childInfo = new System.Collections.Generic.Dictionary<int, VisualInfoBase>();
        #endregion
        #region Construction
        public VisualInfoGroup()
        {
        }
        public VisualInfoGroup(GroupDispBase groupObj )
        {
            Update(groupObj);
        }

        #endregion
        #region Methods
        #region Methods - equals and Cononical representation
        /// <summary>
        /// Walks the live children in order. It reuses the snapshot at each position when that
        /// snapshot accepts the child, and creates a new one when it does not.
        /// </summary>
        public override bool Update(VisualPaintObj displayObject)
        {
            if (base.Update(displayObject))
            {
                if (displayObject is GroupDispBase groupVisual)
                {
                    int index = 0;
                    foreach (MathDispObj childObj in groupVisual)
                    {
                        // Because the keys are contiguous, Count <= index means index equals
                        // Count, so this adds the next key in sequence.
                        if (childInfo.Count <= index)
                        {
                            // need to create the object
                            childInfo.Add(index, MakeChildInfo(childObj));
                        }
                        else
                        {
                            if (!childInfo[index].Update(childObj))
                            {   // It didn't accept the object so it is a diferent type so replace it
                                childInfo[index] = MakeChildInfo(childObj);
                            }
                        }
                        index++;
                    }
                    // drop the info for children that no longer exist
                    while (childInfo.Count > index)
                    {
                        // Removes the highest key each time so the keys stay contiguous. With 5
                        // stored and 3 live children, index is 3, and keys 4 and then 3 are
                        // removed.
                        childInfo.Remove(childInfo.Count - 1);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first matching test wins, so an object that fits several of these types gets the
        /// earliest one, and anything unmatched gets a plain base snapshot. The Param snapshot is
        /// created without Update because it stores no values.
        /// </summary>
        private VisualInfoBase MakeChildInfo(MathDispObj displayObj)
        {
            if (displayObj is ParamDispObj)
            {
                return new VisualInfoParam();
            }
            if (displayObj is GroupDispBase groupVisual)
            {
                return new VisualInfoGroup(groupVisual);
            }
            if (displayObj is SymStrObj symbolText)
            {
                return new VisualInfoSymbol(symbolText);
            }
            if (displayObj is PelvetroLineObj symbolLine)
            {
                return new VisualInfoLine(symbolLine);
            }
            if (displayObj is TextDispBase textVisual)
            {
                return new VisualInfoText(textVisual);
            }
            return new VisualInfoBase();
        }

        /// <summary>
        /// A non-group or a different child count is a change. Otherwise children are compared
        /// position by position before the group's own fields, and the first difference ends the
        /// check.
        /// </summary>
        public override bool HasChanged(VisualPaintObj displayObject)
        {
            if (displayObject is GroupDispBase groupVisual)
            {
                if (groupVisual.Count != childInfo.Count) { return true; }
                int index = 0;
                foreach (MathDispObj childObj in groupVisual)
                {
                    if (childInfo[index].HasChanged(childObj))
                    {
                        return true;
                    }
                    index++;
                }
            }
            else
            {
                return true;
            }
            return base.HasChanged(displayObject);
        }
        #endregion

        #endregion
    }

    public class VisualInfoParam : VisualInfoBase
    {
        public VisualInfoParam()
        {
        }

        /// <summary>
        /// Parameters can never be changed, so only another kind of object in their place counts as a change
        /// </summary>
        /// <param name="displayObject"></param>
        /// <returns></returns>
        public override bool HasChanged(VisualPaintObj displayObject)
        {
            return !(displayObject is ParamDispObj);
        }

        /// <summary>
        /// As parameters can never be changed we only need check they are the same type
        /// </summary>
        /// <param name="displayObject"></param>
        /// <returns></returns>
        public override bool Update(VisualPaintObj displayObject)
        {
            // No base fields are copied, so a parameter's position, size and colours are never
            // stored. When a non-parameter takes this slot, the false result makes the group
            // replace the snapshot.
            return displayObject is ParamDispObj;
        }
    }

    public class VisualInfoSymbol : VisualInfoBase
    {
        #region Fields
        /// <summary>
        /// Copied from the symbol's DisplayText.
        /// </summary>
        public string Symbol;

        #endregion
        #region Construction
        public VisualInfoSymbol(SymStrObj symbol)
        {
            Update(symbol);
        }
        #endregion
        #region Methods
        #region Methods - comparison and canonical representation
        public override bool Equals(object obj)
        {
            if (obj is VisualInfoSymbol visual)
            {
                if (!base.Equals(obj)) { return false; }
                if (Symbol != visual.Symbol) { return false; }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            if (Symbol != null)
            {
                hash += Symbol.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// The type is checked before the base comparison, so any object that is not a SymStrObj
        /// counts as changed at once.
        /// </summary>
        public override bool HasChanged(VisualPaintObj displayObject)
        {
            if (!(displayObject is SymStrObj symbolText))
            {
                return true;
            }
            if (base.HasChanged(displayObject)) { return true; }
            if (Symbol != symbolText.DisplayText) { return true; }
            return false;
        }

        /// <summary>
        /// The base fields are copied before the type test, so a rejected object still overwrites
        /// position, size and colours.
        /// </summary>
        public override bool Update(VisualPaintObj displayObject)
        {
            if (!base.Update(displayObject))
            {
                return false;
            }
            if (displayObject is SymStrObj symbolText)
            {
                Symbol = symbolText.DisplayText;
                return true;
            }
            return false;
        }

        #endregion

        #endregion
    }

    public class VisualInfoText : VisualInfoBase
    {
        #region Fields
        public string DisplayText;

        /// <summary>
        /// Held as a set, so neither the order nor repeats of the live properties are kept.
        /// </summary>
        public System.Collections.Generic.HashSet<TextFormatProperty> TextFormatProperties =
        new System.Collections.Generic.HashSet<TextFormatProperty>();

        #endregion
        #region Construction
        /// <summary>
        /// For a TextDispBase that is not an EditableTextDispBase, Update copies only the base
        /// fields and leaves DisplayText null.
        /// </summary>
        public VisualInfoText(TextDispBase textObj)
        {
            Update(textObj);
        }
        #endregion
        #region Methods
        #region Methods - comparison and canonical representation
        public override bool Equals(object obj)
        {
            if (obj is VisualInfoText visual)
            {
                if (!base.Equals(obj)) { return false; }
                if (DisplayText != visual.DisplayText) { return false; }
                if (TextFormatProperties.Count != visual.TextFormatProperties.Count) { return false; }
                foreach (TextFormatProperty property in visual.TextFormatProperties)
                {
                    if (!TextFormatProperties.Contains(property)) { return false; }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds each property's hash, so the result does not depend on set order; this matches the
        /// order-free comparison in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            if (DisplayText != null)
            {
                hash += DisplayText.GetHashCode();
            }
            foreach (TextFormatProperty property in TextFormatProperties)
            {
                hash += property.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Only EditableTextDispBase objects carry the text and properties compared here, and any
        /// other object is a change. The property check is a set comparison like
        /// BackgroundHasChanged, so repeats in the live list make the counts differ.
        /// </summary>
        public override bool HasChanged(VisualPaintObj displayObject)
        {
            if (base.HasChanged(displayObject))
            {
                return true;
            }
            if (displayObject is EditableTextDispBase textVisual)
            {
                if (DisplayText != textVisual.DisplayText)
                {
                    return true;
                }
                if (TextFormatProperties.Count != textVisual.Properties.Count())
                {
                    return true;
                }
                foreach (TextFormatProperty property in textVisual.Properties)
                {
                    if (!TextFormatProperties.Contains(property))
                    {
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        public override bool Update(VisualPaintObj displayObject)
        {
            if (!base.Update(displayObject)) { return false; }
            if (displayObject is EditableTextDispBase textVisual)
            {
                DisplayText = textVisual.DisplayText;
                TextFormatProperties.Clear();
                foreach(TextFormatProperty property in textVisual.Properties)
                {
                    TextFormatProperties.Add(property);
                }
                return true;
            }
            return false;
        }

        #endregion

        #endregion

    }

    public class VisualInfoLine : VisualInfoBase
    {
        #region Fields
        /// <summary>
        /// Line extents, compared exactly in HasChanged rather than rounded like the base position
        /// and size.
        /// </summary>
        public double XLength;

        public double YLength;

        #endregion
        #region Construction
        public VisualInfoLine(PelvetroLineObj symbolLine)
        {
            Update(symbolLine);
        }
        #endregion
        #region Methods
        #region Methods - comparison and canonical representation
        public override bool Update(VisualPaintObj displayObject)
        {
            if (!base.Update(displayObject)) { return false; }
            if (displayObject is PelvetroLineObj lineVisual)
            {
                XLength = lineVisual.XLength;
                YLength = lineVisual.YLength;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the type first, then the base fields, then the two lengths; any object that is
        /// not a PelvetroLineObj counts as changed.
        /// </summary>
        public override bool HasChanged(VisualPaintObj displayObject)
        {
            if (displayObject is PelvetroLineObj lineVisual)
            {
                if (base.HasChanged(displayObject))
                {
                    return true;
                }
                if (XLength != lineVisual.XLength) { return true; }
                if (YLength != lineVisual.YLength) { return true; }
                return false;
            }
            return true;
        }

        #endregion

        #endregion
    }
}
