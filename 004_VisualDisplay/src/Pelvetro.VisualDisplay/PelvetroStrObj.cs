using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// Represents a chunk of text used as a drawing object (not a string or document).
	/// </summary>
	public class PelvetroStrObj : PelvetroObj, ITextSource
	{
		// serialized
		public string? DisplayText { get; private set; }
		private TextPropertyList propertyList;

		// not serialized
		PelvetroTextFormatter? formatter = null;
		private bool isActive = true;

		public PelvetroStrObj()
		{ propertyList = new TextPropertyList();
		}

		public PelvetroStrObj(  PelvetroStrObj pelvetroStrObj) : base(pelvetroStrObj)
		{ DisplayText = pelvetroStrObj.DisplayText;
			propertyList = new TextPropertyList(pelvetroStrObj.propertyList);
		}

		public PelvetroStrObj(string symbol)
		{ DisplayText = symbol;
			StylesAndClasses = new MathOnlyObj(NamesStyleSheets.Symbols);
			propertyList = new TextPropertyList();
		}

		public PelvetroStrObj(MathOnlyObj renderingExpr, IClassConverter? classConverter, PaintObj parentObj)
		{ ParentObj = parentObj;
			Update(renderingExpr, classConverter, true);
		}

		public override void Shutdown()
		{ formatter = null;
			propertyList = null!;
			isActive = false;
			base.Shutdown();
		}

		public void Update(MathOnlyObj renderingExpr, IClassConverter? classConverter, bool newSymbol = true)
		{
			// Parameter 1 holds the text source and parameter 2 the style list.
			MathOnlyObj strExpr = renderingExpr.Parameter(1);
			MathOnlyObj styles = renderingExpr.Parameter(2);

			styleSettings.Update(renderingExpr, classConverter);

			if (strExpr.NameID == NamesMath.Num)
			{
				DisplayText = strExpr.Value == null ? string.Empty : strExpr.Value.ValueString;
			}
			else if( strExpr.NameID == NamesText.Text)
			{ TextProperty? textProperty = ((PropertyMember)strExpr).Properties.GetTextProperty();
				DisplayText = textProperty == null ? string.Empty : textProperty.Text;
			}
			else
			{ DisplayText = renderingExpr.Parameter(1).Name!;
			}

			// Replaces the property and scale lists before re-reading the styles. ScalesTo entries
			// are appended when parsed, so re-reading into the old list would duplicate them.
			if( newSymbol)
			{ propertyList = new TextPropertyList();
				this.ScalesTo = new ScaleObjList();
				FromRenderingDefinitionProperties(styles);
			}

			this.BuildFormatExpression(PaintObj.GetStyleProperties(strExpr, styles));

			// Falls back to the Symbols class when no styles or classes were given.
			if (StylesAndClasses == null)
			{ MathOnlyObj classExpr = new MathOnlyObj(NamesStyleSheets.Class);
				classExpr.Add(new MathOnlyObj(NamesStyleSheets.Symbols));
				StylesAndClasses = classExpr;
			}

			// Forces the next CalculateSize to re-measure with the new text and styles.
			SizeChanged = true;
		}

		/// <summary>
		/// Draws this element.
		/// </summary>
		public override void BuildREVisual()
		{ REVisualObject = new SymbolStringREVisual(this);
		}

		internal override bool MatchesScale(ScaleTransform scale)
		{ return Math.Abs(scale.ScaleX - Scale * XScale) < 0.001 && Math.Abs(scale.ScaleY - Scale * YScale) < 0.001;
		}

		public override MathDispObj CloneMe()
		{ return new PelvetroStrObj(this);
		}

		/// <summary>
		/// RelativeScale is applied on top of the scale passed in. For example, 2 with a
		/// RelativeScale of 0.5 stores 1.
		/// </summary>
		public override void SetScale(double scale)
		{ base.SetScale(scale * RelativeScale);
		}

		/// <summary>
		/// Measures the unstretched size once, until calculateDefaultSize is set again. Each
		/// dimension is floored at 1.
		/// </summary>
		public override void CalculateDefaultSize()
		{
			if (calculateDefaultSize)
			{ if (this.formatter == null)
				{ this.formatter = FormatterCache.Get(this);
				}

				double width = Math.Max(1, formatter.Width * Scale);
				double height = Math.Max(1, formatter.Height * Scale);

				defaultSize = new Size(width, height);
				XSize = defaultSize.Width;
				YSize = defaultSize.Height;
				THYSize = defaultSize.Height / 2;

				calculateDefaultSize = false;
			}
		}

		public override void CalculateSize()
		{
			// The unstretched size must exist before the stretch factors, which are ratios against
			// it. For example, a default width of 40 with a MaxDifference width of 20 gives an
			// XScale of 1.5.
			if (SizeChanged)
			{ CalculateDefaultSize();

				if (this.formatter == null)
				{ this.formatter = FormatterCache.Get(this);
				}

				this.ScalesTo.CalculateSize();
				PelvetroSizeDifference scaleBase = this.ScalesTo.MaxDifference;
				Size scaledSize = new Size(this.defaultSize.Width + scaleBase.Width,
						this.defaultSize.Height + scaleBase.Height);

				XScale = scaledSize.Width / defaultSize.Width;
				YScale = scaledSize.Height / defaultSize.Height;

				// YScale for symbol strings of size 0 will be NaN here, reset to 1
				if (double.IsNaN(XScale) || double.IsNaN(YScale))
				{ if (double.IsNaN(XScale))
					{ XScale = 1;
					}
					if( double.IsNaN(YScale))
					{ YScale = 1;
					}
				}


				// The formatter sizes are floored at 1 before the stretch is applied.
				THYSize = Math.Max(1, formatter.CenterLine * Scale) * YScale;
				XSize = Math.Max(1, formatter.Width * Scale) * XScale;
				YSize = Math.Max(1, formatter.Height * Scale) * YScale;

				// A size change invalidates the position, so layout runs again.
				Positioned = false;
				SizeChanged = false;
			}
		}

		internal void Draw(DrawingContext dc, Point point)
		{	if( formatter == null)
			{ formatter = FormatterCache.Get(this);
			}	
			formatter.Draw(dc, point);
		}

		/// <summary>
		/// Refetches from the cache even when a formatter is already held.
		/// </summary>
		public void UpdateFormatterRE()
		{
			this.formatter = FormatterCache.Get(this);
		}


		internal override MathOnlyObj ToExpression()
		{ BuildFormatExpression(this.ToStyles() );
			return NamesRenderingDefinition.BuildSymbolString(MathCommon.BuildText(this.DisplayText!, StylesAndClasses!),
					ToProperties());
		}

		/// <summary>
		/// Stored Color entries are dropped and a color is re-added only when it differs from the
		/// default active text color. This keeps the default out of the saved form and avoids
		/// writing two colors.
		/// </summary>
		IEnumerable<MathOnlyObj> ToStyles()
		{	if( StylesAndClasses!.NameID == NamesCode.List)
			{ foreach(MathOnlyObj expr in StylesAndClasses)
				{ if (expr.NameID != NamesStyleSheets.Color)
					{ yield return expr;
					}
				}
			}
			else if( StylesAndClasses!.NameID != NamesStyleSheets.Color)
			{ yield return StylesAndClasses;
			}

			if( this.ForegroundColor != ResourceManager.GetDefaultColor(ColorLocation.TextActive))
			{ MathOnlyObj colorExpr = new MathOnlyObj(NamesStyleSheets.Color);
				colorExpr.Add(ResourceManager.ConvertColorToExpression(ForegroundColor));
				yield return colorExpr;
			}
		}

		// ITextSource interface

		/// <summary>
		/// Gets line number where the specified character position appears.
		/// </summary>
		/// <param name="caretPos"></param>
		/// <returns></returns>
		public int LineNumber(int caretPos)
		{ return formatter!.LineNumber(caretPos);
		}

		/// <summary>
		/// Gets single line of text.
		/// </summary>
		/// <param name="lineNum"></param>
		/// <returns></returns>
		public PelvetroTextLine GetLine(int lineNum)
		{ return formatter!.GetLine(lineNum);
		}

		/// <summary>
		/// Gets collection of TextSegments for TextSource text.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<PelvetroParagraphSegment> GetTextSegments()
		{ yield return new PelvetroTextSegment(this.DisplayText!, new TextSettingData(this));
		}

		/// <summary>
		/// Gets the X,Y position (upper left corner) of the specified character.
		/// </summary>
		/// <param name="caretCharacter"></param>
		/// <returns></returns>
		public Point GetCaretPosFromCharacter(int caretCharacter)
		{
			return formatter!.GetCaretPosFromCharacter(caretCharacter);
		}

    public bool IsActive => isActive;

    /// <summary>
    /// The vertical position of the font baseline relative to the top of the first line.
    /// The standard font ascender line is typically the height of a capital &apos;X&apos;, and the
    /// standard font descender line is typically the bottom height of a lower-case &apos;j&apos;.
    /// </summary>
    /// <value>
    /// Null if no lines.
    /// </value>
    public override double? Baseline
    {
      get 
      {
        if (this.formatter == null)
        { this.formatter = FormatterCache.Get(this);
        }

        return this.formatter.Baseline;
      }
    }

		/// <summary>
		/// Number of lines of text.
		/// </summary>
		/// <value>
		/// 0 if no lines.
		/// </value>
		public int NumberOfLines
		{ get
			{
				if (this.formatter == null)
				{ this.formatter = FormatterCache.Get(this);
				}

				return this.formatter.NumberOfLines;
			}
		}
	}
}
