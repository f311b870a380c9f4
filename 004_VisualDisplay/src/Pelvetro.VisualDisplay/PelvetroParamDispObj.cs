/*
 * Displays one parameter slot inside a rendering definition. It wraps a SymExpression whose math
 * starts as a placeholder name built from the parameter number. Size, scale, adorners, colors and
 * visuals are all forwarded to that inner expression. Its baseline comes from the inner display
 * when that display has one. Otherwise it uses a reference baseline taken from neighbouring text,
 * which must be set through SetBaseline after sizing. The IsCopy, IsText and Location flags are
 * read from rendering-definition properties, and IsCopy and IsText are written back when the
 * object is saved.
 */
using Pelvetro.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
	public class ParamDispObj : MathDispObj, IParamDisp
	{
		public int ParamIndex;
		public MathLocation ParamLoc;
		public SymExpression MExpr;
		public bool IsCopy;
		/// <summary>
		/// CharacterPos is the offset of this parameter's "|" in the owning paragraph's display
		/// text.
		/// </summary>
		public int CharacterPos;
		public bool IsText { get; set; }

		/// <summary>
		/// referenceBaseline stays null until SetBaseline runs with a reference that has a
		/// baseline.
		/// </summary>
		private double? referenceBaseline;
		public override double?	Baseline
		{
			get { return MExpr.DisplayExpr.Baseline.HasValue ? MExpr.DisplayExpr.Baseline : referenceBaseline; }
		}

		/// <summary>
		/// True only for a text parameter with no nested parameter that is itself text-highlighted.
		/// Each nested parameter is checked recursively.
		/// </summary>
		public bool IsTextHighlighted
		{
			get
			{
				if (!IsText)
				{
					return false;
				}

				foreach (ParamDispObj parameter in MExpr.DisplayExpr.Parameters)
				{
					if (parameter.IsTextHighlighted)
					{
						return false;
					}
				}

				return true;
			}
		}

		public ParamDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
		{
			ParentObj = parentObj;
			if (NamesRenderingDefinition.IsParameter(renderingExpr))
			{
				MathOnlyObj number = renderingExpr.Parameter(1);
				MathOnlyObj child = renderingExpr.Parameter(2);
				// ParamIndex stays 0 unless the first argument is a number with a value.
				if (number.NameID == NamesMath.Num && number.Value != null)
				{
					ParamIndex = (int)(number.Value.Value);
				}

				MExpr = new SymExpression(BuildRenderingParam(ParamIndex)) { ParentObj = this };
				FromRenderingDefinitionProperties(child);
				styleSettings.Update(renderingExpr, classConverter);
				BuildFormatExpression(GetStyleProperties(null, child));

				if (StylesAndClasses == null)
				{
					MathOnlyObj stylesAndClasses = new MathOnlyObj(NamesStyleSheets.Class);
					stylesAndClasses.Add(new MathOnlyObj(NamesStyleSheets.Parameters));
					StylesAndClasses = stylesAndClasses;
				}
			}
			else
			{
				// Any rendering expression that is not a parameter node is rejected.
				throw new Exception("Invalid expression");
			}
		}

		public ParamDispObj(MathOnlyObj expr, int paramIndex)
		{
			ParamIndex = paramIndex;
			MExpr = new SymExpression(expr) { ParentObj = this };
		}

		public ParamDispObj(ParamDispObj paramDispObj) : base(paramDispObj)
		{
			ParamIndex = paramDispObj.ParamIndex;
			if (paramDispObj.ParamLoc != null)
			{
				ParamLoc = new MathLocation(paramDispObj.ParamLoc);
			}
			// The inner math is copied into a new MathOnlyObj, so the copy does not share the
			// original expression object.
			MExpr = new SymExpression(new MathOnlyObj(paramDispObj.MExpr.MathExpr)) { ParentObj = this };
			IsCopy = paramDispObj.IsCopy;
			IsText = paramDispObj.IsText;

		}

		public SymExpression GetParameterAt(Point startPos, Point endPos)
		{
			if(InBox(startPos) && InBox(endPos) )
			{
				// Returns the innermost parameter covering both points, falling back to this one.
				// Null means the points are not both inside this box.
				return MExpr.DisplayExpr.GetParameterAt(startPos, endPos) ?? MExpr;
			}

			return null;
		}
		
		public override void Shutdown()
		{
			MExpr?.Shutdown();
			MExpr = null;
			base.Shutdown();
		}

		public override void UpdateParents(PaintObj parent)
		{
			base.UpdateParents(parent);
			MExpr.UpdateParents(this);
		}

		public override void ConnectREVisuals()
		{
			// The visual tree is rebuilt from scratch, with the inner display's visual as the only
			// child. Nothing happens until BuildREVisual has created the visual.
			if (REVisualObject != null)
			{
				REVisualObject.Disconnect();
				REVisualObject.Children.Clear();
				if (MExpr.DisplayExpr != null)
				{
					MExpr.DisplayExpr.ConnectREVisuals();
					REVisualObject.Children.Add(MExpr.DisplayExpr.REVisualObject);
				}
			}
		}

		public override void BuildREVisual()
		{
			REVisualObject = new ParamREVisual(this);
			MExpr.BuildREVisual();
		}


		/// <summary>
		/// Parameter numbers map to letters starting at 'a', so index 1 becomes "a" and index 3
		/// becomes "c". The name is registered as "Local".
		/// </summary>
		private static MathOnlyObj BuildRenderingParam(int paramIndex)
		{
			int paramChar = 'a';
			paramChar += paramIndex - 1;
			return new MathOnlyObj(MathCommon.NameList.RegisterName(new string((char)paramChar, 1), "Local"));
		}

		public override MathDispObj CloneMe()
		{
			return new ParamDispObj(this);
		}
		public override bool Move(double x, double y, DispBoxCorner corner)
		{
			return base.Move(x, y, corner);
		}

		public override double GetCenterLine()
		{
			return MExpr.DisplayExpr.GetCenterLine() + GetCornerY(DispBoxCorner.TL);
		}

		public override void SetScale(double scale)
		{
			// RelativeScale multiplies the incoming scale for both this object and its inner
			// expression.
			base.SetScale(scale * RelativeScale);
			MExpr?.SetScale(scale * RelativeScale);
		}

		public override void CalculateSize()
		{
			if (SizeChanged)
			{
				MExpr.CalculateSize();
				XSize = MExpr.XSize;
				YSize = MExpr.YSize;
				THYSize = MExpr.THYSize;
				// Sizing clears Positioned, so the owner has to place this parameter again;
				// ParagraphDispObj does so in PositionParameters.
				Positioned = false;
				SizeChanged = false;
			}
		}

		internal override void Validate()
		{
			MExpr.DisplayExpr?.Validate();
		}

		public override void CalculateDefaultSize()
		{
			if (calculateDefaultSize)
			{
				defaultSize = GetDefaultTextSourceSize();
				XSize = defaultSize.Width;
				YSize = defaultSize.Height;
				// With no inner size available, the default box puts its center line at half the
				// height.
				THYSize = defaultSize.Height / 2.0;

				calculateDefaultSize = false;
			}
		}
		
		public override bool Contains(PaintObj dispObject)
		{
			return MExpr == dispObject || MExpr.DisplayExpr.Contains(dispObject);
		}

		public override void AddAdorner(IMathAdorner adorner)
		{
			MExpr.DisplayExpr?.AddAdorner(adorner);
		}

		public override void ClearAdorners()
		{
			MExpr.DisplayExpr?.ClearAdorners();
		}

		public override void RemoveAdorner(IMathAdorner adorner)
		{
			MExpr.DisplayExpr?.RemoveAdorner(adorner);
		}

		public override IEnumerable<IMathAdorner> GetAdorners()
		{
			if(MExpr.DisplayExpr != null)
			{
				foreach (IMathAdorner adorner in MExpr.DisplayExpr.GetAdorners())
				{
					yield return adorner;
				}
			}
		}

		public override void SetColor(ColorLocation location, Color color)
		{
			base.SetColor(location, color);
			MExpr.DisplayExpr?.SetColor(location, color);
		}

		public override void ClearColor(ColorLocation location)
		{
			base.ClearColor(location);
			MExpr.DisplayExpr?.ClearColor(location);
		}

		internal override MathOnlyObj ToExpression()
		{
			return NamesRenderingDefinition.BuildParameter(MathCommon.NewNumber(ParamIndex), ToProperties());
		}

		protected override IEnumerable<MathOnlyObj> GetProperties()
		{
			foreach (MathOnlyObj property in base.GetProperties())
			{
				yield return property;
			}

			if (IsCopy)
			{
				yield return new MathOnlyObj(NamesRenderingDefinition.IsCopy);
			}

			if (IsText)
			{
				yield return new MathOnlyObj(NamesRenderingDefinition.IsText);
			}
		}

		internal override void FromRenderingDefinitionProperty(MathOnlyObj property)
		{
			if (property.NameID == NamesRenderingDefinition.IsCopy && property.ParameterCount == 0)
			{
				IsCopy = true;
			}
			else if (property.NameID == NamesRenderingDefinition.IsText && property.ParameterCount == 0)
			{
				IsText = true;
			}
			else if (property.NameID == NamesRenderingDefinition.Location && property.ParameterCount == 1)
			{
				ParamLoc = new MathLocation();
				ParamLoc.FromExpression(property.Parameter(1));
			}
			else
			{
				base.FromRenderingDefinitionProperty(property);
			}
		}

		public void MoveTextHighlight()
		{
			if(MExpr.MathExpr.HasHighlightProperty() && HasIsTextParameter())
			{
				MExpr.MathExpr.ClearHighlight();
			}
		}

		/// <summary>
		/// Searches nested parameters at any depth for one marked IsText.
		/// </summary>
		private bool HasIsTextParameter()
		{
			foreach(ParamDispObj paramDisp in MExpr.DisplayExpr.Parameters)
			{
				if(paramDisp.IsText || paramDisp.HasIsTextParameter())
				{
					return true;
				}
			}

			return false;
		}

		internal void SetBaseline(EditableTextDispBase referenceText)
		{
			// No reference baseline is taken while a size recalculation is pending, because YSize
			// would be stale.
			if (SizeChanged)
			{
				return;
			}

			if (referenceText.Baseline.HasValue)
			{
				// Centers this box on the reference text's line. For example, a reference baseline
				// of 12, YSize 30 and LineHeight 20 give 12 + 5 = 17.
				referenceBaseline =  referenceText.Baseline.Value + (YSize - referenceText.LineHeight) / 2; 
			}
		}
	}
}
