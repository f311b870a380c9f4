using System.Collections.Generic;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Contains text information and is used to build up lines of text.
  /// </summary>
  public interface ITextSource
  {
    /// <summary>
    /// Is this an already active text source
    /// </summary>
    bool IsActive { get; }

    /// <summary>
    /// Text location x value. This is used by text cursor as an offset to figure out where it should be.
    /// </summary>
    double AbsX { get; }

    /// <summary>
    /// Text location y value. This is used by text cursor as an offset to figure out where it should be.
    /// </summary>
    double AbsY { get; }

    /// <summary>
    /// Set of lines which will be displayed.
    /// </summary>
    string DisplayText { get; }

    /// <summary>
    /// Specific to text Sources. This is used to adjust the height of lines.
    /// </summary>
    double? Baseline { get; }

    /// <summary>
    /// The number of lines in the paragraph. Minimum value is 0 which indicates that no lines are available.
    /// </summary>
    int NumberOfLines { get; }

    /// <summary>
    /// Maximum width of lines in pixels.
    /// </summary>
    int MaxWidth { get; }

    /// <summary>
    /// Returns the zero based line number of the character provided.
    /// </summary>
    /// <param name="character"></param>
    /// <returns></returns>
    int LineNumber(int character);

    /// <summary>
    /// Returns the line based on the zero based index.
    /// </summary>
    /// <param name="lineNum"></param>
    /// <returns></returns>
    PelvetroTextLine GetLine(int lineNum);

    /// <summary>
    /// Returns a list of all the segments of characters which are used to construct the text visual.
    /// </summary>
    /// <returns></returns>
    IEnumerable<PelvetroParagraphSegment> GetTextSegments();
  }
}
