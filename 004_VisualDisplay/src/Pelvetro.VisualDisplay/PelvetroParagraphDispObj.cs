/*
 * Lays out a paragraph that mixes text children with embedded parameter children, and maps caret
 * positions between characters and expression locations. The constructor builds the children from
 * a rendering expression, then flattens them into one display string. Each text child contributes
 * its text segments, and each parameter contributes a single "|" character. A
 * PelvetroTextFormatter wraps and measures that string. CalculateSize then builds the formatter
 * and moves every parameter onto the caret position of its "|" so that its baseline meets the
 * line's baseline. Every caret method counts a parameter as exactly one character, so the
 * character offsets used here and in the formatter must agree on that rule.
 */
using Pelvetro.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
	public class ParagraphDispObj : GroupDispBase, IHighlightTextSource, ITextSource
	{
		private PelvetroTextFormatter formatter;

		public bool PositionCaretAsText { get; private set; } = true;

		public int MaxWidth { get; private set; }
		public bool IsActive { get; private set; } = true;

		public string DisplayText { get; private set; }
		public int NumberOfLines {
			get {
				return formatter.NumberOfLines;
			}
		}

		public override double? Baseline
		{
			get { return formatter.Baseline; }
		}

		public ParagraphDispObj(MathOnlyObj renderingExpr, IClassConverter classConverter , PaintObj parentObj) : base()
		{
			ParentObj = parentObj;
			// SetMaxWidth runs before any child exists, so the width it reads depends only on this
			// object's position and margins.
			SetMaxWidth();
			MathOnlyObj children = renderingExpr.Parameter(1);
			MathOnlyObj textProperties = renderingExpr.Parameter(2);

			// A Components node holds several children, one per entry; any other node is treated
			// as the single child of the paragraph.
			if (children.NameID == NamesRenderingDefinition.Components)
			{
				foreach (MathOnlyObj child in children)
				{
					AddChild2List(BuildComponent(child, classConverter));
				}
			}
			else
			{
				AddChild2List(BuildComponent(children, classConverter));
			}

			FromRenderingDefinitionProperties(textProperties);
			styleSettings.Update(renderingExpr, classConverter);

			BuildFormatExpression(GetStyleProperties(null, textProperties));

			// When no style or class was supplied, a Class node holding an empty Parameters node
			// is installed, so StylesAndClasses is never null after construction.
			if (StylesAndClasses == null)
			{
				MathOnlyObj stylesAndClasses = new MathOnlyObj(NamesStyleSheets.Class);
				stylesAndClasses.Add(new MathOnlyObj(NamesStyleSheets.Parameters));
				StylesAndClasses = stylesAndClasses;
			}

			// DisplayText must exist before the formatter is created, because the formatter is
			// built over this object as its text source.
			DisplayText = BuildDisplayText();
			formatter = new PelvetroTextFormatter(this);
		}

		/// <summary>
		/// The copy constructor leaves the children to the base copy, then rebuilds the display
		/// text and creates a fresh formatter for the copy.
		/// </summary>
		public ParagraphDispObj(ParagraphDispObj paragraphDispObj) :  base(paragraphDispObj)
		{
			DisplayText = BuildDisplayText();
			formatter = new PelvetroTextFormatter(this);
		}

		/// <summary>
		/// The width is the space between AbsX and the effective right margin, with a floor of 200.
		/// For example, a margin of 650 with AbsX 100 gives 550, while a margin of 250 gives 150,
		/// which is raised to 200. SizeChanged is set only when the value actually changes.
		/// </summary>
		private void SetMaxWidth()
		{
			double margin = GetMargins().EffectiveMargin(AbsX, AlignmentType.Right);
			int width = (int)Math.Max(200, margin - AbsX);
			if (width != MaxWidth)
			{
				MaxWidth = width;
				SizeChanged = true;
			}
		}

		public override void Shutdown()
		{
			formatter = null;
			IsActive = false;
			base.Shutdown();
		}

		public override void CalculateSize()
		{
			if (SizeChanged)
			{
				CalculateChildSizes();
				PositionParameters();

				// Both dimensions are clamped to at least 1, so an empty paragraph still has a
				// nonzero box.
				double width = Math.Max(1, formatter.Width * Scale);
				double height = Math.Max(1, formatter.Height * Scale);
				defaultSize = new Size(width, height);
				XSize = defaultSize.Width;
				YSize = defaultSize.Height;
				THYSize = formatter.CenterLine * Scale;
				// Positioned is set here because PositionParameters has already placed every
				// child.
				Positioned = true;
				SizeChanged = false;
			}
		}

		private void PositionParameters()
		{
			// Baselines are seeded from neighbouring text before formatter.Build, so the parameter
			// sizes used by the build already carry a reference baseline.
			foreach(MathDispObj child in childList)
			{
				if(child is ParamDispObj param)
				{
					TextDispObj reference = GetReferenceText(param);
					if(reference != null)
					{
						param.SetBaseline(reference);
					}
				}
			}

			formatter.Build();
			foreach (MathDispObj child in childList)
			{
				if (child is ParamDispObj paramObj)
				{
					// CharacterPos is assigned while GetTextSegments is enumerated. It is the
					// offset of this parameter's "|" in the display text.
					Point position = formatter.GetCaretPosFromCharacter(paramObj.CharacterPos);
					int lineNum = formatter.LineNumber(paramObj.CharacterPos);
					PelvetroTextLine line = formatter.GetLine(lineNum);
					double baseline = position.Y;
					if (line != null)
					{
						if (paramObj.Baseline.HasValue)
						{
							// The parameter's own baseline is shifted to the line's baseline. For
							// example, with line.Baseline 14, a parameter baseline of 10 and
							// position.Y 30, the top edge goes to 34. Without a parameter
							// baseline, the top edge sits at the caret's Y.
							baseline = line.Baseline - paramObj.Baseline.Value + position.Y;
						}
					}

					 paramObj.Move(position.X, baseline, DispBoxCorner.TL);
				}
				child.Positioned = true;
			}
		}

		public override MathDispObj CloneMe()
		{
			return new ParagraphDispObj(this);
		}

		/// <summary>
		/// The expression is rebuilt as a Components list in child order, which is the form the
		/// first constructor reads back.
		/// </summary>
		internal override MathOnlyObj ToExpression()
		{
			MathOnlyObj components = new MathOnlyObj(NamesRenderingDefinition.Components);
			foreach (MathDispObj childObj in childList) components.Add(childObj.ToExpression());
			return NamesRenderingDefinition.BuildParagraph(components, ToProperties());
		}

		internal void Draw(DrawingContext dc, Point point)
		{
			formatter.Draw(dc, point);
		}

		internal override void Validate()
		{
			
		}

		public int LineNumber(int character)
		{
			return formatter.LineNumber(character);
		}

		public PelvetroTextLine GetLine(int lineNum)
		{
			return formatter.GetLine(lineNum);
		}

		/// <summary>
		/// Child i is paired with parameter i+1 of expr, because expression parameters are
		/// one-based. Afterwards the formatter is replaced from FormatterCache whether or not any
		/// child changed.
		/// </summary>
		public bool UpdateHighlight(MathOnlyObj expr)
		{
			bool updated = false;

			for (int i = 0; i < childList.Count; i++)
			{
				MathDispObj child = childList[i];
				MathOnlyObj parameter = expr.Parameter(i + 1);
				if(child is IHighlightTextSource highlightSource && parameter != null && highlightSource.UpdateHighlight(parameter))
				{
					updated = true;
				}
			}

			formatter = FormatterCache.Get(this);
			return updated;
		}

		/// <summary>
		/// The same flattening rule as GetTextSegments, but with no side effects. Only
		/// PelvetroTextSegment pieces add text, and each parameter adds exactly one "|".
		/// </summary>
		private string BuildDisplayText()
		{
			// Take all of the text fields, combine them to display
			// Replace all the parameter with '|'
			StringBuilder sb = new StringBuilder();
			foreach(MathDispObj child in childList)
			{
				if(child is TextDispObj textChild)
				{
					foreach(PelvetroParagraphSegment expr in textChild.GetTextSegments())
					{
						if(expr is PelvetroTextSegment segment)
						{
							sb.Append(segment.Text);
						}
					}
				}
				else if(child is ParamDispObj paramDisp)
				{
					sb.Append("|");
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// This is an iterator, so Start offsets and parameter CharacterPos values are set only as
		/// the caller enumerates. DisplayText is reassigned only if enumeration runs to the end.
		/// </summary>
		public IEnumerable<PelvetroParagraphSegment> GetTextSegments()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int startPos = 0;

			foreach (MathDispObj child in childList)
			{
				if(child is TextDispObj textChild)
				{
					foreach (PelvetroParagraphSegment expr in textChild.GetTextSegments())
					{
						if(expr is PelvetroTextSegment segment)
						{
							sb.Append(segment.Text);
						}

						// Start is assigned for every segment, including non-text ones, and the
						// running offset advances by each segment's Length.
						expr.Start = startPos;
						startPos += expr.Length;
						yield return expr;
					}
				}
				else if(child is ParamDispObj paramDisp)
				{
					PelvetroParagraphSegment expr = new PelvetroExpressionSegment(paramDisp) { Start = startPos };
					paramDisp.CharacterPos = startPos;

					sb.Append("|");
					startPos += expr.Length;
					yield return expr;
				}
			}
			DisplayText = sb.ToString();
		}

		/// <summary>
		/// Returns the nearest text child before the parameter. If there is none, it returns the
		/// first text child after it, and null if the paragraph has no text child. If the parameter
		/// is not a child, the last text child is returned.
		/// </summary>
		private TextDispObj GetReferenceText(ParamDispObj exprSegment )
		{
			bool found = false;
			TextDispObj referenceText = null;
			foreach (MathDispObj child in childList)
			{
				if (child is TextDispObj textChild)
				{
					referenceText = textChild;
					if (found)
					{
						break;
					}
				}
				else if (child == exprSegment)
				{
					found = true;
					if(referenceText != null)
					{
						break;
					}
				}
			}

			return referenceText;
		}

		public Point GetCaretPosFromCharacter(int caretCharacter)
		{
			// caretCharacter is the position of the caret prior to the character in the display
			Point point = formatter.GetCaretPosFromCharacter(caretCharacter);
			// The Y offset moves the caret from the paragraph line's baseline to the baseline of
			// the child line under that character.
			point.Y += GetCaretYOffset(caretCharacter);
			return point;
		}

		public int GetCaretPosition(Point position)
		{
			return formatter.GetCaretPosition(position);
		}

		/// <summary>
		/// Returns a paragraph-wide character index for the caret location in expr. An empty
		/// location uses TextPosition directly.
		/// </summary>
		public int GetCaretPosition(MathOnlyObj expr)
		{
			// Return the caret position prior to the current expression
			// So positioning the caret in a parameter, the caret position actually returned is the caret position before the '|' in the text.

			int caretChar = 0;

			HighlightMark mark = new HighlightMark(expr, MarkType.Caret, true);
			if (mark.ExprLocation != null)
			{
				if (mark.ExprLocation.Count == 0)
				{
					caretChar = mark.TextPosition;
				}
				else if (mark.ExprLocation.Count == 1)
				{
					int locIndex = mark.ExprLocation[0];
					int param;
					// Each parameter before the target adds the length of its text, or 1 if it is
					// not text. For example, with parameters "ab" and a non-text one, locIndex 2
					// and TextPosition 3, the result is 2 + 1 + 3 = 6.
					for (param = 0; param < locIndex; param++)
					{
						MathOnlyObj parameter = expr.Parameter(param + 1);
						string paramString = parameter.Properties.GetText();
						if(paramString != null)
						{
							caretChar += paramString.Length;
						}
						else
						{
							caretChar += "|".Length;
						}
					}
					if (param == locIndex)
					{
						caretChar += mark.TextPosition;
					}
				}
			}
			return caretChar;
		}

		/// <summary>
		/// This is the inverse of GetCaretPosition: it turns a character index into a caret mark. A
		/// negative index gives null.
		/// </summary>
		public HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos)
		{
			if(charPos < 0)
			{
				return null;
			}
			int characterCount = 0;
			if(expr.NameID == NamesText.Text)
			{ 
				string paramString = expr.Properties.GetText();
				if (paramString != null)
				{
					if(paramString.Length >= charPos)
					{
						return new HighlightMark(expr, new MathLocation(), charPos - characterCount, MarkType.Caret);						
					}
				}
			}
			else
			{
				MathLocation location = new MathLocation();
				// The first parameter whose cumulative end reaches charPos receives the mark, so a
				// position on a boundary belongs to the earlier parameter. With "abc" then a
				// non-text parameter, charPos 3 gives index 0 at offset 3, and charPos 4 gives
				// index 1 at offset 1. An index past the end returns null.
				for(int index = 0; index < expr.ParameterCount; index++)
				{ 
					MathOnlyObj parameter = expr.Parameter(index + 1);
					string paramString = parameter.Properties.GetText();
					if (paramString != null)
					{
						if(characterCount + paramString.Length >= charPos)
						{
							return new HighlightMark(expr, location.Add(index), charPos - characterCount, MarkType.Caret);
						}
						characterCount += paramString.Length;
					}
					else
					{
						if(characterCount + "|".Length >= charPos)
						{
							return new HighlightMark(expr, location.Add(index), charPos - characterCount, MarkType.Caret);
						}

						characterCount += "|".Length;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// This counts over the display children rather than the expression's parameters. Earlier
		/// text children add their DisplayText length and earlier parameters add 1. At the target,
		/// a text child adds TextPosition, while a parameter adds 1, which places the index just
		/// after its "|".
		/// </summary>
		public int GetCharacterPosition(MathOnlyObj expr)
		{
			int characterCount = 0;

			HighlightMark mark = new HighlightMark(expr, MarkType.Caret, true);
			if (mark.ExprLocation != null && mark.ExprLocation.Count == 1)
			{
				int locIndex = mark.ExprLocation[0];
				for (int index = 0; index <= locIndex && index < childList.Count; index++)
				{
					MathDispObj child = childList[index];
					if (index < locIndex)
					{
						if(child is TextDispObj textChild )
						{
							characterCount += textChild.DisplayText.Length;
						}
						else if(child is ParamDispObj)
						{
							characterCount++;
						}
					}
					else if(index == locIndex)
					{
						if(child is TextDispObj)
						{
							characterCount += mark.TextPosition;
						}
						else if(child is ParamDispObj)
						{
							characterCount++;
						}
					}
				}
			}
			return characterCount;
		}

		private double GetCaretYOffset(int charPos)
		{
			// Returns 0 when the character has no formatter line. When no child line is found,
			// childBaseline equals line.Baseline, so the offset is also 0.
			int lineNum = formatter.LineNumber(charPos);
			PelvetroTextLine line = formatter.GetLine(lineNum);
			PelvetroTextLine childLine = GetChildLine(charPos);
			if (line == null)
			{
				return 0;
			}

			double childBaseline = line.Baseline;
			if(childLine != null )
			{
				childBaseline = childLine.Baseline;
			}

			return line.Baseline - childBaseline;
		}
		public double GetCaretSize(int charPos)
		{
			PelvetroTextLine childLine = GetChildLine(charPos);
			if(childLine == null)
			{
				return 0;
			}

			return childLine.Height;
		}

		/// <summary>
		/// Walks the children with a running character count until it reaches the text child that
		/// spans charPos. It then asks that child for its own line at the local offset.
		/// </summary>
		private PelvetroTextLine GetChildLine(int charPos)
		{
			// Return the line that'll have a caret
			for (int charCount = 0, childIndex = 0; charCount <= charPos && childIndex < childList.Count; childIndex++)
			{
				MathDispObj mathDisp = childList[childIndex];
				if (mathDisp is ITextSource textSource)
				{
					// A character exactly at the end of a text child counts as inside that child,
					// not the next one.
					if(charCount + textSource.DisplayText.Length >= charPos)
					{
						int childLineIndex = textSource.LineNumber(charPos - charCount);
						if (childLineIndex >= 0)
						{
							return textSource.GetLine(childLineIndex);
						}
					}
					else
					{
						charCount += textSource.DisplayText.Length;
					}
				}
				else if (mathDisp is ParamDispObj)
				{
					charCount += "|".Length;
				}
			}
			return null;
		}

		/// <summary>
		/// The caret is enabled only when the location is a single step into a text child.
		/// Parameters and deeper locations return false.
		/// </summary>
		public bool IsCaretEnabled(MathOnlyObj expr)
		{
			HighlightMark mark = new HighlightMark(expr, MarkType.Caret, true);
			if (mark.ExprLocation != null && mark.ExprLocation.Count == 1)
			{
				int locIndex = mark.ExprLocation[0];
				if (locIndex < childList.Count)
				{
					MathDispObj child = childList[locIndex];
					if(child is TextDispObj)
					{
						return true;
					}

					return false;
				}
			}
			return false;
		}

		public void UpdateEditMode(EditType editMode)
		{
			PositionCaretAsText = editMode == EditType.Text;
		}

		/// <summary>
		/// Converts the expression's highlight location into a paragraph character index and back
		/// into a caret mark. It then replaces the highlight with a start and caret pair built from
		/// that mark.
		/// </summary>
		public void AdjustHighlightToTextMode(MathOnlyObj expr)
		{
			if (expr.NameID == NamesRegions.Paragraph)
			{
				int charPos = GetCharacterPosition(expr);
				HighlightMark newMark = BuildCaretMark(expr, charPos);
				HighlightMark markToApply = new HighlightMark(newMark, MarkType.Start);
				expr.ClearHighlight();
				expr.UpdateTextHighlight(markToApply, newMark, expr, null);
			}
		}

		/// <summary>
		/// Any parameter that is highlighted without a highlight property has that highlight
		/// replaced by property 1.
		/// </summary>
		public void AdjustHighlightToSegment(MathOnlyObj expr)
		{
			foreach (MathDispObj child in childList)
			{
				if (child is ParamDispObj paramDisp && paramDisp.MExpr.MathExpr.HasHighlight() && paramDisp.MExpr.MathExpr.GetHighlightProperty() == null)
				{
					paramDisp.MExpr.MathExpr.ClearHighlight();
					paramDisp.MExpr.MathExpr.SetHighlightProperty(1);
				}
			}
		}

		/// <summary>
		/// When the highlight rests on the paragraph itself or on a Text node, it is stored as the
		/// caret's character index on the paragraph, and the paragraph is returned. Any other
		/// highlighted node is returned unchanged.
		/// </summary>
		public MathOnlyObj AdjustHighlightToExpressionMode(MathOnlyObj expr)
		{
			MathOnlyObj propertyToMark = expr.FindHighlightProperty();
			if (propertyToMark != null)
			{
				if(propertyToMark == expr || propertyToMark.NameID == NamesText.Text)
				{
					
						int caretCharIndex = GetCaretPosition(expr);
						expr.ClearHighlight();
						expr.SetHighlightProperty(caretCharIndex);

				}
				else
				{
					return propertyToMark;
				}
			}
			return expr;
		}


		/// <summary>
		/// The location counts as a sub-expression only in text edit mode and only when it is
		/// exactly one level deep.
		/// </summary>
		public bool IsSubExpr(EditType editMode, MathOnlyObj expr)
		{
			if (editMode == EditType.Text)
			{
				HighlightMark mark = new HighlightMark(expr, MarkType.Caret, true);
				if (mark.ExprLocation != null && mark.ExprLocation.Count == 1)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Yields one location per child, made by appending the child's index to the given
		/// location.
		/// </summary>
		public IEnumerable<MathLocation> BuildTextLocations(MathLocation location)
		{
			for (int i = 0; i < childList.Count; i++)
			{
				yield return location.Add(i);
			}
		}

	}
}
