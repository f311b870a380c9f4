/*
 * Moves the caret and selection inside one SymExpression's text in response to arrow, Home, End
 * and mouse input. When the display has a text source, each command works out a target character
 * position from it. It then calls Highlight, which puts the start mark and caret together, or
 * ShiftHighlight, which moves the caret while the existing start mark, or else the caret, stays as
 * the anchor. Without a text source only positions 0 and 1 are accepted, and the plain and shifted
 * left and right commands toggle between them. Word moves treat runs of word-break characters and
 * runs of other characters as separate words.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{

	/// <summary>
	/// contain the code to move the highlight.
	/// Done this way to make it easy to move the code into the Executable without a Bridge.
	/// </summary>
	public class TextHighlighter
	{
		private readonly SymExpression highlightExpr;
		public TextHighlighter(SymExpression highlightExpr)
		{
			this.highlightExpr = highlightExpr;
		}

		/// <summary>
		/// Read afresh through DisplayExpr on every use, so it is null until the expression has a
		/// text source.
		/// </summary>
		private IHighlightTextSource TextSource => highlightExpr.DisplayExpr.TextSource;
		/// <summary>
		/// Selects the run under the caret: word characters, or word-break characters if the caret
		/// is on one. The caret is clamped to the last character. A space, empty text or no source
		/// returns -1. For text "ab cd" with the caret at 3, the start stays at 3 because the space
		/// before it is a break, the end moves to 5, and 5 is returned.
		/// </summary>
		public int HighlightWord()
		{
			if (TextSource != null)
			{
				int cp = Math.Min(TextSource.GetCaretPosition(highlightExpr.MathExpr), TextSource.DisplayText.Length - 1);

				string text = TextSource.DisplayText;

				if (cp >= 0 && cp < text.Length)
				{
					char ch = text[cp];

					if (ch != ' ')
					{
						int pos, shiftPos;

						if (wordBreak.Contains(ch))
						{
							pos = MovePastWordBreakCharacters(text, cp, false);
							shiftPos = MovePastWordBreakCharacters(text, cp, true);
						}
						else
						{
							pos = MovePastWordCharacters(text, cp, false);
							shiftPos = MovePastWordCharacters(text, cp, true);
						}

						Highlight(pos);
						ShiftHighlight(shiftPos);
						return shiftPos;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Space is in the set, so a run of break characters also takes in spaces. In "a.. b", with
		/// the caret on the first dot, the selection covers ".. " from 1 to 4.
		/// </summary>
		private static readonly HashSet<char> wordBreak = new HashSet<char>()
		{
			' ',
			'.',
			',',
			'!',
			'(', ')',
			':', ';',
			'[', ']',
			'{', '}',
			'|', '*', '&', '^', '%', '#', '@'
		};

		/// <summary>
		/// Skips spaces, then one run of the current character's class, then trailing spaces. In
		/// "ab  cd", starting from 0 it returns 4, the start of "cd".
		/// </summary>
		private static int NextWord(string text, int charPos)
		{
			int cp = MovePastSpaces(text, charPos, true);
			if (cp < text.Length)
			{
				if (wordBreak.Contains(text[cp])) cp = MovePastWordBreakCharacters(text, cp, true);
				else cp = MovePastWordCharacters(text, cp, true);
				cp = MovePastSpaces(text, cp, true);
			}
			return Math.Min(cp, text.Length);
		}

		/// <summary>
		/// Chooses the class from the character before the position. In "ab  cd", starting from 4
		/// the spaces take it back to 2, then the word "ab" takes it to 0.
		/// </summary>
		private static int PreviousWord(string text, int charPos)
		{
			int cp = MovePastSpaces(text, charPos, false);
			if (cp > 0)
			{
				if (wordBreak.Contains(text[cp - 1])) cp = MovePastWordBreakCharacters(text, cp, false);
				else cp = MovePastWordCharacters(text, cp, false);
			}
			return Math.Max(0, cp);
		}

		/// <summary>
		/// Forward stops at the first non-space or at the text end. Backward tests the character
		/// before cp and stops at 0. The other two movers follow the same pattern.
		/// </summary>
		private static int MovePastSpaces(string text, int charPos, bool forward)
		{
			int cp = charPos;
			if (forward)
			{
				while (cp < text.Length && text[cp] == ' ') cp++;
			}
			else
			{
				while (cp > 0 && text[cp - 1] == ' ') cp--;
			}
			return cp;
		}

		private static int MovePastWordCharacters(string text, int charPos, bool forward)
		{
			int cp = charPos;
			if (forward)
			{
				while (cp < text.Length && !wordBreak.Contains(text[cp])) cp++;
			}
			else
			{
				while (cp > 0 && !wordBreak.Contains(text[cp - 1])) cp--;
			}
			return cp;
		}

		private static int MovePastWordBreakCharacters(string text, int charPos, bool forward)
		{
			int cp = charPos;
			if (forward)
			{
				while (cp < text.Length && wordBreak.Contains(text[cp])) cp++;
			}
			else
			{
				while (cp > 0 && wordBreak.Contains(text[cp - 1])) cp--;
			}
			return cp;
		}

		/// <summary>
		/// With no text source, the mark gets an empty location and the position exactly as given.
		/// </summary>
		public HighlightMark BuildCaretMark(int charPos)
		{
			if (TextSource == null)
			{
				return new HighlightMark(highlightExpr.MathExpr, new MathLocation(), charPos, MarkType.Caret);
			}
			return TextSource.BuildCaretMark(highlightExpr.MathExpr, charPos);
		}

		/// <summary>
		/// move the Caret to the given character position.
		/// </summary>
		public bool Highlight(int charPos)
		{
			MathOnlyObj expr = highlightExpr.MathExpr;
			if (TextSource != null)
			{
				if (charPos >= 0 && charPos <= TextSource.DisplayText.Length)
				{
					HighlightMark caret = TextSource.BuildCaretMark(expr, charPos);

					if (caret != null)     // now positioned as text
					{
						HighlightMark highlight = new HighlightMark(caret, MarkType.Start);

						highlightExpr.MathExpr.UpdateTextHighlight(highlight, caret, highlightExpr.MathExpr);

						highlightExpr.SetVisualHighlightChanged();

						return true;
					}
				}
			}
			else                // not yet positioned
			{
				// Without a text source only positions 0 and 1 exist.
				if (charPos == 0 || charPos == 1)
				{
					HighlightMark caret = new HighlightMark(expr, new MathLocation(), charPos, MarkType.Caret);
					HighlightMark highlight = new HighlightMark(caret, MarkType.Start);

					highlightExpr.MathExpr.UpdateTextHighlight(highlight, caret, highlightExpr.MathExpr);

					highlightExpr.SetVisualHighlightChanged();

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// shift the Caret to the given character position.
		/// </summary>
		public bool ShiftHighlight(int charPos)
		{
			MathOnlyObj expr = highlightExpr.MathExpr;
			if (TextSource != null)
			{
				if (charPos >= 0 && charPos <= TextSource.DisplayText.Length)
				{
					HighlightMark mark = TextSource.BuildCaretMark(expr, charPos);

					if (mark != null)
					{
						HighlightMark existingHighlight = HighlightMark.GetMark(expr, expr, MarkType.Start) ?? HighlightMark.GetMark(expr, expr, MarkType.Caret);

						if (existingHighlight == null) return false;

						highlightExpr.MathExpr.UpdateTextHighlight(existingHighlight, mark, highlightExpr.MathExpr);

						TextSource.UpdateHighlight(expr);

						highlightExpr.SetVisualHighlightChanged();
						return true;
					}
				}
			}
			return false;
		}

		public bool RightArrowNone()
		{
			if (TextSource != null)
			{
				if (TextSource.PositionCaretAsText)
				{
					int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
					cp++;
					return Highlight(cp);
				}
			}
			{
				// Reached when there is no text source or the caret is not positioned as text;
				// only a caret at 0 moves, to 1.
				if (highlightExpr.MathExpr.GetHighlightMark(MarkType.Caret).TextPosition == 0)
				{
					return Highlight(1);
				}
			}
			return false;
		}

		public bool LeftArrowNone()
		{
			if (TextSource != null)
			{
				if (TextSource.PositionCaretAsText)
				{
					int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
					cp--;
					return Highlight(cp);
				}
			}
			{
				// Mirrors the right arrow: only a caret at 1 moves, to 0.
				if (highlightExpr.MathExpr.GetHighlightMark(MarkType.Caret).TextPosition == 1)
				{
					return Highlight(0);
				}
			}
			return false;
		}

		public bool RightArrowShift()
		{
			if (TextSource != null)
			{
				if (TextSource.PositionCaretAsText)
				{
					int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
					cp++;
					return ShiftHighlight(cp);
				}
			}
			{
				MathOnlyObj expr = highlightExpr.MathExpr;
				HighlightMark caret = HighlightMark.GetMark(expr, expr, MarkType.Caret);
				// Only a caret at 0 moves. Its mark is set to 1 in place before the anchor is
				// looked up, and the highlight then spans from anchor to caret.
				if (caret != null && caret.TextPosition == 0)
				{
					caret.TextPosition = 1;      // shift to the "stub" position
					HighlightMark anchor = HighlightMark.GetMark(expr, expr, MarkType.Start) ?? HighlightMark.GetMark(expr, expr, MarkType.Caret);

					if (anchor == null) return false;

					highlightExpr.MathExpr.UpdateTextHighlight(anchor, caret, expr);
					highlightExpr.SetVisualHighlightChanged();
					return true;
				}
			}
			return false;
		}

		public bool LeftArrowShift()
		{
			if (TextSource != null)
			{
				if (TextSource.PositionCaretAsText)
				{
					int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
					cp--;
					return ShiftHighlight(cp);
				}
			}
			{
				MathOnlyObj expr = highlightExpr.MathExpr;
				HighlightMark caret = HighlightMark.GetMark(expr, expr, MarkType.Caret);

				if (caret != null && caret.TextPosition == 1)
				{
					caret.TextPosition = 0;      // shift to the "stub" position
					HighlightMark anchor = HighlightMark.GetMark(expr, expr, MarkType.Start) ?? HighlightMark.GetMark(expr, expr, MarkType.Caret);

					if (anchor == null) return false;

					highlightExpr.MathExpr.UpdateTextHighlight(anchor, caret, expr);
					highlightExpr.SetVisualHighlightChanged();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Moves by word only when the caret is before the end; the Ctrl variants have no non-text
		/// fallback.
		/// </summary>
		public bool RightArrowCtrl()
		{
			if (TextSource != null)
			{
				int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
				if (cp < TextSource.DisplayText.Length)
				{
					return Highlight(NextWord(TextSource.DisplayText, cp));
				}
			}
			return false;
		}

		public bool LeftArrowCtrl()
		{
			if (TextSource != null)
			{
				int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
				if (cp > 0)
				{
					return Highlight(PreviousWord(TextSource.DisplayText, cp));
				}
			}
			return false;
		}

		public bool RightArrowCtrlShift()
		{
			if (TextSource != null)
			{
				int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
				if (cp < TextSource.DisplayText.Length)
				{
					return ShiftHighlight(NextWord(TextSource.DisplayText, cp));
				}
			}
			return false;
		}

		public bool LeftArrowCtrlShift()
		{
			if (TextSource != null)
			{
				int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
				if (cp > 0)
				{
					return ShiftHighlight(PreviousWord(TextSource.DisplayText, cp));
				}
			}
			return false;
		}

		public bool UpArrowNone(double caretXPos)
		{
			if (TextSource != null)
			{
				// The line comes from the character position. The absolute caret x is made
				// relative to the source and paired with the previous line's baseline. A null
				// line, as above the first line, gives false.
				int caretPosition = TextSource.GetCharacterPosition(highlightExpr.MathExpr);
				int lineNumber = TextSource.LineNumber(caretPosition);
				lineNumber--;
				PelvetroTextLine line = TextSource.GetLine(lineNumber);
				if (line != null)
				{
					Point p = new Point(caretXPos - TextSource.AbsX, line.Y + line.Baseline);
					int position = TextSource.GetCaretPosition(p);
					return Highlight(position);
				}
			}
			return false;
		}

		public bool DownArrowNone(double caretXPos)
		{
			if (TextSource != null)
			{
				int caretPosition = TextSource.GetCharacterPosition(highlightExpr.MathExpr);
				int lineNumber = TextSource.LineNumber(caretPosition);
				lineNumber++;
				PelvetroTextLine line = TextSource.GetLine(lineNumber);
				if (line != null)
				{
					Point p = new Point(caretXPos - TextSource.AbsX, line.Y + line.Baseline);
					int position = TextSource.GetCaretPosition(p);
					return Highlight(position);
				}
			}
			return false;
		}

		public bool UpArrowShift(double caretXPos)
		{
			if (TextSource != null)
			{
				int caretPosition = TextSource.GetCharacterPosition(highlightExpr.MathExpr);
				int lineNumber = TextSource.LineNumber(caretPosition);
				// Guards with lineNumber > 0 instead of checking the line returned.
				if (lineNumber > 0)
				{
					lineNumber--;
					PelvetroTextLine line = TextSource.GetLine(lineNumber);
					Point p = new Point(caretXPos - TextSource.AbsX, line.Y + line.Baseline);
					int position = TextSource.GetCaretPosition(p);
					return ShiftHighlight(position);
				}
			}
			return false;
		}

		public bool DownArrowShift(double caretXPos)
		{
			if (TextSource != null)
			{
				int caretPosition = TextSource.GetCharacterPosition(highlightExpr.MathExpr);
				int lineNumber = TextSource.LineNumber(caretPosition);
				lineNumber++;
				if (TextSource.GetLine(lineNumber) is PelvetroTextLine line)
				{
					Point p = new Point(caretXPos - TextSource.AbsX, line.Y + line.Baseline);
					int position = TextSource.GetCaretPosition(p);
					return ShiftHighlight(position);
				}
			}
			return false;
		}

		public bool HomeNone()
		{
			if (TextSource != null)
			{
				int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
				int lineNumber = TextSource.LineNumber(cp);
				PelvetroTextLine line = TextSource.GetLine(lineNumber);
				if (line != null)
				{
					return Highlight(line.CPFirst);
				}
			}
			return false;
		}

		public bool EndNone()
		{
			if (TextSource != null)
			{
				int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
				int lineNumber = TextSource.LineNumber(cp);
				PelvetroTextLine line = TextSource.GetLine(lineNumber);
				if (line != null)
				{
					// Targets the last character of the line: with CPFirst 10 and Length 6, the
					// caret goes to 15.
					return Highlight(line.CPFirst + line.Length - 1);
				}
			}
			return false;
		}

		public bool HomeShift()
		{
			if (TextSource != null)
			{
				int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
				int lineNumber = TextSource.LineNumber(cp);
				PelvetroTextLine line = TextSource.GetLine(lineNumber);
				if (line != null)
				{
					return ShiftHighlight(line.CPFirst);
				}
			}
			return false;
		}

		public bool EndShift()
		{
			if (TextSource != null)
			{
				int cp = TextSource.GetCaretPosition(highlightExpr.MathExpr);
				int lineNumber = TextSource.LineNumber(cp);
				PelvetroTextLine line = TextSource.GetLine(lineNumber);
				if (line != null)
				{
					return ShiftHighlight(line.CPFirst + line.Length - 1);
				}
			}
			return false;
		}

		public bool MouseLeftUpNoneCaret(Point position)
		{
			if (TextSource != null)
			{
				// Converts the click point from absolute to text-source coordinates on both axes
				// before hit-testing it.
				Point p = new Point(position.X - TextSource.AbsX, position.Y - TextSource.AbsY);
				int charPos = TextSource.GetCaretPosition(p);

				return Highlight(charPos);
			}

			return false;
		}
	}
}
