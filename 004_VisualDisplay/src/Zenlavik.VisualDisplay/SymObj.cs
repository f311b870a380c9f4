/*
 * Base class for symbol display objects whose size can stretch to follow other objects. ScalesTo
 * holds those links; it is filled from rendering-definition properties and written back out as
 * ScalesTo1 expressions. XScale and YScale hold the resulting stretch and are multiplied by Scale
 * when the render scale is built. A pending size change in any link also counts as a size change
 * of this object.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
	public abstract class SymObj : TextDispBase
	{
		public ScaleObjList ScalesTo;

		public override bool SizeChanged
		{
			// The null-conditional comparison treats a null ScalesTo as unchanged.
			get => base.SizeChanged || ScalesTo?.IsSizeChanged == true;
			set => base.SizeChanged = value;
		}
		public double XScale = 1.0;
		public double YScale = 1.0;

		public SymObj()
		{
			ScalesTo = new ScaleObjList();
		}
		/// <summary>
		/// The copy starts with an empty link list; ScalesTo entries are not carried over.
		/// </summary>
		public SymObj (SymObj symObj) : base(symObj)
		{
			ScalesTo = new ScaleObjList();
		}

		public override void Clear()
		{
			ScalesTo.Clear();
			base.Clear();
		}

		public override void Shutdown()
		{
			ScalesTo.Clear();
			base.Shutdown();
		}

		internal override void Validate()
		{
			ScalesTo.Validate(this);
		}

    internal override ScaleTransform BuildScale()
    {
      // For example, XScale 1.5 with Scale 2 gives a horizontal scale of 3.
      return new ScaleTransform(XScale * Scale, YScale * Scale);
    }

    /// <summary>
    /// A missing expression or value gives index 0. The int cast drops fractions, so 2.9 becomes 2.
    /// </summary>
    static int GetScaleIndex(MathOnlyObj indexExpr)
    {
      int result = 0;
      if ((indexExpr != null) && (indexExpr.Value != null))
      {
        result = (int)indexExpr.Value.Value;
      }
      return result;
    }

    /// <summary>
    /// Parameter 1 is the direction and parameter 2 is the index of the object to follow.
    /// </summary>
    static SymScaleObj BuildScalesToObject(MathOnlyObj scaleProperty)
    {
      SymScaleObj scaleObj = new SymScaleObj();
      scaleObj.ScaleObjIndex = GetScaleIndex(scaleProperty.Parameter(2));
      scaleObj.Dir = GetScaleDirection(scaleProperty.Parameter(1));
      return scaleObj;
    }
    /// <summary>
    /// Adds parameter 3 as the base size; without a numeric value it stays null.
    /// </summary>
    static SymScaleObj BuildScalesTo1Object(MathOnlyObj scaleProperty)
    {
      SymScaleObj scaleObj = BuildScalesToObject(scaleProperty);
      MathOnlyObj numberObj = scaleProperty.Parameter(3);
      double? baseSize;
      baseSize = null;
      if ((numberObj != null) && (numberObj.Value != null))
      {
        baseSize = numberObj.Value.Value;
      }
      scaleObj.ScaleBaseSize = baseSize;
      return scaleObj;
    }
    /// <summary>
    /// Any name other than Horizontal or Vertical maps to None.
    /// </summary>
    static HorVerType GetScaleDirection(MathOnlyObj dirObj)
    {
      if (dirObj.NameID == NamesRenderingDefinition.Horizontal)
        return HorVerType.Horizontal;

      if (dirObj.NameID == NamesRenderingDefinition.Vertical)
        return HorVerType.Vertical;

      return HorVerType.None;
    }

    /// <summary>
    /// A ScalesTo with two parameters or a ScalesTo1 with three adds a link. A three-parameter
    /// ScalesTo1 is not passed on to the base.
    /// </summary>
    internal override void FromRenderingDefinitionProperty(MathOnlyObj property)
		{
			if ((property.NameID == NamesRenderingDefinition.ScalesTo) && (property.ParameterCount == 2))
			{
				ScalesTo.Add(BuildScalesToObject(property));
			}
			if ((property.NameID == NamesRenderingDefinition.ScalesTo1) && (property.ParameterCount == 3))
			{
				ScalesTo.Add(BuildScalesTo1Object(property));
			}
			else
			{
				base.FromRenderingDefinitionProperty(property);
			}
		}

		/// <summary>
		/// Base properties come first, then one ScalesTo1 expression per link, which
		/// FromRenderingDefinitionProperty reads back.
		/// </summary>
		protected override IEnumerable<MathOnlyObj> GetProperties()
		{
			foreach (MathOnlyObj p in base.GetProperties())
				yield return p;

			foreach (SymScaleObj scaleTo in ScalesTo)
				yield return scaleTo.ToExpression();
		}
	}
}
