/*
 * Defines the base of displayed objects. Each has a position (X, Y) tied to one chosen corner of
 * its box, a size, style and class settings built from property expressions, colours taken from
 * its parents, adorners, and change flags that pass up the parent chain. PaintObj holds the
 * geometry and the XML round trip. VisualPaintObj adds a default text size measured once for all
 * instances. PositionedPaintObj adds alignment to the page margins, the highlight and rendering
 * contract, and a rule that a subclass sets RenderingChanged to false before any size calculation.
 * Absolute coordinates come from adding each parent's position up the chain, which stops at the
 * first ExpressionContainer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay {

public abstract class PaintObj : XMLRegistered {

public PaintObj ParentObj;

public override void FromXml(System.Xml.Linq.XElement xml) {
    base.FromXml(xml);
    // Invariant-culture parsing is tried first, since ToXml writes that format; only if it fails
    // does double.Parse try the current culture, and it throws if both fail. The attribute must be
    // present.
    X = double.TryParse(xml.Attribute("X").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double x) ? x : double.Parse(xml.Attribute("X").Value);
    Y = double.TryParse(xml.Attribute("Y").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double y) ? y : double.Parse(xml.Attribute("Y").Value);
    DispBoxCorner result;
    // An unknown corner name falls back to TL instead of throwing.
    WhichCorner = Enum.TryParse<DispBoxCorner>(xml.Attribute("WhichCorner").Value, out result) ? result : DispBoxCorner.TL;
    // Sizes are not stored in XML, so they start at zero and must be recalculated after loading.
    XSize = 0;
    YSize = 0;
    THYSize = 0;
}

public override System.Xml.Linq.XElement ToXml() {
    System.Xml.Linq.XElement x = base.ToXml();
    // "0.#####" keeps at most five decimals, so 1.234567 is written as "1.23457" and reloads
    // slightly rounded.
    x.Add(new System.Xml.Linq.XAttribute("X", X.ToString("0.#####", CultureInfo.InvariantCulture)));
    x.Add(new System.Xml.Linq.XAttribute("Y", Y.ToString("0.#####", CultureInfo.InvariantCulture)));
    x.Add(new System.Xml.Linq.XAttribute("WhichCorner", WhichCorner.ToString()));

    return x;
}

protected List<IMathAdorner> adorners = new List<IMathAdorner>();

public double Scale { get; private set; } = 1.0;

#region build format object

/// <summary>
/// Keys style items by NameID and class items by NameID, so a later item replaces an earlier one
/// with the same name. Class entries contribute their first parameter, and plain properties count
/// only when they have exactly one parameter. For Bold, Color(red), Color(blue) and Class(x), the
/// styles are {Bold, Color(blue)} and the classes {x}, giving List(List(Bold, Color(blue)),
/// Class(x)).
/// </summary>
protected virtual void BuildFormatExpression(IEnumerable<MathOnlyObj> styleProperties) {
    Dictionary<int, MathOnlyObj> styleList = new Dictionary<int, MathOnlyObj>();
    Dictionary<int, MathOnlyObj> classList = new Dictionary<int, MathOnlyObj>();
    foreach (MathOnlyObj styleProperty in styleProperties) {
        if (styleProperty.NameID == NamesCode.List) {
            foreach (MathOnlyObj listItem in styleProperty) {
                if (listItem.NameID == NamesStyleSheets.Class) {
                    // If the class parameter is itself a List, BuildStyleItem flattens it so each
                    // class is keyed separately.
                    BuildStyleItem(classList, listItem.Parameter(1));
                }
                else {
                    BuildStyleItem(styleList, listItem);
                }
            }
        }
        else if (styleProperty.ParameterCount == 1) {
            if (styleProperty.NameID == NamesStyleSheets.Class) {
                BuildStyleItem(classList, styleProperty.Parameter(1));
            }
            else {
                BuildStyleItem(styleList, styleProperty);
            }
        }
    }

    MathOnlyObj newStyleAndClasses = new MathOnlyObj(NamesCode.List);

    BuildFormatExpressionStyles(newStyleAndClasses, styleList.Values.ToList());

    BuildFormatExpressionClasses(newStyleAndClasses, classList.Values.ToList());

    // Empty results become null and a single entry is unwrapped, so StylesAndClasses is a List
    // only when both styles and classes exist.
    if (newStyleAndClasses.ParameterCount == 0) {
        newStyleAndClasses = null;
    }
    else if (newStyleAndClasses.ParameterCount == 1) {
        newStyleAndClasses = newStyleAndClasses.Parameter(1);
    }

    StylesAndClasses = newStyleAndClasses;

}

/// <summary>
/// Recursively flattens nested Lists. For a name already present, the later item overwrites the
/// stored one, so the last one wins.
/// </summary>
private static void BuildStyleItem(Dictionary<int, MathOnlyObj> itemList, MathOnlyObj item) {
    int NameID = item.NameID;

    if (NameID == NamesCode.List) {
        foreach (MathOnlyObj expr in item) {
            BuildStyleItem(itemList, expr);
        }
    }
    else if (!itemList.TryAdd(NameID, item)) {
        itemList[NameID] = item;
    }
}

/// <summary>
/// A single class gives Class(x); several give Class(List(x, y, ...)).
/// </summary>
private static void BuildFormatExpressionClasses(MathOnlyObj newStyleAndClasses, List<MathOnlyObj> classList) {
    if (classList.Count > 0) {
        MathOnlyObj newClasses = new MathOnlyObj(NamesStyleSheets.Class);
        MathOnlyObj classListExp = newClasses;
        if (classList.Count > 1) {
            classListExp = new MathOnlyObj(NamesCode.List);
            newClasses.Add(classListExp);
        }

        foreach (var item in classList) {
            classListExp.Add(item);
        }

        if (newClasses.ParameterCount > 0) {
            newStyleAndClasses.Add(newClasses);
        }
    }
}

/// <summary>
/// One style is added bare; two or more are wrapped in a single List.
/// </summary>
private static void BuildFormatExpressionStyles(MathOnlyObj newStyleAndClasses, List<MathOnlyObj> styleList) {
    if (styleList.Count > 0) {
        if (styleList.Count > 1) {
            MathOnlyObj styleListOnly = new MathOnlyObj(NamesCode.List);
            foreach (MathOnlyObj styleItem in styleList) {
                styleListOnly.Add(styleItem);
            }
            newStyleAndClasses.Add(styleListOnly);
        }
        else if (styleList.Count == 1) {
            newStyleAndClasses.Add(styleList[0]);
        }
    }
}

#endregion

#region style properties

/// <summary>
/// A lazy iterator, so the properties are read only when the caller enumerates. Style expressions
/// from the symbol's own property items come first, then those from the properties argument, which
/// may be a Properties container or a single expression. Null arguments are skipped.
/// </summary>
protected static IEnumerable<MathOnlyObj> GetStyleProperties(MathOnlyObj symbolExpr, MathOnlyObj properties) {
    if(symbolExpr != null) {
        foreach (IProperty propertyItem in symbolExpr.Properties.Items) {
            if (propertyItem is MathProperty math_property && MathCommon.IsStyleProperty(math_property.Expression)) {
                yield return math_property.Expression;
            }
        }
    }

    if (properties != null) {
        if (properties.NameID == NamesProperties.Properties) {
            foreach (MathOnlyObj property in properties) {
                if (MathCommon.IsStyleProperty(property)) {
                    yield return property;
                }
            }
        }
        else if (MathCommon.IsStyleProperty(properties)) {
            yield return properties;
        }
    }
}

/// <summary>
/// Returns the live list; GetAdorners returns a copy instead.
/// </summary>
public IEnumerable<IMathAdorner> Adorners {
    get {
        return adorners;
    }
}
#endregion

/// <summary>
/// ParentObj drives AbsX/AbsY, inherited foreground colour, margin lookup and the upward spread of
/// the change flags.
/// </summary>
public virtual void UpdateParents(PaintObj parent) {
    ParentObj = parent;
}

public int ID { get; set; }

public double X {
    get;
    protected set;
}

public double Y {
    get;
    protected set;
}

public double XSize { get; protected set; }

public double YSize { get; protected set; }

/// <summary>
/// Left edge in the nearest ExpressionContainer's space: the object's own top-left plus every
/// parent's absolute left, stopping when the parent is null or a container. A child with left 5
/// under a parent whose AbsX is 100 gives 105.
/// </summary>
public double AbsX {
    get {
        if (ParentObj != null && !(ParentObj is ExpressionContainer)) {

            var ancestor = ParentObj;
            return GetCornerX(DispBoxCorner.TL) + ancestor.AbsX;
        }

        return GetCornerX(DispBoxCorner.TL);
    }
}

public double AbsY {
    get {
        if (ParentObj != null && !(ParentObj is ExpressionContainer)) {

            var ancestor = ParentObj;
            return GetCornerY(DispBoxCorner.TL) + ancestor.AbsY;
        }

        return GetCornerY(DispBoxCorner.TL);
    }
}

/// <summary>
/// Looks for its own style colour first, then the parent's colour, and at the root falls back to
/// the default TextActive colour.
/// </summary>
public virtual Color ForegroundColor {
    get {
        if (styleSettings.ForegroundColor != null) {
            return styleSettings.ForegroundColor.Value;
        }
        if (ParentObj == null) {
            return ResourceManager.GetDefaultColor(ColorLocation.TextActive);
        }

        return ParentObj.ForegroundColor;
    }
}

/// <summary>
/// Unlike ForegroundColor, this is not taken from parents; an unset background always uses the
/// default.
/// </summary>
public Color BackgroundColor {
    get {
        if (styleSettings.BackgroundColor != null) {
            return styleSettings.BackgroundColor.Value;
        }

        return ResourceManager.GetDefaultColor(ColorLocation.UnhighlightedBackground);
    }
}

protected bool sizeChanged = true;

/// <summary>
/// Setting true marks every ancestor too, so a resize makes the whole chain re-layout; setting
/// false clears only this object.
/// </summary>
public virtual bool SizeChanged {
    get {
        return sizeChanged;
    }
    set {
        sizeChanged = value;

        if (ParentObj != null && value) {
            ParentObj.SizeChanged = true;
        }
    }
}

/// <summary>
/// Threshold in layout units below which Move and UpdatePosition treat a position as unchanged.
/// </summary>
protected static double minSizeChange = 0.01;

private static int nextID = 0;

private static readonly object nextIdLock = new Object();

/// <summary>
/// IDs come from a shared static counter under a lock, so objects built on different threads still
/// get distinct IDs.
/// </summary>
public PaintObj() {
    WhichCorner = DispBoxCorner.TL;

    XSize = 0.0;
    YSize = 0.0;

    lock (nextIdLock) {
        ID = nextID++;
    }
}

/// <summary>
/// Copies geometry, corner, styles and cloned adorners, but not ParentObj, Scale, THYSize, LoadID
/// or the position flag, and takes a fresh ID, so the copy starts unattached at scale 1.0.
/// </summary>
public PaintObj(PaintObj paintObj) {

    X = paintObj.X;
    Y = paintObj.Y;

    XSize = paintObj.XSize;
    YSize = paintObj.YSize;

    WhichCorner = paintObj.WhichCorner;

    if (paintObj.StylesAndClasses != null) {
        StylesAndClasses = new MathOnlyObj(paintObj.StylesAndClasses);
    }

    styleSettings = new DisplayStyles(paintObj.styleSettings);

    foreach (IMathAdorner adorner in paintObj.adorners) {
        adorners.Add(adorner.CloneMe());
    }

    lock (nextIdLock) {
        ID = nextID++;
    }
}

/// <summary>
/// Stays -1 unless PositionedPaintObj.FromXml finds an ID attribute; it keeps the saved ID apart
/// from the fresh runtime ID.
/// </summary>
public int LoadID = -1;

public virtual void Shutdown() {
    adorners.Clear();
}

public MathOnlyObj StylesAndClasses { get; protected set; }

public virtual PageMargins GetMargins() {
    if (ParentObj == null) {
        return ResourceManager.PageMargins;
    }

    return ParentObj.GetMargins();
}

/// <summary>
/// Resets geometry, colours and adorners, but leaves StylesAndClasses, ID, THYSize and the parent
/// link as they are.
/// </summary>
public virtual void Clear() {
    X = 0.0;
    Y = 0.0;
    XSize = 0.0;
    YSize = 0.0;
    WhichCorner = DispBoxCorner.TL;
    styleSettings = new DisplayStyles();

    adorners.Clear();
}

private bool positionChanged;

public bool PositionChanged {
    get {
        return positionChanged;
    }
}

/// <summary>
/// Like SizeChanged, true spreads to all ancestors while false clears only this object.
/// </summary>
public virtual void SetPositionChanged(bool changed) {
    positionChanged = changed;
    if (ParentObj != null & changed) {
        ParentObj.SetPositionChanged(changed);
    }
}

#region Display style settings

protected DisplayStyles styleSettings = new DisplayStyles();

#endregion

public DispBoxCorner WhichCorner;

/// <summary>
/// Distance from the top edge to the centre line, used by the CL and CR corners.
/// </summary>
public double THYSize;

/// <summary>
/// First finds the left edge from the anchor corner, then adds the requested corner's offset. With
/// WhichCorner TR, X 50 and XSize 20, the left edge is 30 and asking for MM gives 40.
/// </summary>
public virtual double GetCornerX(DispBoxCorner corner) {
    double result = 0.0;
    double left = 0.0;

    switch (WhichCorner) {
    case DispBoxCorner.TL:
    case DispBoxCorner.ML:
    case DispBoxCorner.BL:
    case DispBoxCorner.CL:
        left = X;
        break;
    case DispBoxCorner.TM:
    case DispBoxCorner.MM:
    case DispBoxCorner.BM:
        left = X - XSize / 2;
        break;
    case DispBoxCorner.TR:
    case DispBoxCorner.MR:
    case DispBoxCorner.BR:
    case DispBoxCorner.CR:
        left = X - XSize;
        break;
    }

    switch (corner) {
    case DispBoxCorner.TL:
    case DispBoxCorner.ML:
    case DispBoxCorner.BL:
    case DispBoxCorner.CL:
        result = left;
        break;
    case DispBoxCorner.TM:
    case DispBoxCorner.MM:
    case DispBoxCorner.BM:
        result = left + XSize / 2;
        break;
    case DispBoxCorner.TR:
    case DispBoxCorner.MR:
    case DispBoxCorner.BR:
    case DispBoxCorner.CR:
        result = left + XSize;
        break;
    }

    return result;
}

/// <summary>
/// Finds the top edge from the anchor corner, where CL/CR anchors sit THYSize below the top, then
/// offsets to the requested corner. With BL, Y 80 and YSize 30, the top is 50, MM gives 65, and CL
/// with THYSize 12 gives 62 through GetCenterLine.
/// </summary>
public virtual double GetCornerY(DispBoxCorner corner) {
    double top = 0.0;
    double result = 0.0;

    switch (WhichCorner) {
    case DispBoxCorner.TL:
    case DispBoxCorner.TM:
    case DispBoxCorner.TR:
        top = Y;
        break;
    case DispBoxCorner.ML:
    case DispBoxCorner.MM:
    case DispBoxCorner.MR:
        top = Y - YSize / 2;
        break;
    case DispBoxCorner.CL:
    case DispBoxCorner.CR:
        top = Y - THYSize;
        break;
    case DispBoxCorner.BL:
    case DispBoxCorner.BM:
    case DispBoxCorner.BR:
        top = Y - YSize;
        break;
    }

    switch (corner) {
    case DispBoxCorner.TL:
    case DispBoxCorner.TM:
    case DispBoxCorner.TR:
        result = top;
        break;
    case DispBoxCorner.ML:
    case DispBoxCorner.MM:
    case DispBoxCorner.MR:
        result = top + YSize / 2;
        break;
    case DispBoxCorner.CL:
    case DispBoxCorner.CR:
        result = GetCenterLine();
        break;
    case DispBoxCorner.BL:
    case DispBoxCorner.BM:
    case DispBoxCorner.BR:
        result = top + YSize;
        break;
    }

    return result;
}

public virtual double GetCenterLine() {
    return GetCornerY(DispBoxCorner.TL) + THYSize;
}

/// <summary>
/// Uses absolute coordinates, so InBox and InRect compare against positions in the container's
/// space.
/// </summary>
public Rect GetDispRect() {
    return new Rect(AbsX, AbsY, XSize, YSize);
}

public bool InBox(Point position) {
    return GetDispRect().Contains(position);
}

public bool InRect(Rect currentRect) {
    return currentRect.IntersectsWith(GetDispRect());
}

/// <summary>
/// Subtracts the offsets and sets no change flags, so a caller that needs a re-layout must mark it.
/// </summary>
public void OffsetPosition(double xOffset, double yOffset) {
    X -= xOffset;
    Y -= yOffset;
}

/// <summary>
/// Returns false and stores nothing when both shifts are within minSizeChange and the corner is the
/// same; X 10 to 10.005 is ignored.
/// </summary>
public virtual bool Move(double x, double y, DispBoxCorner corner) {
    if (Math.Abs(X - x) > minSizeChange ||
        Math.Abs(Y - y) > minSizeChange ||
        WhichCorner != corner) {
        X = x;
        Y = y;
        WhichCorner = corner;
        return true;
    }

    return false;
}

/// <summary>
/// A real move sets SizeChanged, which also marks every ancestor for re-layout.
/// </summary>
public virtual void LocateAt(double x, double y, DispBoxCorner corner) {
    if (Move(x, y, corner)) {
        SizeChanged = true;
    }
}

public virtual void MoveItTo(double XPos, double YPos, DispBoxCorner corner) {
    LocateAt(XPos, YPos, corner);
}

/// <summary>
/// The corner check relies on TL and CR being the lowest and highest corner values.
/// </summary>
public virtual bool IsValid() {
    return XSize > 0.0 && YSize > 0.0 && WhichCorner >= 0 && WhichCorner <= DispBoxCorner.CR;
}

public virtual bool Contains(PaintObj paintObj) {
    return (paintObj == this);
}

public abstract bool CanCalculateSize();

public abstract void CalculateSize();

/// <summary>
/// Exact comparison, so any change in scale, however small, marks the size as changed.
/// </summary>
public virtual void SetScale(double scale) {
    if (Scale != scale) {
        SizeChanged = true;
        Scale = scale;
    }
}

/// <summary>
/// Calling SetScale with the current Scale changes nothing, so CalculateSize runs only when
/// SizeChanged is already set; this method does not clear the flag.
/// </summary>
public void UpdateSize() {
    SetScale(Scale);

    if (SizeChanged) {
        CalculateSize();
    }
}

/// <summary>
/// Sends each property of a Properties container, or a lone property, to the virtual hook, which
/// does nothing in the base class.
/// </summary>
protected void FromRenderingDefinitionProperties(MathOnlyObj properties) {
    if (properties != null) {
        if (properties.NameID == NamesProperties.Properties) {
            foreach (MathOnlyObj property in properties) {
                FromRenderingDefinitionProperty(property);
            }
        }
        else {
            FromRenderingDefinitionProperty(properties);
        }
    }
}

internal virtual void FromRenderingDefinitionProperty(MathOnlyObj property) {
}

public virtual void AddAdorner(IMathAdorner adorner) {
    adorners.Add(adorner);
}

/// <summary>
/// Removing an adorner that is not present throws; a successful removal marks the size as changed,
/// which adding and clearing do not.
/// </summary>
public virtual void RemoveAdorner(IMathAdorner adorner) {
    if (!adorners.Remove(adorner)) {
        throw new ApplicationException("Invalid remove");
    }

    SizeChanged = true;
}

public virtual void ClearAdorners() {
    if (adorners.Count > 0) {
        adorners.Clear();
    }
}

public virtual IEnumerable<IMathAdorner> GetAdorners() {
    return adorners.ToList();
}

#region colors

/// <summary>
/// Stores an override only when the effective colour differs, so setting a colour equal to the
/// default leaves none.
/// </summary>
public virtual void SetColor(ColorLocation location, Color color) {
    if (GetColor(location) != color) {
        styleSettings.SetColor(location, color);
    }
}

public virtual Color GetColor(ColorLocation location) {
    if (styleSettings.GetColor(location) is Color color) {
        return color;
    }
    else {
        return ResourceManager.GetDefaultColor(location);
    }
}

public virtual void ClearColor(ColorLocation location) {
    styleSettings.ClearColor(location);
}

#endregion
}

/// <summary>
/// Extends PaintObj with a default text size, taken from one shared source that measures "b" with
/// default text settings and is built once in the static constructor.
/// </summary>
public abstract class VisualPaintObj : PaintObj {

    public VisualPaintObj() : base() { }

    public VisualPaintObj(VisualPaintObj paintObj) : base(paintObj) { }

    public virtual bool PositionAdorners { get; set; }

    public static double DefaultBaseline {
        get { return defaultTextSource.Baseline.Value; }
    }

    public static double DefaultTextSize { get { return defaultTextSource.YSize; } }
    private static readonly DefaultSizeTextSource defaultTextSource;

    public REVisualBase REVisualObject;

    /// <summary>
    /// The default text box multiplied by this object's Scale.
    /// </summary>
    protected Size GetDefaultTextSourceSize() {
        return new Size(defaultTextSource.XSize * Scale, defaultTextSource.YSize * Scale);
    }

    public virtual void BuildREVisual() { }

    /// <summary>
    /// The base only disconnects any existing visual; subclasses connect the new ones.
    /// </summary>
    public virtual void ConnectREVisuals() {
        REVisualObject?.Disconnect();
    }

    public override bool CanCalculateSize() {
        return true;
    }


    static VisualPaintObj() {
        defaultTextSource = new DefaultSizeTextSource("b", new TextSettingData());
    }
}

/// <summary>
/// Adds the page-level layer: owning document, alignment to the margins, hit testing, and highlight
/// and rendering operations.
/// </summary>
public abstract class PositionedPaintObj : VisualPaintObj {
    public PositionedPaintObj() : base() { }

    public PositionedPaintObj(VisualPaintObj paintObj) : base(paintObj) { }

    public abstract IEnumerable<ViewModelVisual> Visuals {
        get;
    }

    public IDocument Owner { get; set; }

    private const string idXmlElementName = "ID";

    private const string marginAlignmentXMLName = "MarginAlignment";

    public AlignmentType MarginAlignment { get; set; }

    public abstract void BuildVisuals();

    public abstract PositionedPaintObj GetContentAt(Point clickPoint);

    public abstract Point GetNearestPointInExpr(Point point);

    public abstract bool ContainsChild(PositionedPaintObj child);

    public abstract PositionedPaintObj GetMarkedChild(MarkType whichMark);

    protected bool renderingChanged = true;

    public virtual bool RenderingChanged {
        get {
            return renderingChanged;
        }
    }

    public virtual void SetRenderingChanged(bool changed) {
        renderingChanged = changed;
    }

    public abstract void RenderVisuals(RenderType renderingState);

    public abstract void UpdateHighlightDisplay(EditType editMode);

    public abstract void SetVisualChanged();

    public abstract void SetVisualHighlightChanged();

    public virtual bool HasHighlight() {
        return false;
    }

    public abstract void ClearHighlight();

    public abstract void SetHighlight(bool highlight);

    public abstract bool IsHighlighted();

    public abstract void UpdateTextHighlight(HighlightContainerMark firstMark, HighlightContainerMark lastMark);

    public abstract PositionedPaintObj AdjustHighlightToEditMode(EditType newEditMode);

    /// <summary>
    /// Margins come from the parent chain first, then the owning document's module settings, and
    /// lastly the global defaults.
    /// </summary>
    public override PageMargins GetMargins() {

        if (ParentObj != null) {
            return ParentObj.GetMargins();
        }
        else if (Owner != null) {
            return Owner.ModuleSettings.GetMargins();
        }

        return ResourceManager.PageMargins;
    }

    /// <summary>
    /// Starts from the object's own absolute top-left, or the place a container parent assigns it,
    /// then may replace X with a margin alignment. Center uses (Left + PageRight − XSize) / 2, so
    /// Left 20, PageRight 620 and XSize 100 give 270, leaving 250 on each side. The object moves,
    /// with a TL anchor, only if beyond the threshold, and the position flag is cleared either way.
    /// </summary>
    public virtual void UpdatePosition() {

        Point absPoint = new Point(AbsX, AbsY);

        if (ParentObj is ExpressionContainer parent) {
            absPoint = parent.GetPosition(this);
        }

        PageMargins margins = GetMargins();

        switch (MarginAlignment) {
        case AlignmentType.Left:
            absPoint.X = margins.Left;
            break;
        case AlignmentType.Right:
            absPoint.X = margins.PageRight - XSize;
            break;
        case AlignmentType.Center:
            absPoint.X = (margins.Left + margins.PageRight - XSize) / 2;
            break;
        }

        if (Math.Abs(absPoint.X - AbsX) > minSizeChange || Math.Abs(absPoint.Y - AbsY) > minSizeChange) {
            LocateAt(absPoint.X, absPoint.Y, DispBoxCorner.TL);
        }

        SetPositionChanged(false);
    }

    public virtual SymExpression GetHyperlink(Point scrolledPosition) {
        return null;
    }

    public override void FromXml(System.Xml.Linq.XElement xml) {
        base.FromXml(xml);

        // The saved ID goes to LoadID, not ID, since ID always comes from the runtime counter.
        System.Xml.Linq.XAttribute idAttribute = xml.Attribute(idXmlElementName);
        if (idAttribute != null) {
            LoadID = int.Parse(idAttribute.Value);
        }

        var marginAlignmentElement = xml.Element(marginAlignmentXMLName);

        if (marginAlignmentElement != null) {
            // Enum.Parse throws on an unknown alignment name, unlike the corner parsing, which
            // falls back.
            MarginAlignment = (AlignmentType)Enum.Parse(typeof(AlignmentType), marginAlignmentElement.Value);
        }
    }

    public override System.Xml.Linq.XElement ToXml() {
        System.Xml.Linq.XElement x = base.ToXml();

        // Writes the current runtime ID, which FromXml reads back as LoadID.
        x.Add(new System.Xml.Linq.XAttribute(idXmlElementName, ID));

        // None is the default and is left out; FromXml then leaves MarginAlignment unset.
        if (MarginAlignment != AlignmentType.None) {
            x.Add(new System.Xml.Linq.XElement(marginAlignmentXMLName, MarginAlignment));
        }

        return x;
    }

    /// <summary>
    /// Walks up through container parents, clearing each one that is highlighted, and stops at the
    /// first parent that is not an ExpressionContainer.
    /// </summary>
    public void ClearParentHighlight() {
        if (ParentObj is ExpressionContainer parentContainer) {

            if (parentContainer.IsHighlighted()) {
                parentContainer.ClearHighlight();
            }

            parentContainer.ClearParentHighlight();
        }
    }

    /// <summary>
    /// renderingChanged starts true, so a new object cannot calculate its size until
    /// SetRenderingChanged(false) is called.
    /// </summary>
    public override bool CanCalculateSize() {
        return !renderingChanged;
    }
}
}
