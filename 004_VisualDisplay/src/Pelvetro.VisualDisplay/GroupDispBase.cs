using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
   /// <summary>
   /// Base class for displaying an expression with a scalable group of sub display objects
   /// </summary>
   public abstract class GroupDispBase : MathDispObj, IParamDisp
   {

      #region Public Properties
      /// <summary>
      /// Gets the number of child display objects
      /// </summary>
      public int Count
      {
         get
         {
            return childList.Count;
         }
      }

      /// <summary>
      /// Gets a list of contained display objects that are the tokens of an expression
      /// </summary>
      public System.Collections.Generic.IEnumerable<ParamDispObj> Parameters
      {
         get
         {
            // GetParameters yields parameters in child order, with nested groups flattened.
            // Sorting by ParamIndex gives token order instead.
            return GetParameters().OrderBy(param => param.ParamIndex);
         }
      }

      private System.Collections.Generic.IEnumerable<ParamDispObj> GetParameters()
      {
         foreach(MathDispObj nxtChild in childList)
         {
            if(nxtChild is ParamDispObj)
            {
               yield return nxtChild as ParamDispObj;
            }
            // Nested groups are searched recursively, so parameters at every depth are included.
            var group = nxtChild as GroupDispBase;
            if(group != null)
            {
               foreach (var param in group.Parameters)
               {
                  yield return param;
               }
            }
         }
      }
      
      /// <summary>
      /// determines the position of the center line relative to the top of the object's display area
      /// </summary>
      public override double? Baseline
      {
         get
         {
            // The result is null when there is no center line object or it has no baseline.
            var childBase = CenterLineObj?.Baseline;
            if (childBase == null)
                return null;

            // The child's baseline is converted to be relative to this object's top. A child at
            // AbsY 30 inside a group at AbsY 10, with child baseline 8, gives 28.
            double relBase = CenterLineObj.AbsY - AbsY;
            var myBase = CenterLineObj.Baseline;

            return myBase == null ? null : (relBase + myBase.Value);
        }
      }
      #endregion

      #region Protected Properties
      /// <summary>
      /// Gets and sets the child display objects for this object
      /// </summary>
      protected List<MathDispObj> childList = new List<MathDispObj>();
      #endregion

      #region Public Data
      /// <summary>
      /// Gets and Sets the child display object that defines the center line 
      /// </summary>
      public MathDispObj CenterLineObj;
      /// <summary>
      /// Gets and sets the child index for the object defining the center line
      /// </summary>
      public int CenterLineIndex = -1;
      #endregion

      #region Constructor Methods
      /// <summary>
      /// Does nothing special
      /// </summary>
      public GroupDispBase()
      {
      }
      /// <summary>
      /// simply calls the parent copy constructor
      /// </summary>
      /// <param name="groupObj">group object to copy</param>
      public GroupDispBase(GroupDispBase groupObj)
         : base(groupObj)
      {
      }
      #endregion

      #region Disposition Method

      /// <summary>
      /// Removes references to child objects and calls the parent clear
      /// </summary>
      public override void Clear()
      {
         // -1 marks that no child defines the center line.
         CenterLineObj = null;
         CenterLineIndex = -1;
         base.Clear();
      }

      /// <summary>
      /// Releases each child's engine and layout references as means to release cross-thread references
      /// then clears the child list
      /// </summary>
      public override void Shutdown()
      {
         // Children are shut down before the list is cleared, because after clearing they can no
         // longer be reached.
         foreach (MathDispObj child in childList)
         {
            child.Shutdown();
         }
         childList.Clear();
         CenterLineObj = null;
         base.Shutdown();
      }

      /// <summary>
      /// makes this group the parent and each child the child object with this group as its parent
      /// </summary>
      /// <param name="parent">parent of this group</param>
      public override void UpdateParents(PaintObj parent)
      {
         // This object's own parent is set first, then every child is pointed at this group.
         base.UpdateParents(parent);
         foreach(var dispObj in childList)
         {
            dispObj.UpdateParents(this);
         }
      }
      #endregion

      #region Public Methods
      /// <summary>
      /// enumerates through the child list
      /// </summary>
      /// <returns>an enumerator of math display objects</returns>
      public System.Collections.Generic.IEnumerator<MathDispObj> GetEnumerator()
      {
         return childList.GetEnumerator();
      }


      public MathDispObj this[int index]
      {
         get
         {
            return childList[index];
         }
      }

      /// <summary>
      /// iterates through the child list and finds the first child object that contains a parameter
      /// object that is located where the user specified
      /// </summary>
      /// <param name="startPos">start position for object look up</param>
      /// <param name="endPos">end position for object look up</param>
      /// <returns>expression object containing the parameter that is located at the user specified position
      /// or null if no such object is located in either a contained object or this object</returns>
      public SymExpression GetParameterAt(Point startPos, Point endPos)
      {
         foreach (var child in childList)
         {  // look through for a paramter located at the given position
            var param = child as IParamDisp;
            if (param != null)
            {
               var paramAt = param.GetParameterAt(startPos, endPos);
               if (paramAt != null)
               {
                  return paramAt;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// calculates the size of this object by calculating the size of each of contained child objects. if
      /// the size was previously calculated ignores the call.
      /// </summary>
      public override void CalculateDefaultSize()
      {
         // The work is done only while the flag is set, and the flag is reset at the end. Children
         // are sized before any of them is positioned.
         if (calculateDefaultSize)
         {
            foreach (MathDispObj dc in childList)
            {
               dc.CalculateDefaultSize();
            }
            foreach (MathDispObj ch in childList)
            {
               ch.CalcPosition(Scale);
            }

            Rect? size = null;
            foreach(MathDispObj child in childList)
            {
               var groupChild = child as MathGroupObj;
               // Dynamic group children are left out of the default size. An empty group, or one
               // with only dynamic groups, gets 0 x 0.
               if (groupChild == null || groupChild.GroupType != MathGroupType.Dynamic)
               {
                  size = size == null ? child.GetDispRect() : Rect.Union(size.Value, child.GetDispRect());
               }
            }
            this.defaultSize = size == null ? new Size(0, 0) : new Size(size.Value.Width, size.Value.Height);
            XSize = defaultSize.Width;
            YSize = defaultSize.Height;
            // By default the center line is at half the height: a height of 40 gives 20.
            THYSize = defaultSize.Height / 2;
            calculateDefaultSize = false;
         }
      }

      /// <summary>
      /// calculates the size occupied by this object's visual display by finding the union of its childrens display sizes
      /// </summary>
      public override void CalculateSize()
      {
         if (SizeChanged)
         {  // needs calculation
            // An empty group collapses to zero size.
            if (childList.Count == 0)
            {  // nothing to calculate - use default size
               XSize = 0;
               YSize = 0;
               THYSize = 0;
            }
            else
            {
               // Calculate Child Sizes
               CalculateChildSizes();
               // union child child rectangles to ready size for THEN reposition relative to this object
               Rect rect = childList[0].GetDispRect();
               // This bounding box is in absolute coordinates. Its offset from this object's
               // origin is passed to children that have no Positioner.
               for (int i = 1; i < childList.Count; i++)
               {
                  rect = Rect.Union(rect, childList[i].GetDispRect());
               }
               Reposition(rect.X - AbsX, rect.Y - AbsY);

               // recalc size relative to this object
               rect = new Rect(AbsX, AbsY, 0, 0);
               for (int i = 0; i < childList.Count; i++)
               {
                  rect = Rect.Union(rect, childList[i].GetDispRect());
               }
               XSize = rect.Width;
               YSize = rect.Height;
               // THYSize is the distance from this object's top to the center line.
               THYSize = GetCenterLine() - GetCornerY(DispBoxCorner.TL);
            }
            SizeChanged = false;
         }
      }

      /// <summary>
      /// sets the scaling property for this object and all contained child objects to the given scaling factor
      /// </summary>
      /// <param name="scale">scaling factor</param>
      public override void SetScale(double scale)
      {
         // RelativeScale is applied both here and in what children receive, so nested groups
         // multiply. For example, 1 × 0.8 × 0.5 gives 0.4.
         base.SetScale(scale * this.RelativeScale);
         foreach (MathDispObj dc in childList)
         {
            dc.SetScale(scale * this.RelativeScale);
         }
      }
      #endregion

      #region Methods
      /// <summary>
      /// gets the size of each contained child object
      /// </summary>
      protected void CalculateChildSizes()
      {
         // All sizes are computed first. Then every Positioned flag is cleared before any child is
         // positioned, so positions from an earlier pass are not reused.
         foreach (MathDispObj dc in childList)
         {
            dc.CalculateSize();
         }
         foreach (MathDispObj ch in childList)
         {  // unpositions all items in grid
            ch.Positioned = false;
         }
         foreach (MathDispObj ch in childList)
         {
            ch.CalcPosition(Scale);
         }
      }

      /// <summary>
      /// initializes all grid positions for null positioners with the current difference between the point and 
      /// top left corner of cross line of this object
      /// </summary>
      /// <param name="currentX">difference in x for x position relative to default cross line corner, reference offsets</param>
      /// <param name="currentY">difference in y for y position relative to default cross line corner, reference offsets</param>
      private void Reposition(double currentX, double currentY)
      {
         foreach(MathDispObj child in childList)
         {
            if (child.Positioner == null)
            {  // give grid initial position
               child.OffsetPosition(currentX, currentY);
            }
         }
      }
      /// <summary>
      /// builds a visual display object from the given component, which defines that visual display
      /// </summary>
      /// <param name="component">definition of the visual display object</param>
      /// <param name="classConverter">converts classnames in the engine into visual display class names</param>
      /// <returns>new visual display object or null when component type is not recognized</returns>
      protected virtual MathDispObj BuildComponent(MathOnlyObj component, IClassConverter classConverter)
      {
         // The checks are tried in order and the first match wins. An unrecognized component
         // yields null, which AddChild2List ignores.
         MathDispObj newObj = null;
         if (NamesRenderingDefinition.IsGroup(component))
         {  //Create Scalable Group Object
            newObj = new MathGroupObj(component, classConverter, this);
         }
         else
         if (NamesRenderingDefinition.IsGrid(component))
         {  //Create Grid Object
            newObj = new GridDispObj(component, classConverter, this);
         }
         else
         if (NamesRenderingDefinition.IsLine(component))
         {  //Create Line Object
            newObj = new PelvetroLineObj(component, classConverter, this);
         }
         else
         if (NamesRenderingDefinition.IsSymbolString(component))
         {  //Create SymStr Object
            newObj = new SymStrObj(component, classConverter, this);
         }
         else
         if (NamesRenderingDefinition.IsParameter(component))
         {  //Create Parameter Object
            newObj = new ParamDispObj(component, classConverter, this);
         }
         else
         if (NamesRenderingDefinition.IsTextObject(component))
         {  //Create Text Object
            newObj = new TextDispObj(component, classConverter, this);
         }
         else
         if (NamesRenderingDefinition.IsName(component))
         {  //Create Name Object
            newObj = new NameDispObj(component, classConverter, this);
         }
         else
         if (NamesRenderingDefinition.IsValue(component))
         {  //Create Values Object
            newObj = new ValueDispObj(component, classConverter, this);
         }
         else
         if (NamesRenderingDefinition.IsImage(component))
         {  //Create Image Object
            newObj = new ImageDispObj(component, classConverter, this);
         }
         else
         if (NamesRenderingDefinition.IsParagraph(component))
         {  //Create Paragraph Object
            newObj = new ParagraphDispObj(component, classConverter, this);
         }
         return newObj;
      }

      /// <summary>
      /// adds the given object to the child list when it is not null and marks this object as having its 
      /// size changed
      /// </summary>
      /// <param name="dispObj">object to add to the child list</param>
      protected void AddChild2List(MathDispObj dispObj)
      {
         // A null object is ignored. Adding a child sets its parent and forces the next
         // CalculateSize to recompute.
         if (dispObj != null)
         {
            dispObj.ParentObj = this;
            childList.Add(dispObj);
            SizeChanged = true;
         }
      }

      internal override void FromRenderingDefinitionProperty(MathOnlyObj property)
      {
         base.FromRenderingDefinitionProperty(property);
         if (property.NameID == NamesRenderingDefinition.CenterLineIndex && property.ParameterCount == 1)
         {  // Center Line
            // The index value is truncated to an int.
            this.CenterLineIndex = (int)property.Parameter(1).Value.Value;
         }
         else
         if (property.NameID == NamesRenderingDefinition.Connect && property.ParameterCount == 6)
         {
            FromConnect(property);
         }
      }

      /// <summary>
      /// Connect has six parameters: target child, offset reference location, the two corners, and
      /// the X and Y offsets. If the target child is not found, nothing is assigned.
      /// </summary>
      private void FromConnect(MathOnlyObj nxtProperty)
      {
         MathOnlyObj nxtExpObj = nxtProperty.Parameter(1);  // object
         MathOnlyObj nxtExpLoc = nxtProperty.Parameter(2);  // location
         MathOnlyObj nxtExpAO = nxtProperty.Parameter(3);   // Primary Connection
         MathOnlyObj nxtExpRO = nxtProperty.Parameter(4);   // Secondary Connection
         MathOnlyObj nxtExpXO = nxtProperty.Parameter(5);   // Horizontal Offset
         MathOnlyObj nxtExpYO = nxtProperty.Parameter(6);   // Vertical Offset
         var loc = new MathLocation();
         loc.FromExpression(nxtExpObj);
         var curObj = GetObjectFromLoc(loc);
         if (curObj != null)
         {  // offset path exists
            var offLoc = new MathLocation();
            offLoc.FromExpression(nxtExpLoc);
            // A single-step location names a sibling child directly. A longer location is stored
            // as a path.
            if (offLoc.Count == 1)
            {
               curObj.OffsetObj = GetObjectFromLoc(offLoc);
            }
            else
            {
               curObj.OffsetLocation = offLoc;
            }
            curObj.MyOffsetCorner = MathDispObj.GetCorner(nxtExpAO);
            curObj.RefOffsetCorner = MathDispObj.GetCorner(nxtExpRO);
            curObj.XOffset = MathDispObj.GetOffset(nxtExpXO);
            curObj.YOffset = MathDispObj.GetOffset(nxtExpYO);
         }
         else
         {
            loc.FromExpression(nxtExpObj);
         }
      }

      private MathDispObj GetObjectFromLoc(MathLocation loc)
      {
         MathDispObj retVal = null;
         // Out-of-range indexes, including negative ones, yield null.
         int childIndex = loc.Child();
         if (childIndex >= 0 && childIndex < childList.Count)
         {
            retVal = childList[childIndex];
         }
         return retVal;
      }
      #endregion
   }
}
