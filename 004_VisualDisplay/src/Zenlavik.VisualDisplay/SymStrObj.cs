/*
 * A display object that shows a string or symbol and serves as its own text source. Update reads
 * the text and properties from a rendering expression. A formatter from FormatterCache supplies
 * the baseline, line and caret data, the sizes and the drawing, and most members fetch it lazily.
 * CalculateDefaultSize records the unstretched size, after which CalculateSize stretches it by the
 * largest difference the ScalesTo links report. SymbolStringREVisual draws the result, and
 * Shutdown drops the formatter and property list and marks the object inactive.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
	public class SymStrObj : SymObj, ITextSource
	{
		public bool IsActive => isActive;

    public string DisplayText { get; private set; }
		/// <summary>
		/// True until Shutdown runs.
		/// </summary>
		private bool isActive = true;

		private TextPropertyList propertyList;
		private PelvetroTextFormatter formatter;
		/// <summary>
		/// Fetches the formatter on first use and keeps it.
		/// </summary>
		public override double? Baseline
    {
      get
      {
        if (formatter == null)
          formatter = FormatterCache.Get(this);

        return formatter.Baseline;
      }
    }
    public int NumberOfLines
    {
      get
      {
        if (formatter == null)
          formatter = FormatterCache.Get(this);
        return formatter.NumberOfLines;
      }
    }

		public SymStrObj()
		{
			propertyList = new TextPropertyList();
		}
		
		/// <summary>
		/// Copies the text and builds a new property list from the source's list; the base copy
		/// constructor handles the rest.
		/// </summary>
		public SymStrObj(SymStrObj symStrObj) : base (symStrObj)
		{
			DisplayText = symStrObj.DisplayText;
			propertyList = new TextPropertyList(symStrObj.propertyList);
		}

		public SymStrObj(string symbol)
		{
			DisplayText = symbol;
			StylesAndClasses = new MathOnlyObj(NamesStyleSheets.Symbols);
			propertyList = new TextPropertyList();
		}

		/// <summary>
		/// No property list is created here; Update creates it because newSymbol defaults to true.
		/// </summary>
		public SymStrObj(MathOnlyObj renderingExpr, IClassConverter classConverter, PaintObj parentObj)
		{
			ParentObj = parentObj;
			Update(renderingExpr, classConverter);
		}

		public override void Shutdown()
		{
			formatter = null;
			propertyList = null;
			isActive = false;
			base.Shutdown();
		}

		/// <summary>
		/// Parameter 1 of the rendering expression is the value to show and parameter 2 is its
		/// property list.
		/// </summary>
		public void Update(MathOnlyObj renderingExpr, IClassConverter classConverter, bool newSymbol = true)
		{
			MathOnlyObj value = renderingExpr.Parameter(1);
			MathOnlyObj properyListExpr = renderingExpr.Parameter(2);

			styleSettings.Update(renderingExpr, classConverter);

			// Numbers show their value string, text shows its text property, and anything else
			// shows the parameter's name. A missing value or property yields an empty string.
			if (value.NameID == NamesMath.Num)
      {
				DisplayText = value.Value != null ? value.Value.ValueString : string.Empty;
			}
			else if (value.NameID == NamesText.Text)
			{
				TextProperty textPropery = value.Properties.GetTextProperty();
				DisplayText = textPropery != null ? textPropery.Text : string.Empty;
			}
			else
			{
				DisplayText = renderingExpr.Parameter(1).Name;
			}

			// Passing false keeps the existing property list and scale links and only refreshes
			// the text and styles.
			if (newSymbol == true)
			{
				propertyList = new TextPropertyList();
				ScalesTo = new ScaleObjList();
				FromRenderingDefinitionProperties(properyListExpr);
			}
			BuildFormatExpression(GetStyleProperties(value, properyListExpr));

			// Without styles, the object defaults to the Symbols class.
			if (StylesAndClasses == null)
			{
				MathOnlyObj classSheets = new MathOnlyObj(NamesStyleSheets.Class);
				classSheets.Add(new MathOnlyObj(NamesStyleSheets.Symbols));
				StylesAndClasses = classSheets;
			}
			// Forces the next CalculateSize to recompute.
			SizeChanged = true;
		}

		public override void BuildREVisual()
		{
			REVisualObject = new SymbolStringREVisual(this);
		}

		internal override bool MatchesScale(ScaleTransform scale)
		{
			// The scales must be equal within 0.001 on each axis. With Scale 1 and XScale 1.2, a
			// ScaleX of 1.2005 matches but 1.202 does not.
			return (Math.Abs(scale.ScaleX - Scale * XScale) < 0.001 && Math.Abs(scale.ScaleY - Scale * YScale) < 0.001);
		}

    public override MathDispObj CloneMe()
    {
      return new SymStrObj(this);
    }
		/// <summary>
		/// The incoming scale is multiplied by RelativeScale, so 2 with a RelativeScale of 0.5
		/// passes 1 to the base.
		/// </summary>
		public override void SetScale(double scale)
		{
			base.SetScale(scale * RelativeScale);
		}
		/// <summary>
		/// Runs only while the flag is set. Sizes are clamped to at least 1, which keeps the
		/// divisions in CalculateSize away from zero, and THYSize is half the height.
		/// </summary>
		public override void CalculateDefaultSize()
		{
			if (calculateDefaultSize)
			{
				if (formatter == null)
					formatter = FormatterCache.Get(this);

				double width = Math.Max (1.0, formatter.Width * Scale);
				double height = Math.Max (1.0, formatter.Height * Scale );
				defaultSize = new Size(width, height);

				XSize = defaultSize.Width;
        YSize = defaultSize.Height;
        THYSize = defaultSize.Height / 2.0;

				calculateDefaultSize = false;
			}
		}

		public override void CalculateSize()
		{
			if (SizeChanged)
			{
				if (formatter == null)
					formatter = FormatterCache.Get(this);
		
				ScalesTo.CalculateSize();
				PelvetroSizeDifference maxDifference = ScalesTo.MaxDifference;

				// For example, a default size of 20x10 and a maximum difference of 10x0 give
				// 30x10, so XScale is 1.5 and YScale is 1.
				Size newSize = new Size(defaultSize.Width + maxDifference.Width, defaultSize.Height + maxDifference.Height);
				XScale = newSize.Width / defaultSize.Width;
				YScale = newSize.Height / defaultSize.Height;

				// NaN can only come from 0/0 here, which requires a zero default size.
				if (double.IsNaN(XScale) || double.IsNaN(YScale))
				{
					throw new Exception("Invalid Scale");
				}
				THYSize = Math.Max(1.0,formatter.CenterLine * Scale) * YScale;
				XSize = Math.Max(1.0, formatter.Width * Scale) * XScale;
				YSize = Math.Max(1.0, formatter.Height * Scale) * YScale;
				
				// Marks the object for repositioning, since its extents have changed.
				Positioned = false;
				SizeChanged = false;
			}
		}
		internal void Draw(DrawingContext dc, Point point)
		{
			if (formatter == null)
				formatter = FormatterCache.Get(this);
	
			formatter.Draw(dc, point);
		}
		/// <summary>
		/// Replaces the formatter unconditionally, while the other members reuse the one already
		/// held.
		/// </summary>
		public void UpdateFormatterRE()
		{
			formatter = FormatterCache.Get(this);
		}

		internal override MathOnlyObj ToExpression()
		{
			// The format is rebuilt from the current styles first, so the saved text carries them.
			BuildFormatExpression(ToStyles());
			return NamesRenderingDefinition.BuildSymbolString(MathCommon.BuildText(DisplayText, StylesAndClasses), ToProperties());
		}
		/// <summary>
		/// Color entries are dropped from the stored styles. A Color entry for ForegroundColor is
		/// appended only when it differs from the default active text color.
		/// </summary>
		IEnumerable<MathOnlyObj> ToStyles()
		{
			if (StylesAndClasses.NameID == NamesCode.List)
			{
				foreach (MathOnlyObj style in StylesAndClasses)
				{
					if ((style.NameID != NamesStyleSheets.Color))
					{
						yield return style;
					}
				}
			}
			else if (StylesAndClasses.NameID != NamesStyleSheets.Color)
			{
				yield return StylesAndClasses;
			}

			if (ForegroundColor != ResourceManager.GetDefaultColor(ColorLocation.TextActive))
			{
				MathOnlyObj colorExpr = new MathOnlyObj(NamesStyleSheets.Color);
				colorExpr.Add(ResourceManager.ConvertColorToExpression(ForegroundColor));
				yield return colorExpr;
			}
		}

		/// <summary>
		/// Unlike Baseline, these members use the formatter directly. It must therefore already
		/// have been fetched and not dropped by Shutdown.
		/// </summary>
		public int LineNumber(int caretPos)
		{
			return formatter.LineNumber(caretPos);
		}

		public PelvetroTextLine GetLine(int lineNum)
		{
			return formatter.GetLine(lineNum);
		}

		/// <summary>
		/// The whole text forms a single segment with this object's settings.
		/// </summary>
		public IEnumerable<PelvetroParagraphSegment> GetTextSegments()
		{
			yield return new PelvetroTextSegment(DisplayText, new TextSettingData(this));
		}

		public Point GetCaretPosFromCharacter(int caretCharacter)
		{
			return formatter.GetCaretPosFromCharacter(caretCharacter);
		}
	}
}
