using Pelvetro.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// Base class for editable text. Supports EditableStrObj and DocObj.
	/// </summary>
  public abstract class EditableTextDispBase : TextDispBase, IHighlightTextSource, ITextSource
	{
		protected PelvetroTextFormatter? formatter = null;
		protected TextPropertyList propertyList;

		public string? DisplayText { get; protected set; }

		public bool PositionCaretAsText { get; protected set; } = true;

		public EditableTextDispBase() : base()
		{ this.propertyList = new TextPropertyList();
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="original"></param>
		public EditableTextDispBase(EditableTextDispBase original)
				: base(original)
		{ DisplayText = original.DisplayText;
			this.propertyList = new TextPropertyList(original.propertyList);
		}

		public override void Shutdown()
		{ formatter = null;
			// After Shutdown the property list is null, so no member that uses it may be called.
			propertyList = null!;
			IsActive = false;
			base.Shutdown();
		}

		internal override void Validate()
		{
		}

		public override void CalculateSize()
		{ if (SizeChanged)
			{ if (this.formatter == null)
				{ this.formatter = FormatterCache.Get(this);
				}

				// The size never drops below 1 unit, so empty text with formatter width 0 still
				// gets width 1.
				double width = Math.Max(1, formatter.Width * Scale);
				double height = Math.Max(1, formatter.Height * Scale);

				defaultSize = new Size(width, height);
				XSize = defaultSize.Width;
				YSize = defaultSize.Height;

				// With no text, the centre line sits at half the clamped height, e.g. 0.5 for
				// height 1.
				if (formatter.Height < 0.001) // for EditText with no string, formatter.Height will be zero.
					THYSize = defaultSize.Height / 2;
				else
					THYSize = formatter.CenterLine * Scale;

				// The object is marked for repositioning, and further calls do nothing until
				// SizeChanged is set again.
				Positioned = false;
				SizeChanged = false;
			}
		}

		public override double GetCenterLine()
		{ return GetCornerY(DispBoxCorner.TL) + THYSize;
		}

		internal void Draw(DrawingContext dc, Point point)
		{	if( formatter == null)
			{ formatter = FormatterCache.Get(this);
			}	
			formatter.Draw(dc, point);
		}

		/// <summary>
		/// Updates highlight on visual object.
		/// Returns true if the highlight is changed from being shown or hidden.
		/// </summary>
		/// <param name="expr"></param>
		/// <returns></returns>
		public bool UpdateHighlight(MathOnlyObj expr)
		{ bool alreadyAppears = false;
			// Removing every existing highlight style first keeps at most one. A removal means a
			// highlight was showing before.
			if (propertyList.RemoveAll(nxt => nxt.Setting is HighlightStyleSetting) > 0)
			{ alreadyAppears = true;
			}
			HighlightProperty? hiliteRef = expr.GetHighlightProperty();
			if (hiliteRef != null)
			{ int textEnd = Math.Min(hiliteRef.HighlightEnd, DisplayText!.Length);
				propertyList.Add(new TextFormatProperty(new HighlightStyleSetting(), hiliteRef.HighlightStart, textEnd));
				alreadyAppears = true;
			}
			// The formatter is fetched again after the property list changes, so the new highlight
			// is rendered.
			formatter = FormatterCache.Get(this);
			return alreadyAppears;
		}

		// ITextHighlight

		/// <summary>
		/// Sequence of segments containing text rendered with styles.
		/// </summary>
		public IEnumerable<TextFormatProperty> Properties => propertyList.Items;

		public bool IsActive { get; private set; } = true;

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
		{ int segStart = 0;
			// The loop runs to Length inclusive so the last segment is emitted. Each segment runs
			// from segStart up to the next index where the active properties change, and empty
			// text yields one empty segment.
			for (int index = 0; index <= this.DisplayText!.Length; ++index)
			{ if (this.propertyList.HasChanged(index) || index == this.DisplayText.Length)
				{ TextSettingData segStyle = new TextSettingData(this, propertyList.ActiveProperties(segStart));
					yield return new PelvetroTextSegment(this.DisplayText.Substring(segStart, index - segStart), segStyle)
							{ Start = segStart
							};
					segStart = index;
				}
			}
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

		/// <summary>
		/// Gets insertion position that is nearest to point specified.
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		public int GetCaretPosition(Point position)
		{
			return formatter!.GetCaretPosition(position);
		}

		/// <summary>
		/// Returns position of expression relative to text source.
		/// </summary>
		/// <param name="expr"></param>
		/// <returns></returns>
		public int GetCharacterPosition(MathOnlyObj expr)
		{	HighlightMark? exprRef = expr.GetHighlightMark(MarkType.Caret);
			// Without a caret mark, the position is 0.
			if (exprRef == null)
			{return 0;
				}
			return exprRef.TextPosition;
		}

		/// <summary>
		/// Returns position of expression relative to text source.
		/// </summary>
		/// <param name="expr"></param>
		/// <returns></returns>
		public int GetCaretPosition(MathOnlyObj expr)
		{ HighlightMark hiliteRef = new HighlightMark(expr, MarkType.Caret, true);
			if (hiliteRef.ExprLocation == null || hiliteRef.ExprLocation.Count > 0)
			{ return 0;
			}
			return hiliteRef.TextPosition;
		}

		/// <summary>
		/// Returns height of caret at character position
		/// </summary>
		/// <param name="charPos"></param>
		/// <returns></returns>
		public double GetCaretSize(int charPos)
		{ int lineNum = formatter!.LineNumber(charPos);
			PelvetroTextLine? line = formatter.GetLine(lineNum);
			// When no line is found, the whole formatter height is used.
			return line == null ? formatter.Height : line.Height;
		}

		public int LineHeight => formatter == null || formatter.NumberOfLines <= 0 ? 0 : (int) formatter.Height / formatter.NumberOfLines;


		/// <summary>
		/// The vertical position of the font baseline relative to the top of the first line.
		/// The standard font ascender line is typically the height of a capital &apos;X&apos;, and the
		/// standard font descender line is typically the bottom height of a lower-case &apos;j&apos;.
		/// </summary>
		/// <value>
		/// Null if no lines.
		/// </value>
		public override double? Baseline => this.formatter == null || this.formatter.NumberOfLines <= 0
				? null
				: this.formatter.Baseline; 

		/// <summary>
		/// Returns true (default) if the caret is allowed on the specified expression.
    /// Used in conjunction with IHighlightTextSource methods and properties.
    /// </summary>
    /// <param name="expr"></param>
    /// <returns></returns>
    public virtual bool IsCaretEnabled(MathOnlyObj expr)
    {
      return expr.HasHighlightProperty();
		}

		/// <summary>
		/// Returns number of lines of text for the element.
		/// </summary>
		public int NumberOfLines => this.formatter == null ? 0 : this.formatter.NumberOfLines;

		public void AdjustHighlightToTextMode(MathOnlyObj expr)
		{ }

		public void AdjustHighlightToSegment(MathOnlyObj expr)
		{ }

		public MathOnlyObj AdjustHighlightToExpressionMode(MathOnlyObj expr)
		{	HighlightProperty? highlight = expr.GetHighlightProperty();
			if (highlight != null)
			{ if (highlight.MarkStart == MarkType.Caret)
					highlight.HighlightEnd = highlight.HighlightStart;
				else
					highlight.HighlightStart = highlight.HighlightEnd;
			}
			return expr;
		}

		public IEnumerable<MathLocation> BuildTextLocations(MathLocation location)
		{ yield return location;
		}

		/// <summary>
		/// Returns true if the parameter object is a sub expression of the location of the text source.
		/// </summary>
		/// <returns></returns>
		public bool IsSubExpr(EditType editMode, MathOnlyObj expr)
		{ return false;
		}

		public abstract HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos);

		public abstract void UpdateEditMode(EditType editmode);
	}
}
