using Pelvetro.Engine;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
   /// <summary>
   /// Base class for Objects that display mathematical objects such as Expressions, Equations, and Matrices.  Mostly serves
   /// as a base to provide offset constants and positioning offset functionality.
   /// </summary>
   public abstract class MathDispObj : VisualPaintObj
   {
      private static int nextRenderingID = 0;

      /// <summary>
      /// Standard height or width of the CrossLine button
      /// </summary>
      public const int CLRegSize = 10;
      /// <summary>
      /// Ratio of the size of the Grip for dragging an object to the character height (and width)
      /// </summary>
      public const double HGripSize = 0.4;

      /// <summary>
      /// Local identification for debugging
      /// </summary>
      protected int renderingID;
      /// <summary>
      /// default drawing area size
      /// </summary>
      protected Size defaultSize;
      /// <summary>
      /// offset in x from the default position
      /// </summary>
      protected double xOffset;
      /// <summary>
      /// offset in y from the default position
      /// </summary>
      protected double yOffset;
      /// <summary>
      /// corner accessed by XY offsets, relative to the object containing the offset
      /// </summary>
      public DispBoxCorner MyOffsetCorner;
      /// <summary>
      /// corner accessed by XY offssets, relative to this object
      /// </summary>
      public DispBoxCorner RefOffsetCorner;
      /// <summary>
      /// object for determining position of this object from its offset object using its offset corner
      /// </summary>
      public IGridPositioner Positioner;
      /// <summary>
      /// gets and sets the size difference between the size of this object and its default object
      /// </summary>
      public PelvetroSizeDifference SizeDifference
      {
         get
         {
            sizeDiff.Width = XSize - defaultSize.Width;
            sizeDiff.Height = YSize - defaultSize.Height;
            return sizeDiff;
         }
      }
      /// <summary>
      /// Gets and sets the offset in x from the default position relative to the object containing the offset
      /// </summary>
      public double XOffset
      {
         get { return xOffset; }
         set
         {
            if (xOffset != value)
            {   // something is changing
               xOffset = value;
            }
         }
      }
      /// <summary>
      /// Gets and sets the offset in y from the default position relative to the object containing the offset
      /// </summary>
      public double YOffset
      {
         get { return yOffset; }
         set
         {
            if (yOffset != value)
            {   // something is changing
               yOffset = value;
            }
         }
      }
      /// <summary>
      /// Gets and sets the object used for specifyingn the offset corner to position this object relative to
      /// </summary>
      public MathDispObj OffsetObj { get; set; }
      /// <summary>
      /// Gets and sets location for specifying the offset corner to position this object relative to
      /// </summary>
      public MathLocation OffsetLocation { get; set; }
      /// <summary>
      /// Gets relative distance between the top and height of the object
      /// </summary>
      public virtual double? Baseline { get { return null; } }
      /// <summary>
      /// Gets and sets whether to calculate this objects default size
      /// </summary>
      protected bool calculateDefaultSize = true;
      /// <summary>
      /// Gets and sets the ratio with which to scale this object
      /// </summary>
      public double RelativeScale { get; set; } = 1.0;
      /// <summary>
      /// this object's difference between it's size and default size
      /// </summary>
      private readonly PelvetroSizeDifference sizeDiff = new PelvetroSizeDifference();

      /// <summary>
      /// Constructor
      /// </summary>
      public MathDispObj()
      {
         renderingID = nextRenderingID++;
      }

      /// <summary>
      /// Constructs a new MathDispObj from a given MathDispObj
      /// </summary>
      /// <param name="displayObj"></param>
      public MathDispObj(MathDispObj displayObj)
          : base(displayObj)
      {
         renderingID = nextRenderingID++;
         THYSize = displayObj.THYSize;
         xOffset = displayObj.XOffset;
         yOffset = displayObj.YOffset;
         OffsetObj = displayObj.OffsetObj;
         MyOffsetCorner = displayObj.MyOffsetCorner;
         RefOffsetCorner = displayObj.RefOffsetCorner;
         Aspect = displayObj.Aspect;
         SetScale(displayObj.Scale);
         Positioned = displayObj.Positioned;
         Positioner = displayObj.Positioner;
         defaultSize = displayObj.defaultSize;
         RelativeScale = displayObj.RelativeScale;
      }

      public byte Aspect;

      /// <summary>
      /// Gets and sets whether this object has been positioned
      /// </summary>
      public bool Positioned;

      /// <summary>
      /// Causes the cross-thread engine and layout references to this object to be released thus preventing 
      /// the object references from being sent across threads causing exceptions.
      /// </summary>
      public override void Shutdown()
      {
         OffsetObj = null;
         OffsetLocation = null;
         base.Shutdown();
      }

      /// <summary>
      /// Removes all object references to layout objects, OffsetObj and Positioner, and causes the object to be treated as
      /// unpositioned for future displays.
      /// </summary>
      public override void Clear()
      {
         xOffset = 0.0;
         yOffset = 0.0;
         OffsetObj = null;
         MyOffsetCorner = DispBoxCorner.TL;
         RefOffsetCorner = DispBoxCorner.TL;
         Aspect = 0;
         SetScale(1.0);
         Positioned = false;
         defaultSize = new Size(0, 0);
         RelativeScale = 1.0;
         base.Clear();
      }

      internal override void FromRenderingDefinitionProperty(MathOnlyObj property)
      {
         if (property.NameID == NamesRenderingDefinition.Scale && property.ParameterCount == 1)
         {
            var scaleExpr = property.Parameter(1);
            if (scaleExpr.Value != null)
            {
               RelativeScale = scaleExpr.Value.Value;
            }
         }
         if (property.NameID == NamesRenderingDefinition.Border && property.ParameterCount == 2)
         {
            var color = ResourceManager.ConvertExpressionToColor(property.Parameter(1));
            double width = 1.0;
            var widthExpr = property.Parameter(2);
            if (widthExpr.Value != null)
            {
               width = widthExpr.Value.Value;
            }
            this.AddAdorner(new FrameAdorner(this, width, color, 0.0, DashStyles.Solid, 1.0));
         }
      }

      /// <summary>
      /// Gets a number from an expression, minus a number
      /// </summary>
      /// <param name="offsetExpr">expression containing and expression that is a number, or minus a number</param>
      /// <returns>numeric value</returns>
      protected static double GetOffset(MathOnlyObj offsetExpr)
      {
         if (offsetExpr.NameID == NamesMath.Minus && offsetExpr.ParameterCount == 1)
         {  // Negative Number
            return -offsetExpr.Parameter(1).Value.Value;
         }
         else
         if (offsetExpr.NameID == NamesMath.Num && offsetExpr.ParameterCount == 0)
         {  // Positive Number
            return offsetExpr.Value.Value;
         }
         return 0;
      }

      /// <summary>
      /// takes an offset expression and converts it into an offset corner
      /// </summary>
      /// <param name="cornerExpr">expression to convert to a corner</param>
      /// <returns>corner</returns>
      /// <exception cref="Exception"></exception>
      protected static DispBoxCorner GetCorner(MathOnlyObj cornerExpr)
      {
         if (cornerExpr.ParameterCount != 0)
         {
            throw new Exception("Invalid expression in GetCorner");
         }
         if (cornerExpr.NameID == NamesRenderingDefinition.CL)
         {
            return DispBoxCorner.CL;
         }
         else
         if (cornerExpr.NameID == NamesRenderingDefinition.CR)
         {
            return DispBoxCorner.CR;
         }
         else
         if (cornerExpr.NameID == NamesRenderingDefinition.TL)
         {
            return DispBoxCorner.TL;
         }
         else
         if (cornerExpr.NameID == NamesRenderingDefinition.TM)
         {
            return DispBoxCorner.TM;
         }
         else
         if (cornerExpr.NameID == NamesRenderingDefinition.TR)
         {
            return DispBoxCorner.TR;
         }
         else
         if (cornerExpr.NameID == NamesRenderingDefinition.ML)
         {
            return DispBoxCorner.ML;
         }
         else
         if (cornerExpr.NameID == NamesRenderingDefinition.MM)
         {
            return DispBoxCorner.MM;
         }
         else
         if (cornerExpr.NameID == NamesRenderingDefinition.MR)
         {
            return DispBoxCorner.MR;
         }
         else
         if (cornerExpr.NameID == NamesRenderingDefinition.BL)
         {
            return DispBoxCorner.BL;
         }
         else
         if (cornerExpr.NameID == NamesRenderingDefinition.BM)
         {
            return DispBoxCorner.BM;
         }
         else
         if (cornerExpr.NameID == NamesRenderingDefinition.BR)
         {
            return DispBoxCorner.BR;
         }
         throw new Exception("Invalid name in GetCorner");
      }

      /// <summary>
      /// Creates a scale transform from the scale with which to size this object up or down
      /// </summary>
      /// <returns>transform for scaling this object up or down</returns>
      internal virtual ScaleTransform BuildScale()
      {
         return new ScaleTransform() { ScaleX = Scale, ScaleY = Scale };
      }

      /// <summary>
      /// Checks whether then given scale transform is approximately equal to this objects scale vector
      /// </summary>
      /// <param name="scale">scale transform to compare against</param>
      /// <returns>True if the difference between scale transform and this objects scale are insignificant, false otherwise</returns>
      internal virtual bool MatchesScale(ScaleTransform scale)
      {
         if (Math.Abs(scale.ScaleX - Scale) > 0.001)
         {
            return false;
         }
         if (Math.Abs(scale.ScaleY - Scale) > 0.001)
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Takes one of the 9 corners and given the corner returns an absolute y position of the object
      /// </summary>
      /// <param name="corner">corner to find the y for</param>
      /// <returns>y value for corner</returns>
      public override double GetCornerY(DispBoxCorner corner)
      {
         double originY = 0;
         double result = 0;

         switch (WhichCorner)
         {
            case DispBoxCorner.TL:
            case DispBoxCorner.TM:
            case DispBoxCorner.TR:
               originY = Y;
               break;
            case DispBoxCorner.ML:
            case DispBoxCorner.MM:
            case DispBoxCorner.MR:
               originY = Y - YSize / 2;
               break;
            case DispBoxCorner.CL:
            case DispBoxCorner.CR:
               originY = Y - THYSize;
               break;
            case DispBoxCorner.BL:
            case DispBoxCorner.BM:
            case DispBoxCorner.BR:
               originY = Y - YSize;
               break;
         }
         switch (corner)
         {
            case DispBoxCorner.TL:
            case DispBoxCorner.TM:
            case DispBoxCorner.TR:
               result = originY;
               break;
            case DispBoxCorner.ML:
            case DispBoxCorner.MM:
            case DispBoxCorner.MR:
               result = originY + YSize / 2;
               break;
            case DispBoxCorner.CL:
            case DispBoxCorner.CR:
               result = originY + THYSize;
               break;
            case DispBoxCorner.BL:
            case DispBoxCorner.BM:
            case DispBoxCorner.BR:
               result = originY + YSize;
               break;
         }
         return result;
      }

      /// <summary>
      /// Checks for circularity with the given offset object
      /// </summary>
      /// <param name="offsetObj">object to be tested for circularity</param>
      /// <returns></returns>
      public virtual bool TestConnect(MathDispObj offsetObj)
      {
         MathGroupObj giB = offsetObj as MathGroupObj;
         if (giB != null && giB.GroupType == MathGroupType.List)
         {
            return false;
         }
         var Test = offsetObj;
         for (; Test != null && Test != this; Test = Test.OffsetObj)
         { }
         return Test == null;
      }

      /// <summary>
      /// Calculates the default size of this object when it has not yet been calculated
      /// </summary>
      public virtual void CalculateDefaultSize()
      {
         if (calculateDefaultSize == true)
         {
            CalculateSize();
            sizeChanged = true;
            calculateDefaultSize = false;
         }
      }

      /// <summary>
      /// Calculates the position of this object on a grid, making sure that it doesn't overlap other objects
      /// </summary>
      /// <param name="parentScale">scaling factor of the parent containing this object</param>
      public void CalcPosition(double parentScale)
      {
         if (Positioner != null)
         {
            Positioner.UpdatePosition(this, parentScale);
         }
         else
         {
            DefaultPositioner.Update(this, parentScale);
         }
         Positioned = true;
      }

      /// <summary>
      /// Moves this display item to the given position, but does not disconnect any offsets.  Disconnecting an
      /// offset would cause this item to be later repositioned according to the disconnected offset, but would
      /// not affect the object until a reposition action occurs, which is usually caused by some other object
      /// grid action
      /// </summary>
      /// <param name="XPos">position in x to move this object to</param>
      /// <param name="YPos">position in y to move this object to</param>
      /// <param name="ACorner">corner whose position to move to the given position</param>
      public override void MoveItTo(double XPos, double YPos, DispBoxCorner ACorner)
      {
         LocateAt(XPos, YPos, ACorner);
         Positioned = false;
         UpdateOffsets();
      }

      /// <summary>
      /// Sets this object's offsets to the nearest increment of the given offsetIncrement
      /// </summary>
      /// <param name="offsetIncrement"></param>
      public virtual void RoundOffsets(double offsetIncrement)
      {
         XOffset = offsetIncrement * (int)Math.Round(XOffset / offsetIncrement);
         YOffset = offsetIncrement * (int)Math.Round(YOffset / offsetIncrement);
      }

      /// <summary>
      /// update XY offsets relative to OffsetObj
      /// </summary>
      public void UpdateOffsets()
      {
         if (OffsetObj != null)
         {
            xOffset = GetCornerX(MyOffsetCorner) - OffsetObj.GetCornerX(RefOffsetCorner);
            yOffset = GetCornerY(MyOffsetCorner) - OffsetObj.GetCornerY(RefOffsetCorner);
            SizeChanged = true;
         }
      }

      /// <summary>
      /// Validates the base part of this display object
      /// </summary>
      /// <returns>whether the object creating this display object is valid or if corrupted invalid</returns>
      public override bool IsValid()
      {
         bool Result;
         if (base.IsValid() == true && Scale > 0)
         {
            Result = true;
         }
         else
         {
            Result = false;
            SetScale(1.0);
         }
         return Result;
      }

      /// <summary>
      /// builds a property expression defining some of the properties of each of this object's display object
      /// </summary>
      /// <returns>
      /// Properties(...)
      /// or
      /// Property for a single property
      /// or
      /// null for no properties
      /// </returns>
      protected MathOnlyObj ToProperties()
      {
         var properties = new MathOnlyObj(NamesProperties.Properties);
         foreach (var property in GetProperties())
         {
            properties.Add(property);
         }
         if (properties.ParameterCount == 1)
         {
            return properties.Parameter(1);
         }
         else if (properties.ParameterCount > 1)
         {
            return properties;
         }
         else
         {
            return null;
         }
      }
      /// <summary>
      /// gets a list of property expressions that define some of this object's display properties.
      /// in order to avoid conversion to a list, the return type is left as an IEnumerable
      /// </summary>
      /// <returns></returns>
      protected virtual System.Collections.Generic.IEnumerable<MathOnlyObj> GetProperties()
      {
         var scaleProp = AddScaleProperty();
         if (scaleProp != null)
         {
            yield return scaleProp;
         }
      }

      /// <summary>
      /// builds a scale expression to define this objects scale property as an expression so that it 
      /// can be used to define a rendering definition expression
      /// </summary>
      /// <returns>Scale(...) or null if not defined</returns>
      private MathOnlyObj AddScaleProperty()
      {
         if (this.RelativeScale != 1.0)
         {  // scale property
            double scale = Math.Round(this.RelativeScale * 1000) / 1000;
            var scaleProp = new MathOnlyObj(NamesRenderingDefinition.Scale);
            scaleProp.Add(MathCommon.NewNumber(scale));
            return scaleProp;
         }
         return null;
      }

      /// <summary>
      /// takes a corner and converts it into its expression form
      /// </summary>
      /// <param name="corner">corner to convert to expression</param>
      /// <returns>expression representing corner</returns>
      /// <exception cref="NotImplementedException"></exception>
      public static MathOnlyObj ToExpressionCorner(DispBoxCorner corner)
      {
         switch (corner)
         {
            case DispBoxCorner.TL:
               return new MathOnlyObj(NamesRenderingDefinition.TL);
            case DispBoxCorner.TM:
               return new MathOnlyObj(NamesRenderingDefinition.TM);
            case DispBoxCorner.TR:
               return new MathOnlyObj(NamesRenderingDefinition.TR);
            case DispBoxCorner.ML:
               return new MathOnlyObj(NamesRenderingDefinition.ML);
            case DispBoxCorner.MM:
               return new MathOnlyObj(NamesRenderingDefinition.MM);
            case DispBoxCorner.MR:
               return new MathOnlyObj(NamesRenderingDefinition.MR);
            case DispBoxCorner.BL:
               return new MathOnlyObj(NamesRenderingDefinition.BL);
            case DispBoxCorner.BM:
               return new MathOnlyObj(NamesRenderingDefinition.BM);
            case DispBoxCorner.BR:
               return new MathOnlyObj(NamesRenderingDefinition.BR);
            case DispBoxCorner.CL:
               return new MathOnlyObj(NamesRenderingDefinition.CL);
            case DispBoxCorner.CR:
               return new MathOnlyObj(NamesRenderingDefinition.CR);
         }
         throw new NotImplementedException();
      }

      /// <summary>
      /// validates this display object
      /// </summary>
      internal abstract void Validate();

      /// <summary>
      /// creates a copy of this display object
      /// </summary>
      /// <returns>copy of this object</returns>
      public abstract MathDispObj CloneMe();

      /// <summary>
      /// converts this object to a rendering definition expression.  
      /// </summary>
      /// <returns>RenderingDef(definition) or null if nothing specified</returns>
      internal abstract MathOnlyObj ToExpression();
   }
}
