/*
 * Holds an ordered list of child display objects that together render one math expression, and can
 * nest other groups of the same kind. A group is built from a rendering-definition expression:
 * first its children, then its properties, then SetIndexedObjects, which turns stored indexes into
 * object references. ToExpression goes the other way, turning references back into indexes and
 * writing Connect, centre-line and group-type properties. Children can be positioned relative to
 * another child through OffsetObj. InitConnects chains neighbours this way, Validate breaks offset
 * cycles, and the copy constructor rebuilds offset and scale links so they point at the copied
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// A group display object whose GroupType (Normal, List, Mirror or Dynamic) changes how it
    /// connects to its neighbours, how hit-testing descends into it and what is serialized.
    /// </summary>
    public class MathGroupObj : GroupDispBase
    {
        /// <summary>
        /// Set from a GroupType property when the group is built from a definition; a parent
        /// group's constructor can also change a second Mirror child to Dynamic.
        /// </summary>
        public MathGroupType GroupType { get; private set; } = MathGroupType.Normal;

        public MathGroupObj()
        { }

        /// <summary>
        /// Copying takes two passes because an offset or scale link can point to a child that comes
        /// later in the list, so every copy must exist before any link is remapped. offsetList
        /// pairs each original child with its copy.
        /// </summary>
        public MathGroupObj(MathGroupObj groupObj)
            : base(groupObj)
        {
            GroupType = groupObj.GroupType;
            var offsetList = new OffsetCollection();
            foreach (MathDispObj childObj in groupObj.childList)
            {
                var copyObj = childObj.CloneMe();
                copyObj.ParentObj = this;
                // Copies start unpositioned so the layout is computed again for this group.
                copyObj.Positioned = false;
                childList.Add(copyObj);
                SizeChanged = true;
                offsetList.Add(new MathOffset(childObj, copyObj));
            }
            // Both lists hold children at the same positions here, because caret objects are
            // removed only after this loop.
            for (var childIndex = 0; childIndex < childList.Count; childIndex++)
            {
                var childObj = groupObj.childList[childIndex];
                if (childObj.OffsetObj != null)
                {
                    // Points the copy's offset at the copy of the original target rather than at
                    // the original.
                    childList[childIndex].OffsetObj = offsetList.Lookup(childObj.OffsetObj);
                }
                // For these two kinds of child, ScalesTo entries are rebuilt so they refer to the
                // copied scale targets and keep the same direction.
                if (childObj is SymStrObj || childObj is PelvetroLineObj)
                {
                    SymObj? oldChildObj = childObj as SymObj;
                    SymObj newChildObj = (SymObj)childList[childIndex];
                    foreach (SymScaleObj oldScale in oldChildObj.ScalesTo)
                    {
                        var scaleObj = new SymScaleObj(offsetList.Lookup(oldScale.ScaleObj), oldScale.Dir);
                        newChildObj.ScalesTo.Add(scaleObj);
                    }
                }
            }
            if (groupObj.CenterLineObj != null)
            {
                // The centre line is found again by position, since the copied children are
                // different objects.
                var centerLineIndex = groupObj.IndexOf(groupObj.CenterLineObj);
                CenterLineObj = this[centerLineIndex];
            }
            // Carets are dropped last so the index-based remapping above stays aligned with the
            // source list.
            childList.RemoveAll(item => item is CaretDisplayObj);
        }

        /// <summary>
        /// Parameter 1 of the rendering expression is either a Components list or a single
        /// component, and parameter 2 holds the group's properties.
        /// </summary>
        public MathGroupObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
        {
            ParentObj = parentObj;
            var dispObject = renderingExpr.Parameter(1);
            var properties = renderingExpr.Parameter(2);
            styleSettings.Update(renderingExpr, classConverter);
            this.BuildFormatExpression(GetStyleProperties(null, properties));
            // Without style data, a Class expression holding an empty Parameters list is used as
            // the default.
            if (StylesAndClasses == null)
            {
                var tmpClass = new MathOnlyObj(NamesStyleSheets.Class);
                tmpClass.Add(new MathOnlyObj(NamesStyleSheets.Parameters));
                StylesAndClasses = tmpClass;
            }
            // Only the first Mirror child group keeps that type. For components [A(Mirror), B,
            // C(Mirror)], C is changed to Dynamic.
            bool isMirrorGroup = false;
            if (dispObject.NameID == NamesRenderingDefinition.Components)
            {
                foreach (var component in dispObject)
                {
                    var childObj = this.BuildComponent(component, classConverter);
                    if (childObj is MathGroupObj mathGroupObj && mathGroupObj.GroupType == MathGroupType.Mirror)
                    {
                        if (!isMirrorGroup)
                        {
                            isMirrorGroup = true;
                        }
                        else
                        {
                            mathGroupObj.GroupType = MathGroupType.Dynamic;
                        }
                    }
                    this.AddChild2List(childObj);
                }
            }
            else
            {
                AddChild2List(this.BuildComponent(dispObject, classConverter));
            }
            // Properties are applied after the children exist because Connect and group-type
            // properties refer to them; SetIndexedObjects then resolves the stored indexes.
            this.FromRenderingDefinitionProperties(properties);
            this.SetIndexedObjects();
        }
        /// <summary>
        /// Rebuilds the child visual list from scratch each time. Carets and children that have no
        /// visual are left out, and nothing happens until BuildREVisual has created this group's
        /// visual.
        /// </summary>
        public override void ConnectREVisuals()
        {
            if (REVisualObject != null)
            {
                REVisualObject.Disconnect();
                REVisualObject.Children.Clear();
                foreach (MathDispObj child in childList)
                {
                    if (!(child is CaretDisplayObj))
                    {
                        child.ConnectREVisuals();
                        if (child.REVisualObject != null)
                        {
                            REVisualObject.Children.Add(child.REVisualObject);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Creates the visual tree only. Child visuals are attached to this group's visual later,
        /// in ConnectREVisuals.
        /// </summary>
        public override void BuildREVisual()
        {
            REVisualObject = new GroupREVisual(this);
            foreach (MathDispObj child in childList)
            {
                child.BuildREVisual();
            }
        }

        /// <summary>
        /// After each child validates itself, its offset chain is walked starting from a visited
        /// set that holds just that child.
        /// </summary>
        internal override void Validate()
        {
            foreach (MathDispObj childObj in childList)
            {
                childObj.Validate();
                if (childObj.OffsetObj != null)
                {
                    var offsetList = new HashSet<MathDispObj> { childObj };
                    DisconnectCircularOffsets(childObj, offsetList);
                }
            }
        }

        /// <summary>
        /// Follows OffsetObj links, collecting the visited objects, and clears the link that would
        /// lead back into the set. For A→B→C→A, starting with {A}: B is added, then C, and C's
        /// offset is set to null because A was already visited.
        /// </summary>
        private static void DisconnectCircularOffsets(MathDispObj offsetObj, HashSet<MathDispObj> offsetList)
        {
            if (offsetList.Contains(offsetObj.OffsetObj))
            {
                offsetObj.OffsetObj = null;
            }
            if (offsetObj.OffsetObj != null)
            {
                offsetList.Add(offsetObj.OffsetObj);
                DisconnectCircularOffsets(offsetObj.OffsetObj, offsetList);
            }
        }

        /// <summary>
        /// Only a GroupType property with exactly one parameter is handled here; selecting Mirror
        /// also renames the group's third parameter.
        /// </summary>
        internal override void FromRenderingDefinitionProperty(MathOnlyObj property)
        {
            base.FromRenderingDefinitionProperty(property);
            if (property.NameID == NamesRenderingDefinition.GroupType && property.ParameterCount == 1)
            {
                GroupType = GetGroupType(property.Parameter(1));
                if (GroupType == MathGroupType.Mirror)
                {
                    RenameParameterInMirrorGroup();
                }
            }
        }

        private void RenameParameterInMirrorGroup()
        {
            foreach (var child in childList)
            {
                // Only direct children whose ParamIndex is 3 are renamed, to a name registered in
                // the Local list.
                if (child is ParamDispObj paramDispObj && paramDispObj.ParamIndex == 3)
                {
                    paramDispObj.MExpr.MathExpr.Rename(MathCommon.NameList.RegisterName("...", "Local"));
                }
            }
        }

        /// <summary>
        /// Any name other than ListGroup or MirrorGroup maps to Normal, so Dynamic is never
        /// produced here.
        /// </summary>
        private static MathGroupType GetGroupType(MathOnlyObj groupTypeExpr)
        {
            if (groupTypeExpr.NameID == NamesRenderingDefinition.ListGroup)
            {
                return MathGroupType.List;
            }
            else if (groupTypeExpr.NameID == NamesRenderingDefinition.MirrorGroup)
            {
                return MathGroupType.Mirror;
            }
            return MathGroupType.Normal;
        }

        /// <summary>
        /// Walks the children in order and attaches each unconnected child to the right of the
        /// previous eligible one, if TestConnect accepts it. The reference corner is CR when that
        /// previous child is a SymObj and BR otherwise; the child's own corner is CL or BL; the gap
        /// is 2 horizontally and 0 vertically. Existing offsets are kept.
        /// </summary>
        public void InitConnects()
        {
            MathDispObj? listObj = null;
            foreach (MathDispObj childObj in childList)
            {
                if (childObj.OffsetObj == null && listObj != null && childObj.TestConnect(listObj))
                {
                    childObj.OffsetObj = listObj;
                    childObj.RefOffsetCorner = listObj is SymObj ? DispBoxCorner.CR : DispBoxCorner.BR;
                    childObj.MyOffsetCorner = childObj is SymObj ? DispBoxCorner.CL : DispBoxCorner.BL;
                    childObj.XOffset = 2;
                    childObj.YOffset = 0;
                }
                if (childObj is MathGroupObj childGroupObj)
                {
                    // A child group of type List or Dynamic sets listObj to null, so the child
                    // after it is never auto-connected to it.
                    listObj = childGroupObj.GroupType == MathGroupType.Normal || childGroupObj.GroupType == MathGroupType.Mirror ? childObj : null;
                }
                else
                {
                    listObj = childObj;
                }
            }
        }

        /// <summary>
        /// Appends without running InitConnects and marks both the size and the default size for
        /// recalculation.
        /// </summary>
        public void AddChild(MathDispObj newChild)
        {
            newChild.SetScale(Scale);
            newChild.ParentObj = this;
            childList.Add(newChild);
            SizeChanged = true;
            calculateDefaultSize = true;
        }

        /// <summary>
        /// Clears every offset and scale link that pointed at the removed child, reconnects the
        /// neighbours and moves the centre line to the first child if needed. For [A,B,C], deleting
        /// B returns 0 (the preceding child), while deleting A, or deleting the last remaining
        /// child, returns -1.
        /// </summary>
        public int DeleteChild(MathDispObj deletedChild)
        {
            var index = childList.IndexOf(deletedChild);
            childList.Remove(deletedChild);
            foreach (var childObj in childList)
            {
                if (childObj.OffsetObj == deletedChild)
                {
                    childObj.OffsetObj = null;
                    childObj.XOffset = 0;
                    childObj.YOffset = 0;
                }
                if (childObj is SymObj)
                {
                    (childObj as SymObj)!.ScalesTo.Remove(deletedChild);
                }
            }
            if (childList.Count == 0)
            {
                index = -1;
            }
            else if (childList.Count >= index)
            {
                index--;
            }
            InitConnects();
            if (CenterLineObj == deletedChild)
            {
                CenterLineObj = childList.Count > 0 ? childList[0] : null;
            }
            calculateDefaultSize = true;
            return index;
        }

        /// <summary>
        /// Returns the first child in list order whose box contains the point, or null.
        /// </summary>
        public MathDispObj? SelectedChild(Point position)
        {
            foreach (MathDispObj childObj in childList)
            {
                if (childObj.InBox(position))
                {
                    return childObj;
                }
            }
            return null;
        }

        /// <summary>
        /// Descends into nested groups to find the innermost child at the point, except that a
        /// Mirror group is returned as a whole. A nested group with no child at the point yields
        /// null.
        /// </summary>
        public MathDispObj? ChildAt(Point location)
        {
            MathDispObj? childObj = SelectedChild(location);
            if (childObj is MathGroupObj childGroupObj)
            {
                childObj = childGroupObj.GroupType == MathGroupType.Mirror ? childObj : childGroupObj.ChildAt(location);
            }            
            return childObj;
        }

        public IEnumerable<T> GetChildren<T>()
        {
            return childList.Where(child => child is T).Cast<T>();
        }

        /// <summary>
        /// Depth-first search that checks this group, then each child group in order, and returns
        /// the first match.
        /// </summary>
        public MathGroupObj? GetListGroup(MathGroupType groupType)
        {
            if (GroupType == groupType)
            {
                return this;
            }
            foreach(var childGroup in this.GetChildren<MathGroupObj>())
            {
                MathGroupObj? listGroup = childGroup.GetListGroup(groupType);
                if (listGroup != null)
                {
                    return listGroup;
                }
            }
            return null;
        }

        public override bool Contains(PaintObj dispObject)
        {
            foreach (MathDispObj childObj in childList)
            {
                if (childObj.Contains(dispObject))
                {
                    return true;
                }
            }
            return base.Contains(dispObject);
        }
        /// <summary>
        /// With no centre object, a group with exactly one child uses that child's THYSize, and any
        /// other group falls back to the base value. Otherwise the centre object's own centre line
        /// is shifted by its top-left Y, so a centre of 5 with a top at 3 gives 8.
        /// </summary>
        public override double GetCenterLine()
        {
            if (CenterLineObj == null)
            {
                return childList is { Count: 1 } ? childList[0].THYSize : base.GetCenterLine();
            }
            var cEnter = CenterLineObj.GetCenterLine();
            var y = GetCornerY(DispBoxCorner.TL);
            var r = cEnter + y;
            return r;
        }

        /// <summary>
        /// A Mirror group accepts a connection only to a List group; other group types use the base
        /// rule.
        /// </summary>
        public override bool TestConnect(MathDispObj offsetObj)
        {
            if(GroupType == MathGroupType.Mirror)
            {
                if(offsetObj is MathGroupObj mathGroupObj && mathGroupObj.GroupType == MathGroupType.List)
                {
                    return true;
                }
                return false;
            }
            return base.TestConnect(offsetObj);
        }
        
        public override void ClearAdorners()
        {
            base.ClearAdorners();
            foreach(MathDispObj child in childList)
            {
                child.ClearAdorners();
            }
        }

        /// <summary>
        /// Collects this object's adorners followed by every child's adorners, recursively.
        /// </summary>
        public override IEnumerable<IMathAdorner> GetAdorners()
        {
            var adorners = base.GetAdorners().ToList();

            foreach (MathDispObj child in childList)
            {
                adorners.AddRange(child.GetAdorners());
            }
            return adorners;
        }

        /// <summary>
        /// Copies the group deeply through the copy constructor.
        /// </summary>
        public override MathDispObj CloneMe()
        {
            return new MathGroupObj(this);
        }

        public int IndexOf(MathDispObj displayObj)
        {
            return childList.IndexOf(displayObj); 
        }

        /// <summary>
        /// Returns the group that directly holds the object, searching nested groups depth-first,
        /// or null if it is not found.
        /// </summary>
        public MathGroupObj? GetGroup(MathDispObj displayObject)
        {
            if (childList.Contains(displayObject))
            {
                return this;
            }

            foreach (MathGroupObj childGroupObj in this.GetChildren<MathGroupObj>())
            {
                MathGroupObj? groupObj = childGroupObj.GetGroup(displayObject);
                if (groupObj != null)
                {
                    return groupObj;
                }
            }

            return null;
        }

        /// <summary>
        /// If the child now at index is offset to the child before it, that link is cut, because
        /// the new object will sit between them. InitConnects then links the neighbours again;
        /// index 0 skips the check.
        /// </summary>
        public void InsertChild(int index, MathDispObj displayObject)
        {
            displayObject.SetScale(Scale);
            if (childList.Count > index && index > 0 && childList[index].OffsetObj == childList[index - 1])
            {
                childList[index].OffsetObj = null;
            }
            displayObject.ParentObj = this;
            childList.Insert(index, displayObject);
            SizeChanged = true;
            InitConnects();
        }

        /// <summary>
        /// Gives the object's top-left point relative to this group by adding the top-left of each
        /// nested group on the way back up. An object at (2,1) inside a child group at (10,4) gives
        /// (12,5).
        /// </summary>
        public bool GetLocation(MathDispObj displayObject, ref Point location)
        {
            if (childList.Contains(displayObject))
            {
                location.X = displayObject.GetCornerX(DispBoxCorner.TL);
                location.Y = displayObject.GetCornerY(DispBoxCorner.TL);
                return true;
            }

            foreach (var childGroupObj in this.GetChildren<MathGroupObj>())
            {
                if (childGroupObj.GetLocation(displayObject, ref location))
                {
                    location.X += childGroupObj.GetCornerX(DispBoxCorner.TL);
                    location.Y += childGroupObj.GetCornerY(DispBoxCorner.TL);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops a centre object that is no longer a child, defaults to the first child (or null
        /// when there are none), then repeats this in each child group.
        /// </summary>
        public void UpdateCenterLines()
        {
            if (CenterLineObj != null && !childList.Contains(CenterLineObj))
            {
                CenterLineObj = null;
            }
            if (CenterLineObj == null)
            {
                CenterLineObj = childList.FirstOrDefault();
            }
            foreach (MathGroupObj childObj in childList.Where(ch => ch is MathGroupObj).Cast<MathGroupObj>())
            {
                childObj.UpdateCenterLines();
            }
        }
        /// <summary>
        /// Takes over the other group's child objects themselves and reparents them, so both groups
        /// then list the same instances.
        /// </summary>
        public void UpdateFrom(MathGroupObj group)
        {
            childList.Clear();
            foreach (var childObj in group.childList)
            {
                childObj.ParentObj = this;
                childList.Add(childObj);
            }
            this.CenterLineObj = group.CenterLineObj;
            SizeChanged = true;
            Positioned = false;
        }

        /// <summary>
        /// SetItemIndex runs first so that scale indexes match the current positions. A single
        /// child's expression is used directly, without a Components wrapper.
        /// </summary>
        internal override MathOnlyObj ToExpression()
        {
            this.SetItemIndex();
            var components = new MathOnlyObj(NamesRenderingDefinition.Components);
            if (childList.Count == 1)
            {
                components = childList[0].ToExpression();
            }
            else
            {
                foreach (var childObj in childList)
                {
                    components.Add(childObj.ToExpression());
                }
            }
            return NamesRenderingDefinition.BuildGroup(
                components,
                this.ToProperties());
        }

        /// <summary>
        /// Produces Connect(own location, target location, own corner, reference corner, x, y),
        /// with the offsets rounded to 3 decimals (2.34567 becomes 2.346), or null when either
        /// location is not found.
        /// </summary>
        internal MathOnlyObj? BuildConnect(MathDispObj dispObj)
        {
            var pelvetroLocation = GetPelvetroLocation(dispObj);
            var offsetLocation = GetPelvetroLocation(dispObj.OffsetObj);
            if (pelvetroLocation != null && offsetLocation != null)
            {
                var x = Math.Round(dispObj.XOffset, 3);
                var y = Math.Round(dispObj.YOffset, 3);
                var expression = new MathOnlyObj(NamesRenderingDefinition.Connect);
                expression.Add(pelvetroLocation.ToExpression());
                expression.Add(offsetLocation.ToExpression());
                expression.Add(MathDispObj.ToExpressionCorner(dispObj.MyOffsetCorner));
                expression.Add(MathDispObj.ToExpressionCorner(dispObj.RefOffsetCorner));
                expression.Add(MathCommon.NewReal(x));
                expression.Add(MathCommon.NewReal(y));
                return expression;
            }
            return null;
        }

        /// <summary>
        /// A direct child's location is a MathLocation holding its index in this group.
        /// </summary>
        private MathLocation? GetPelvetroLocation(MathDispObj dispObj)
        {
            MathLocation? pelvetroLocation = null;
            if (childList.Contains(dispObj))
            {
                pelvetroLocation = new MathLocation();
                pelvetroLocation = pelvetroLocation.Add(childList.IndexOf(dispObj));
            }
            else
            {
                foreach (ParamDispObj parameter in this.Parameters)
                {
                    parameter.MExpr.DisplayExpr.Group!.GetPelvetroLocation(dispObj);
                }
            }
            return pelvetroLocation;
        }

        /// <summary>
        /// Writes a Connect for each offset child and a centre-line index only when it is not 0,
        /// matching the first-child default used when reading. The group type is written only when
        /// it is not Normal; for Dynamic the switch adds no parameter, and
        /// FromRenderingDefinitionProperty in this class ignores such a property.
        /// </summary>
        protected override IEnumerable<MathOnlyObj> GetProperties()
        {
            foreach (MathDispObj child in childList)
            {
                if (child.OffsetObj != null)
                {
                    var connect = BuildConnect(child);
                    if (connect != null)
                    {
                        yield return connect;
                    }
                }
            }
            if (CenterLineObj != null)
            {
                var index = childList.IndexOf(CenterLineObj);
                if (index != 0)
                {
                    var centerLineIndex = new MathOnlyObj(NamesRenderingDefinition.CenterLineIndex);
                    centerLineIndex.Add(MathCommon.NewNumber(index));
                    yield return centerLineIndex;
                }
            }
            if (GroupType != MathGroupType.Normal)
            {
                yield return BuildGroupTypeExpression();
            }
        }

        private MathOnlyObj BuildGroupTypeExpression()
        {
            var groupType = new MathOnlyObj(NamesRenderingDefinition.GroupType);
            switch (GroupType)
            {
                case MathGroupType.List:
                    groupType.Add(new MathOnlyObj(NamesRenderingDefinition.ListGroup));
                    break;
                case MathGroupType.Mirror:
                    groupType.Add(new MathOnlyObj(NamesRenderingDefinition.MirrorGroup));
                    break;
            }
            return groupType;
        }

        /// <summary>
        /// Stores each scale target's position in this group; a target that is not a direct child
        /// gets -1.
        /// </summary>
        private void SetItemIndex()
        {
            foreach (var childObj in childList)
            {
                if (childObj is SymObj)
                {
                    var pelvetroObj = childObj as SymObj;
                    if (pelvetroObj!.ScalesTo.Count > 0)
                    {
                        foreach (var item in pelvetroObj.ScalesTo)
                        {
                            item.ScaleObjIndex = childList.IndexOf(item.ScaleObj);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reverses SetItemIndex by turning each ScaleObjIndex into the child at that position, so
        /// every index must be valid for childList. It recurses into child groups, reparents the
        /// children and takes CenterLineIndex when it is in range, otherwise the first child or
        /// null.
        /// </summary>
        public void SetIndexedObjects()
        {
            foreach (MathDispObj child in childList)
            {
                if (child is SymObj pelvetroObj)
                {
                    foreach (var scaleObj in pelvetroObj.ScalesTo)
                    {
                        scaleObj.ScaleObj = childList[scaleObj.ScaleObjIndex];
                    }
                }
                if (child is MathGroupObj groupObj)
                {
                    groupObj.SetIndexedObjects();
                }
                child.ParentObj = this;
            }
            if (CenterLineIndex >= 0 && CenterLineIndex < childList.Count)
            {
                CenterLineObj = childList[CenterLineIndex];
            }
            else
            {
                if (childList.Count > 0)
                {
                    CenterLineObj = childList[0];
                }
                else
                {
                    CenterLineObj = null;
                }
            }
        }


    }
}
