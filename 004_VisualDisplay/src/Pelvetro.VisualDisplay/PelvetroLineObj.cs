using Pelvetro.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// Draws a line.
	/// </summary>
	public class PelvetroLineObj : SymObj, ILine
    { public const int MinPelvetroSize = 2;

		/// <summary>
		/// These are signed extents including ScalesTo growth, and they are set only by
		/// CalculateSize. StartPoint and EndPoint read them, so both equal (X, Y) until the size
		/// has been calculated.
		/// </summary>
		protected double xLengthScaled = 0;
		protected double yLengthScaled = 0;

		public PelvetroLineObj() { }

		/// <summary>
		/// Create a PelvetroLineObj from a rendering expression
		/// </summary>
		/// <param name="renderingExpr"></param>
		/// <param name="classConverter"></param>
		/// <param name="parentObj"></param>
		public PelvetroLineObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
		{
			ParentObj = parentObj;

			// Parameters 1 and 2 are the horizontal and vertical lengths; a value that is not a
			// real number becomes 0.
			MathOnlyObj width = renderingExpr.Parameter(1);
			MathOnlyObj height = renderingExpr.Parameter(2);
			MathOnlyObj otherProps = renderingExpr.Parameter(3);

			styleSettings.Update(renderingExpr, classConverter!);
			XLength = MathCommon.GetReal(width).GetValueOrDefault();
			YLength = MathCommon.GetReal(height).GetValueOrDefault();

			// (X, Y) is the line's centre. With corner MM, placing it at half the lengths puts the
			// start point at the origin; XLength 10 and YLength -4 give X 5 and Y -2.
			X = this.xLength / 2;
			Y = this.yLength / 2;

			WhichCorner = DispBoxCorner.MM;
			LineType = LineTypes.Solid;
			ScalesTo = new ScaleObjList();

			// Applied last so that rendering properties override the Solid default.
			FromRenderingDefinitionProperties(otherProps);
		}

		public PelvetroLineObj(Point start, Point end)
		{
			// Lengths are signed end-minus-start. For (0,0) to (10,4), XLength is 10, YLength is 4
			// and the centre is (5,2).
			XLength = end.X - start.X;
			YLength = end.Y - start.Y;

			X = (start.X + end.X) / 2;
			Y = (start.Y + end.Y) / 2;

			WhichCorner = DispBoxCorner.MM;
			LineType = LineTypes.Solid;
		}

		public PelvetroLineObj(PelvetroLineObj pelvetroLineObj)
			: base(pelvetroLineObj)
		{
			XLength = pelvetroLineObj.XLength;
			YLength = pelvetroLineObj.YLength;
			Width = pelvetroLineObj.Width;
			LineType = pelvetroLineObj.LineType;
		}

		//***************************************************
		// Properties

		// Serialized
		private double xLength = 0;
		private double yLength = 0;

		/// <summary>
		/// Start point of the line, specified in device independent units.
		/// </summary>
		public Point StartPoint
		{ get
			{ return new Point((X - xLengthScaled / 2), (Y - yLengthScaled / 2));
			}
		}

		/// <summary>
		/// End point of the line, specified in device independent units.
		/// </summary>
		public Point EndPoint
		{ get
			{ return new Point((X + xLengthScaled / 2), (Y + yLengthScaled / 2));
			}
		}

		/// <summary>
		/// Width in pixels.
		/// </summary>
		public double Width { get; set; } = 1;

		/// <summary>
		/// Line type
		/// </summary>
		public LineTypes LineType { get; set; }

		/// <summary>
		/// Offset of straight line from the start point to the end point, specified in device independent units.
		/// Specify how [the rendered symbol] should be stretched to provide a specific horizontal length.
		/// </summary>
		public double XLength
		{ get
			{ return xLength;
			}
			// The value is stored rounded to three decimals, so 1.23456 becomes 1.235. The
			// comparison uses the unrounded value, so any differing value raises SizeChanged.
			set
			{ if ((xLength != value))
					{ xLength = Math.Round(value, 3);
					SizeChanged = true;
				}
			}
		}

		/// <summary>
		/// Specify how the rendered symbol [applies to Form use] should be stretched to provide a specific vertical length.
		/// </summary>
		public double YLength
		{ get
			{ return yLength;
			}
			set
			{ if ((yLength != value))
					{ yLength = Math.Round(value, 3);
					SizeChanged = true;
				}
			}
		}

		/// <summary>
		/// Length of line.
		/// </summary>
		public double LineLength
		{ get
			{ return Math.Sqrt(this.XLength * this.XLength + this.YLength * this.YLength);
			}
		}

		/// <summary>
		/// Angle of direction from start to end of line.
		/// Returns degrees rotation counterclockwise on screen from positive
		/// horizontal (X axis) within a Y-down coordinate system.
		/// For example, a Downwards-pointing arrow has a rotation
		/// angle of -90 degrees.
		/// </summary>
		public double LineAngle
		{ get
			{
				// This is 180/π, about 57.2958.
				const double RadiansToDegrees = 360 / (2 * Math.PI);
				// YLength is negated because screen Y points down. XLength 0 with YLength 10 gives
				// Atan2(-10, 0), which is -90 degrees.
				return Math.Atan2(-YLength, XLength) * RadiansToDegrees;
			}
		}

		//***************************************************
		// Member functions

		/// <summary>
		/// Convert drawing expression into properties.
		/// </summary>
		/// <param name="property"></param>
		internal override void FromRenderingDefinitionProperty(MathOnlyObj property)
		{
			if (property.NameID == NamesRenderingDefinition.LineType &&
				 property.ParameterCount == 1)
			{ LineType = NamesRenderingDefinition.ParseLineType(property.Parameter(1));
			}
			else if (property.NameID == NamesRenderingDefinition.LineWidth &&
						property.ParameterCount == 1)
			{ MathOnlyObj propVal = property.Parameter(1);
				// Only positive widths are taken, truncated to a whole number, so 2.7 becomes 2.
				// Zero, negative or missing values leave Width unchanged.
				if (propVal.Value != null && propVal.Value.Value > 0)
				{ this.Width = (int)propVal.Value.Value;
				}
			}

			// The base class still sees every property, including the ones handled above.
			base.FromRenderingDefinitionProperty(property);
		}

		public override void BuildREVisual()
		{ REVisualObject = new SymbolLineREVisual(this);
		}

		/// <summary>
		/// Copy this object and return it's copy. Provided to support changes to object without affecting original.
		/// </summary>
		/// <returns></returns>
		public override MathDispObj CloneMe()
		{ return new PelvetroLineObj(this);
		}

		/// <summary>
		/// Moves element to specified point with specified alignment.
		/// </summary>
		/// <param name="x">New horizontal position for element.</param>
		/// <param name="y">New vertical position for element.</param>
		/// <param name="corner">Corner to align with the specified position.</param>
		/// <returns></returns>
		public override bool Move(double x, double y, DispBoxCorner corner)
		{
			const double smallestMove = 0.00001; // movement below this amount is not reported as movement

			double oldX = X;
			double oldY = Y;

			// Shifts the centre so that the requested corner lands on (x, y). WhichCorner goes
			// back to MM because X and Y always hold the centre.
			X += (x - this.GetCornerX(corner));
			Y += (y - this.GetCornerY(corner));
			WhichCorner = DispBoxCorner.MM;

			return ((Math.Abs(X - oldX) > smallestMove) ||
						 (Math.Abs(Y - oldY) > smallestMove));
		}

		/// <summary>
		/// CL and CR use the left and right edges. Any corner not listed gives 0.
		/// </summary>
		public override double GetCornerX(DispBoxCorner corner)
		{
			double retVal = 0;
			switch (corner)
			{
				case DispBoxCorner.TL:
				case DispBoxCorner.ML:
				case DispBoxCorner.BL:
				case DispBoxCorner.CL:
					retVal = X - XSize / 2;
					break;
				case DispBoxCorner.TM:
				case DispBoxCorner.MM:
				case DispBoxCorner.BM:
					retVal = X;
					break;
				case DispBoxCorner.TR:
				case DispBoxCorner.MR:
				case DispBoxCorner.BR:
				case DispBoxCorner.CR:
					retVal = X + XSize / 2;
					break;
			}
			return retVal;
		}

		public override double GetCornerY(DispBoxCorner corner)
		{
			double retVal = 0;
			switch (corner)
			{
				case DispBoxCorner.TL:
				case DispBoxCorner.TM:
				case DispBoxCorner.TR:
					retVal = Y - YSize / 2;
					break;
				case DispBoxCorner.ML:
				case DispBoxCorner.MM:
				case DispBoxCorner.MR:
				case DispBoxCorner.CL:
				case DispBoxCorner.CR:
					retVal = Y;
					break;
				case DispBoxCorner.BL:
				case DispBoxCorner.BM:
				case DispBoxCorner.BR:
					retVal = Y + YSize / 2;
					break;
			}
			return retVal;
		}

		//******************************************************
		// Region: Size and Scaling

		public override void CalculateSize()
		{ if (SizeChanged)
			{ Size size = CalculateStandardSize();

				// ScalesTo must be sized before its MaxDifference is read.
				ScalesTo.CalculateSize();
				PelvetroSizeDifference scaleBase = ScalesTo.MaxDifference;

				XSize = size.Width + scaleBase.Width;
				YSize = size.Height + scaleBase.Height;

				// The scaled lengths keep the sign of XLength and YLength so that the endpoints
				// keep their direction. XLength -10 with width 10 and scale growth 2 gives -12.
				xLengthScaled = XLength < 0 ? - size.Width - scaleBase.Width : size.Width + scaleBase.Width;
				yLengthScaled = YLength < 0 ? - size.Height - scaleBase.Height : size.Height + scaleBase.Height;
				// The box is floored at max(Width, 2) so that a horizontal or vertical line still
				// has a usable extent. This is applied after the scaled lengths, so the endpoints
				// are not padded. A horizontal line of Width 1 gets YSize 2.
				double minSize = Math.Max(Width, PelvetroLineObj.MinPelvetroSize);
				XSize = Math.Max(minSize, this.XSize);
				YSize = Math.Max(minSize, this.YSize);

				THYSize = this.YSize / 2;

				foreach (IMathAdorner adorner in GetAdorners())
					adorner.InvalidateVisual();

				// Clearing Positioned forces layout to place the line again at its new size.
				Positioned = false;
				SizeChanged = false;
			}
		}

		/// <summary>
		/// Computes unscaled size of element.
		/// Reports the size of the shape of the element excluding ScalesTo annotations.
		/// </summary>
		/// <returns></returns>
		Size CalculateStandardSize()
		{
			// Example: XLength 10.4 with Scale 1.5 gives 15.6, which rounds to 16.
			float width = (float)(Math.Round(Math.Abs(XLength * Scale)));
			float height = (float)(Math.Round(Math.Abs(YLength * Scale)));

			// When scaled, symbols formed by lines appear can appear to be distorted
			// when pictorial symbols of the same size are applied and derived by scaling.
			// Hence rounding to integer screen devices.

			return new Size(width, height);
		}

		/// <summary>
		/// Returns list specifying drawn symbol properties of element. Used when building a rendering expression
		/// </summary>
		/// <returns></returns>
		protected override IEnumerable<MathOnlyObj> GetProperties()
		{ foreach(MathOnlyObj expr in base.GetProperties())
			{ yield return expr;
			}

			// This stays null for Solid and any unlisted type, so the default line type is never
			// written out.
			MathOnlyObj property = null!;
			switch (LineType)
			{ case LineTypes.DashDot:
					MathOnlyObj lineType1 = new MathOnlyObj(NamesRenderingDefinition.LineType);
					lineType1.Add(new MathOnlyObj(NamesRenderingDefinition.DashDot));
					property = lineType1;
					break;
				case LineTypes.DashDotDot:
					MathOnlyObj lineType = new MathOnlyObj(NamesRenderingDefinition.LineType);
					lineType.Add(new MathOnlyObj(NamesRenderingDefinition.DashDotDot));
					property = lineType;
					break;
				case LineTypes.Dot:
					MathOnlyObj lineType2 = new MathOnlyObj(NamesRenderingDefinition.LineType);
					lineType2.Add(new MathOnlyObj(NamesRenderingDefinition.Dot));
					property = lineType2;
					break;
				case LineTypes.Dash:
					MathOnlyObj lineType4 = new MathOnlyObj(NamesRenderingDefinition.LineType);
					lineType4.Add(new MathOnlyObj(NamesRenderingDefinition.Dash));
					property = lineType4;
					break;
				case LineTypes.Wavy:
					MathOnlyObj lineType5 = new MathOnlyObj(NamesRenderingDefinition.LineType);
					lineType5.Add(new MathOnlyObj(NamesRenderingDefinition.Wavy));
					property = lineType5;
					break;
			}
			if (property != null)
			 {
				yield return property;
			}

			// Colour is written only when it differs from the default active text colour.
			if (this.ForegroundColor != ResourceManager.GetDefaultColor(ColorLocation.TextActive))
			{ MathOnlyObj styleProperty = new MathOnlyObj(NamesStyleSheets.Color);
				styleProperty.Add(ResourceManager.ConvertColorToExpression(this.ForegroundColor));

				yield return styleProperty;
			}

			// A width of 1 is the default and is omitted.
			if (Width != 1)
			{ MathOnlyObj styleProperty = new MathOnlyObj(NamesRenderingDefinition.LineWidth);
				styleProperty.Add(MathCommon.NewNumber(Width));

				yield return styleProperty;
			}
		}

		/// <summary>
		/// Convert object properties and content into a rendering expression.
		/// </summary>
		/// <returns></returns>
		internal override MathOnlyObj ToExpression()
		{
			// Rounds to three decimals, the same precision the XLength and YLength setters keep.
			double xlength = Math.Round(XLength * 1000) / 1000;
			double ylength = Math.Round(YLength * 1000) / 1000;
            return NamesRenderingDefinition.BuildLine(MathCommon.NewReal(xlength),
				MathCommon.NewReal(ylength), this.ToProperties());
		}
	}
}
