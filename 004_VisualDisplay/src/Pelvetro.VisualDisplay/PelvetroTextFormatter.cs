/*
 * Lays out and measures text for display using the WPF TextFormatter. An ITextSource supplies
 * paragraph segments, either plain text runs or fixed-size embedded expression objects, and
 * PelvetroTextSource hands them to the formatter one run at a time. PelvetroTextFormatter.Build
 * breaks the runs into wrapped lines and records each line's first character and vertical offset,
 * plus the overall width, height, first-line baseline and center line. The stored lines are then
 * used for drawing and for converting between character indices and caret coordinates. Until Build
 * has filled the line list, those queries see no lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Shows one string as a single text segment that wraps at a fixed 768-unit width, and exposes
  /// the formatter's measurements scaled by Scale.
  /// </summary>
  public class DefaultSizeTextSource : PaintObj, ITextSource
  {
    public int MaxWidth { get; } = 768;
    public bool IsActive => true;
    public string DisplayText { get; }
    public double? Baseline => formatter.Baseline;
    public int NumberOfLines => formatter.NumberOfLines;
    private TextSettingData settings;
    private PelvetroTextFormatter formatter;

    /// <summary>
    /// CalculateSize reads the formatter's measurements, so it must run after the formatter has
    /// been obtained.
    /// </summary>
    public DefaultSizeTextSource(string textStr, TextSettingData settings)
    {
      DisplayText = textStr;
      this.settings = settings;
      formatter = FormatterCache.Get(this);
      CalculateSize();
    }

    public override bool CanCalculateSize()
    {
      return true;
    }

    public int LineNumber(int character)
    {
      return formatter.LineNumber(character);
    }

    public PelvetroTextLine GetLine(int lineNum)
    {
      return formatter.GetLine(lineNum);
    }

    public IEnumerable<PelvetroParagraphSegment> GetTextSegments()
    {
      yield return new PelvetroTextSegment(DisplayText, settings);
    }

    /// <summary>
    /// XSize and YSize are the formatter's width and height times Scale. THYSize is half the first
    /// line's height times Scale, so at Scale 2 a 20-high first line gives 20. Clearing SizeChanged
    /// marks the sizes as current.
    /// </summary>
    public override void CalculateSize()
    {
      var t = SymTimer.Start("DefaultSizeTextSource.CalculateSize");
      XSize = formatter.Width * Scale;
      YSize = formatter.Height * Scale;
      THYSize = formatter.CenterLine * Scale;
      SizeChanged = false;
      t.Stop();
    }
    
  }

  /// <summary>
  /// Wraps one formatted WPF TextLine with the index of its first character and its top offset from
  /// the start of the text block. Baseline and Height both include ExtraSpace.
  /// </summary>
  public class PelvetroTextLine
  {
    public double ExtraSpace { get; private set; }
    internal TextLine Line { get; private set; }
    public int CPFirst { get; private set; }
    public int Length => Line.Length;
    public double Baseline => Line.Baseline + ExtraSpace;
    public double Height => Line.TextHeight + ExtraSpace;
    public double Y { get; private set; }

    public PelvetroTextLine(int cpFirst, double yPos, TextLine line, bool firstLine)
    {
      CPFirst = cpFirst;
      Line = line;
      Y = yPos;
      ExtraSpace = firstLine ? 0 : 0;
    }
  }

  /// <summary>
  /// Turns an ITextSource into a list of wrapped lines and answers geometry queries against that
  /// list. One WPF TextFormatter is shared by every instance through a static field.
  /// </summary>
  public class PelvetroTextFormatter
  {
    public FormatterKey Key { get; }
    public double Width { get; private set; }
    public double Height { get; private set; }
    public double MaxWidth { get; private set; }
    public double CenterLine { get; private set; }
    public double Baseline { get; private set; }
    public int NumberOfLines => lines.Count;
    private ITextSource source;

    public static int UIThreadID = -1;

    private static TextFormatter formatter = null;
    private readonly List<PelvetroTextLine> lines = new List<PelvetroTextLine>();

    public PelvetroTextFormatter(ITextSource source)
    {
      Key = new FormatterKey(source);
      this.source = source;
    }

    /// <summary>
    /// Disposes and discards the previous lines before it rebuilds them. It creates the shared
    /// TextFormatter the first time there is text to format. Each pass formats one line starting at
    /// characterIndex and advances by that line's length, so lines tile the text with no gaps. Any
    /// exception leaves the size at zero, but lines already added stay in the list.
    /// </summary>
    public void Build()
    {
      try
      {
        lines.ForEach(l => l.Line.Dispose());
        lines.Clear();
        Height = 0;
        Width = 0;
        if (source.IsActive)
        {
          int characterIndex = 0;
          bool firstLine = true;
          double indent = 0;
          TextLineBreak lbreak = null;
          PelvetroTextSource theSource = new PelvetroTextSource(source);
          // The paragraph defaults come from the source's own settings when the source implements
          // ITextSettings, and from a default TextSettingData otherwise. Text runs still carry
          // their segments' own properties.
          ITextSettings dispObj = source as ITextSettings;
          var theProperties = new PelvetroTextParagraphProperties(
            new PelvetroTextRunProperties(dispObj != null ? new TextSettingData(dispObj) : new TextSettingData()), indent,
            firstLine);
          int totalLength = theSource.TotalLength;
          if (formatter == null && totalLength > 0)
            formatter = TextFormatter.Create();
          while (characterIndex < totalLength)
          {
            MaxWidth = source.MaxWidth;
            // The wrap width is capped at 9600 however wide the source allows.
            TextLine pLine = formatter.FormatLine(theSource, characterIndex, Math.Min(9600, MaxWidth), theProperties,
              lbreak);
            var cLine = new PelvetroTextLine(characterIndex, Height, pLine, firstLine);
            // CenterLine and Baseline describe the first line only.
            if (characterIndex == 0)
            {
              CenterLine = pLine.Height / 2.0;
              Baseline = pLine.Baseline;
            }

            // A line ending in a newline makes the next line the first of a new paragraph.
            firstLine = pLine.NewlineLength > 0;
            characterIndex += pLine.Length;
            lines.Add(cLine);
            Height += cLine.Height;
            // Width is the widest line including trailing whitespace, so trailing spaces count
            // toward the measured size.
            Width = Math.Max(Width, pLine.WidthIncludingTrailingWhitespace);
          }
        }
      }
      catch
      {
        Height = 0;
        Width = 0;
      }
    }

    /// <summary>
    /// Returns null rather than throwing when the index is out of range.
    /// </summary>
    public PelvetroTextLine GetLine(int lineNum)
    {
      if (lineNum < 0 || lineNum >= lines.Count)
        return null;
      return lines[lineNum];
    }

    /// <summary>
    /// Finds the line whose half-open range [CPFirst, CPFirst+Length) holds the position. With
    /// lines of length 5 and 4, position 7 gives 1 and position 9 matches no line, so it returns
    /// lines.Count, which is 2.
    /// </summary>
    public int LineNumber(int caretPos)
    {
      int lineNumber = 0;
      foreach (var item in lines)
      {
        if (caretPos >= item.CPFirst && item.CPFirst + item.Length > caretPos)
          return lineNumber;
        lineNumber++;
      }
      return lineNumber;
    }

    public void Draw(DrawingContext dc, Point position)
    {
      foreach (var line in lines)
        line.Line.Draw(dc, new Point(position.X, position.Y + line.Y + line.ExtraSpace), InvertAxes.None);
    }

    /// <summary>
    /// Walks the lines, subtracting each line's length from checkChar until it falls inside one.
    /// With lengths 5 and 4, character 7 skips the first line (checkChar becomes 2) and lands on
    /// the second. The X distance is asked for with the absolute index. Negative or past-the-end
    /// indices give (0,0).
    /// </summary>
    public Point GetCaretPosFromCharacter(int caretCharacter)
    {
      Point result = new Point(0, 0);
      if (caretCharacter >= 0)
      {
        CharacterHit ch = new CharacterHit(caretCharacter, 0);
        int checkChar = caretCharacter;
        foreach (PelvetroTextLine line in lines)
        {
          if (line.Length > checkChar)
          {
            result.X = line.Line.GetDistanceFromCharacterHit(ch);
            result.Y = line.Y + line.ExtraSpace;
            break;
          }
          checkChar -= line.Length;
        }
      }
      return result;
    }

    /// <summary>
    /// Maps a point to a caret index. A negative Y gives index 0. Otherwise the line whose vertical
    /// band holds Y is hit-tested at X. The small padding absorbs rounding in the summed heights. A
    /// point below every line snaps to the last character of the last line. Adding TrailingLength
    /// makes a hit on a character's trailing edge return the index after it.
    /// </summary>
    public int GetCaretPosition(Point position)
    {
      const double padding = 0.0001;
      CharacterHit hit = new CharacterHit();
      if (position.Y < 0)
        return hit.FirstCharacterIndex;
      double height = 0;
      bool found = false;
      foreach (var line in lines)
      {
        if (position.Y >= height && position.Y < height + line.Height + padding)
        {
          hit = line.Line.GetCharacterHitFromDistance(position.X);
          found = true;
          break;
        }
        height += line.Height;
        if (position.Y < height)
          break;
      }
      if (!found && lines.Count > 0)
      {
        var lastLine = lines.Last();
        hit = new CharacterHit(lastLine.CPFirst + lastLine.Length - 1, 0);
      }
      return hit.FirstCharacterIndex + hit.TrailingLength;
    }

    public override string ToString()
    {
      return (source != null && source.DisplayText != null) ? "PelvetroTextFormatter - " + source.DisplayText : "PelvetroTextFormatter - null";
    }
  }

  /// <summary>
  /// A span of the paragraph's character positions. Start is set by whoever builds the segment, and
  /// equality and hashing cover only Start and Length, with subclasses adding their own fields
  /// through IsSameAs.
  /// </summary>
  public abstract class PelvetroParagraphSegment
  {
    public int Start { get; set; }
    public int Length { get; }
    public PelvetroParagraphSegment(int length)
    {
      Length = length;
    }

    /// <summary>
    /// The range is half-open: Start 3 with Length 4 contains 3 through 6.
    /// </summary>
    public bool Contains(int index)
    {
      return Start <= index && index < Start + Length;
    }
    
    public abstract PelvetroTextRunProperties GetSettings();

    public override int GetHashCode()
    {
      return Start * 1071 + Length * 157123;
    }

    public override bool Equals(object obj)
    {
      var segment = obj as PelvetroParagraphSegment;
      return segment != null && IsSameAs(segment);
    }

    protected virtual bool IsSameAs(PelvetroParagraphSegment key)
    {
      if (Start != key.Start)
        return false;
      if (Length != key.Length)
        return false;
      return true;
    }
  }

  /// <summary>
  /// A run of plain text with its own formatting settings.
  /// </summary>
  public class PelvetroTextSegment : PelvetroParagraphSegment
  {
    public string Text { get; }

    private readonly TextSettingData settings;
    public PelvetroTextSegment(string text, TextSettingData settings)
      : base(text.Length)
    {
      Text = text;
      this.settings = settings;
    }

    public override PelvetroTextRunProperties GetSettings()
    {
      return new PelvetroTextRunProperties(settings);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode() + Text.GetHashCode() + settings.GetHashCode();
    }

    /// <summary>
    /// Besides position and length, the text and the settings must match. A segment of another
    /// subclass is never equal, even at the same span.
    /// </summary>
    protected override bool IsSameAs(PelvetroParagraphSegment key)
    {
      if (!base.IsSameAs(key))
        return false;
      var segment = key as PelvetroTextSegment;
      if (segment != null)
      {
        if (Text != segment.Text)
          return false;
        if (!settings.Equals(segment.settings))
          return false;
      }
      else return false;
      return true;
    }
  }

  /// <summary>
  /// Reserves one character position, the length of "|", for a ParamDispObj that is laid out as an
  /// embedded object of its own size.
  /// </summary>
  public class PelvetroExpressionSegment : PelvetroParagraphSegment
  {
    public const string DisplayText = "|";
    private readonly ParamDispObj dispObj;
    private readonly TextSettingData settings;

    public double Height => dispObj.YSize;

    public double Width => dispObj.XSize;

    /// <summary>
    /// When the object has no baseline, THYSize plus 7 is used instead.
    /// </summary>
    public double BaseLine => dispObj.Baseline ?? dispObj.THYSize + 7;

    /// <summary>
    /// Sizes are calculated here so the Width and Height read later are ready.
    /// </summary>
    public PelvetroExpressionSegment(ParamDispObj dispObj)
      : base(DisplayText.Length)
    {
      dispObj.CalculateSize();
      this.dispObj = dispObj;
      settings = new TextSettingData();
    }

    public override PelvetroTextRunProperties GetSettings()
    {
      return new PelvetroTextRunProperties(settings);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode() + ConvertToInt(Height) * 3491 + ConvertToInt(Width) * 521073 + settings.GetHashCode();
    }

    protected override bool IsSameAs(PelvetroParagraphSegment key)
    {
      if (!base.IsSameAs(key))
        return false;
      var segment = key as PelvetroExpressionSegment;
      if (segment != null)
      {
        if (ConvertToInt(Height) != ConvertToInt(segment.Height))
          return false;
        if (ConvertToInt(Width) != ConvertToInt(segment.Width))
          return false;
        if (!settings.Equals(segment.settings))
          return false;
      }
      else return false;
      return true;
    }

    /// <summary>
    /// Scales by 1000 and truncates, so sizes compare and hash to thousandths: 12.3456 becomes
    /// 12345. Equals and GetHashCode use the same conversion, so equal segments hash alike.
    /// </summary>
    private static int ConvertToInt(double value)
    {
      return (int) (value*1000);
    }
  }

  /// <summary>
  /// Presents an expression segment to the formatter as a fixed-size box. The metrics are captured
  /// once at construction and returned by every Format call, whatever width remains. Breaks are
  /// allowed on both sides, so wrapping may place the object at the start or end of a line.
  /// </summary>
  public class PelvetroTextEmbeddedObject : TextEmbeddedObject
  {
    private readonly PelvetroExpressionSegment exprSeg;
    private readonly TextEmbeddedObjectMetrics metrics;
    public override LineBreakCondition BreakBefore => LineBreakCondition.BreakPossible;
    public override LineBreakCondition BreakAfter => LineBreakCondition.BreakPossible;
    public override bool HasFixedSize => true;
    public override CharacterBufferReference CharacterBufferReference => new CharacterBufferReference();
    public override int Length => exprSeg.Length;
    public override TextRunProperties Properties => exprSeg.GetSettings();

    public PelvetroTextEmbeddedObject(PelvetroExpressionSegment exprSeg)
    {
      this.exprSeg = exprSeg;
      metrics = new TextEmbeddedObjectMetrics(exprSeg.Width, exprSeg.Height, exprSeg.BaseLine);
    }

    public override Rect ComputeBoundingBox(bool rightToLeft, bool sideways)
    {
      return new Rect(0, 0, 0, 0);
    }
    
    public override void Draw(DrawingContext drawingContext, Point origin, bool rightToLeft, bool sideways)
    {
      
    }

    public override TextEmbeddedObjectMetrics Format(double remainingParagraphWidth)
    {
      return metrics;
    }
  }

  /// <summary>
  /// Feeds segments to the TextFormatter by character index. TotalLength is the sum of segment
  /// lengths. Each segment keeps the Start its ITextSource gave it, because this constructor does
  /// not assign one.
  /// </summary>
  public class PelvetroTextSource : TextSource
  {
    public int TotalLength { get; private set; }
    private readonly List<PelvetroParagraphSegment> segments;

    public PelvetroTextSource(ITextSource textSource)
    {
      segments = textSource.GetTextSegments().ToList();
      TotalLength = segments.Count > 0 ? segments.Sum(item => item.Length) : 0;
    }

    /// <summary>
    /// Searches the segments in order for the one holding the index. An index inside no segment
    /// ends the paragraph, which stops formatting there.
    /// </summary>
    public override TextRun GetTextRun(int index)
    {
      if (index < 0)
        throw new ArgumentOutOfRangeException("index", "Value must be greater than or equal to 0.");
      PelvetroParagraphSegment paragraphSegment = segments.Find(s => s.Contains(index));
      if (paragraphSegment == null)
        return new TextEndOfParagraph(1);
      var segment = paragraphSegment as PelvetroTextSegment;
      if (segment != null)
      {
        int diff = index - segment.Start;
        // A line may begin mid-segment, so the run starts at the offset within the text: Start 0,
        // text "hello world" and index 6 give "world".
        return new TextCharacters((diff > 0 ? segment.Text.Substring(diff) : segment.Text), paragraphSegment.GetSettings());
      }
      var expressionSegment = paragraphSegment as PelvetroExpressionSegment;
      if (expressionSegment != null)
        return new PelvetroTextEmbeddedObject(expressionSegment);
      return new TextEndOfParagraph(1);
    }

    public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit)
    {
      throw new NotSupportedException();
    }

    public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex)
    {
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// Fixes every paragraph to left-to-right flow, left alignment and wrapping with no list markers.
  /// Only the default run properties, indent and first-line flag vary.
  /// </summary>
  public class PelvetroTextParagraphProperties : TextParagraphProperties
  {
    public PelvetroTextParagraphProperties(TextRunProperties defaultTextRunProperties, double indent, bool firstLine)
    {
      DefaultTextRunProperties = defaultTextRunProperties;
      Indent = indent;
      FirstLineInParagraph = firstLine;
    }

    public override double DefaultIncrementalTab
    {
      get
      {
        return base.DefaultIncrementalTab;
      }
    }

    public override TextRunProperties DefaultTextRunProperties { get; }

    public override bool FirstLineInParagraph { get; }

    public override FlowDirection FlowDirection
    {
      get
      {
        return FlowDirection.LeftToRight;
      }
    }

    public override double Indent { get; }

    public override double LineHeight { get; }

    public override double ParagraphIndent
    {
      get
      {
        return base.ParagraphIndent;
      }
    }

    public override TextAlignment TextAlignment
    {
      get
      {
        return TextAlignment.Left;
      }
    }

    public override TextMarkerProperties TextMarkerProperties
    {
      get
      {
        return null;
      }
    }

    public override TextWrapping TextWrapping
    {
      get
      {
        return TextWrapping.Wrap;
      }
    }
  }

  /// <summary>
  /// Maps an ITextSettings onto WPF run properties. The typeface and brushes are looked up through
  /// ResourceManager on each access rather than stored.
  /// </summary>
  public class PelvetroTextRunProperties : TextRunProperties
  {
    private readonly ITextSettings settings;

    public PelvetroTextRunProperties(ITextSettings settings)
    {
      this.settings = settings;
    }

    public override Typeface Typeface
    {
      get
      {
        return ResourceManager.GetTypeFace(settings.Font, settings.TextStyle, settings.Weight);
      }
    }

    /// <summary>
    /// Converts points to WPF device-independent pixels (1/96 inch): 12 pt becomes 16.
    /// </summary>
    public override double FontRenderingEmSize
    {
      get
      {
        return settings.PointSize * 4 / 3.0;
      }
    }

    public override Brush ForegroundBrush
    {
      get
      {
        return ResourceManager.GetBrush(settings.ForegroundColor);
      }
    }

    public override Brush BackgroundBrush
    {
      get
      {
        return ResourceManager.GetBrush(settings.BackgroundColor);
      }
    }

    public override double FontHintingEmSize
    {
      get
      {
        return FontRenderingEmSize;
      }
    }

    public override TextDecorationCollection TextDecorations
    {
      get
      {
        return new TextDecorationCollection();
      }
    }

    public override System.Globalization.CultureInfo CultureInfo
    {
      get
      {
        return System.Globalization.CultureInfo.CurrentCulture;
      }
    }

    public override TextEffectCollection TextEffects
    {
      get
      {
        return new TextEffectCollection();
      }
    }
  }

  /// <summary>
  /// Pairs a style setting with a Start and End position. Two instances are equal only when the
  /// positions and the setting all match, and the hash combines the same three values.
  /// </summary>
  public class TextFormatProperty
  {
    public StyleSettingBase Setting { get; private set; }
    public int Start { get; private set; }
    public int End { get; private set; }

    public TextFormatProperty(StyleSettingBase setting, int start, int end)
    {
      Setting = setting;
      Start = start;
      End = end;
    }

    public override bool Equals(object obj)
    {
      var key = obj as TextFormatProperty;
      if (key != null)
      {
        if (Start != key.Start)
          return false;
        if (End != key.End)
          return false;
        if (!Setting.Equals(key.Setting))
          return false;
        return true;
      }
      return false;
    }

    public override int GetHashCode()
    {
      return 113*Start + 1333*End + Setting.GetHashCode();
    }
  }
}
