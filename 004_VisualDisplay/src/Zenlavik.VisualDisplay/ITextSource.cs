/*
 * A read-only source of display text with an absolute position, an optional baseline, a line count
 * and a maximum width. Lines are fetched by number, a character index is mapped to its line, and
 * paragraph segments can be enumerated.
 */
using System.Collections.Generic;

namespace Zenlavik.VisualDisplay
{
    public interface ITextSource
    {
        bool      IsActive { get; }
        double    AbsX { get; }
        double    AbsY { get; }
        string    DisplayText { get; }
        double?   Baseline { get; }
        int       NumberOfLines { get; }
        int       MaxWidth { get; }

        int LineNumber(int character);

        SymTextLine GetLine(int lineNum);
        IEnumerable<SymParagraphSegment> GetTextSegments();
    }
}
