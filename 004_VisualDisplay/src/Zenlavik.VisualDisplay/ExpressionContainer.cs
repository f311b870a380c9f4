/*
 * A positioned paint object that holds an ordered list of child PositionedPaintObj items. A
 * ContainerExpr describes it, and a ContainerFormatting supplies display expressions, padding and
 * numbering groups. Add, Insert and Remove flag the affected child and everything after it,
 * including later siblings in enclosing containers, for repositioning. CalculateSize sizes the
 * children, lets Formatting size itself, repositions the children and takes the union of their
 * rectangles. Children are saved only as IDs: FromXml fills idList, and ConnectContainer must then
 * resolve those IDs through a lookup from BuildConnectionLookup before the container holds
 * children. Hit testing, mark building and nearest-point queries recurse into nested containers.
 */
#region Using Directives

using Zenlavik.Engine;
using Zenlavik.Engine.Moments;
using Pelvetro.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;

#endregion Using Directives

namespace Zenlavik.VisualDisplay
{
  public class ExpressionContainer : PositionedPaintObj, IEnumerable<PositionedPaintObj>
  {
    #region Construction

    /// <summary>
    /// ContainerExpr stays null here until FromXml or UpdateExpression assigns it; ToString,
    /// SetHighlight and HasHighlight dereference it.
    /// </summary>
    public ExpressionContainer()
      : base()
    {
      Formatting = new ContainerFormatting(this);
    }

    public ExpressionContainer(int exprNameID)
      : base()
    {
      ContainerExpr = new MathOnlyObj(exprNameID);
      Formatting = new ContainerFormatting(this);
    }

    /// <summary>
    /// Module settings seed the dictionary first. Then each positioned item with a non-negative
    /// LoadID is mapped to itself. Dictionary.Add throws on a duplicate LoadID, including one
    /// already added by UpdateConnectionLookup.
    /// </summary>
    public static Dictionary<int, PositionedPaintObj> BuildConnectionLookup(IEnumerable<PaintObj> contentList, ModuleSettings moduleSettings)
    {
      Dictionary<int, PositionedPaintObj> connectionLookup = new Dictionary<int, PositionedPaintObj>();
      moduleSettings.UpdateConnectionLookup(connectionLookup);
      foreach(PaintObj nxtPaintObj in contentList)
      {
        PositionedPaintObj isPositioned = nxtPaintObj as PositionedPaintObj;
        if((isPositioned != null) && (nxtPaintObj.LoadID >= 0))
        {
          connectionLookup.Add(nxtPaintObj.LoadID, isPositioned);
        }
      }
      return connectionLookup;
    }

    #endregion Construction

    #region Public Properties

    public MathOnlyObj ContainerExpr { get; private set; }
    public IEnumerable<PositionedPaintObj> Expressions { get { return exprList; } }
    public int Count { get { return exprList.Count; } }
    public ContainerFormatting Formatting { get; private set; }

    public override bool RenderingChanged
    {
      get
      {
        // Rendering counts as changed if the base reports it or if any display expression of the
        // formatting has changed.
        return base.RenderingChanged || (Formatting.DisplayExpressions.FirstOrDefault(item => item.RenderingChanged) != null);
      }
    }

    /// <summary>
    /// The container visual is created on first use and yielded first, followed by the visuals of
    /// each display expression; child items contribute no visuals here.
    /// </summary>
    public override IEnumerable<ViewModelVisual> Visuals
    {
      get
      {
        if(visualObject == null)
        {
          visualObject = new ExpressionContainerVisual(this);
        }
        yield return visualObject;
        foreach(var nxt in Formatting.DisplayExpressions)
        {
          foreach(var nxtVisual in nxt.DisplayExpr.Visuals)
          {
            yield return nxtVisual;
          }
        }
      }
    }

    #endregion Public Properties

    #region Public Indexers

    public PositionedPaintObj this[int index]
    {
      get { return exprList[index]; }
      set { exprList[index] = value; }
    }

    #endregion Public Indexers

    #region Public Methods

    public bool Contains(PositionedPaintObj expr)
    {
      return exprList.Contains(expr);
    }

    /// <summary>
    /// Children are tried in list order and the first hit wins; the container itself is never
    /// returned, so a click on padding yields null.
    /// </summary>
    public override PositionedPaintObj GetContentAt(Point clickPoint)
    {
      foreach(PositionedPaintObj nxtExpr in exprList)
      {
        PositionedPaintObj isMatch = nxtExpr.GetContentAt(clickPoint);
        if(isMatch != null)
        {
          return isMatch;
        }
      }
      return null;
    }

    /// <summary>
    /// Direct children are checked first, then each child's subtree in order.
    /// </summary>
    public override bool ContainsChild(PositionedPaintObj child)
    {
      if(exprList.Contains(child))
      {
        return true;
      }
      foreach(PositionedPaintObj nxtExpr in exprList)
      {
        if(nxtExpr.ContainsChild(child))
        {
          return true;
        }
      }
      return false;
    }

    public int IndexOf(PositionedPaintObj expr)
    {
      return exprList.IndexOf(expr);
    }

    /// <summary>
    /// Returns the index of the top-level child that is expr or holds it somewhere below; -1 if
    /// none does.
    /// </summary>
    public int IndexOfChild(PositionedPaintObj expr)
    {
      for(int i = 0; i < exprList.Count; ++i)
      {
        PositionedPaintObj nxtExpr = exprList[i];
        if((nxtExpr == expr) || nxtExpr.ContainsChild(expr))
        {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// The container answers for itself when its own highlight starts or ends with this mark;
    /// otherwise the first child holding the mark answers.
    /// </summary>
    public override PositionedPaintObj GetMarkedChild(MarkType whichMark)
    {
      HighlightProperty isHighlighted = ContainerExpr.GetHighlightProperty();
      if(isHighlighted != null)
      {
        if(isHighlighted.MarkStart == whichMark)
        {
          return this;
        }
        if(isHighlighted.MarkEnd == whichMark)
        {
          return this;
        }
      }
      foreach(PositionedPaintObj nxtExpr in exprList)
      {
        PositionedPaintObj isMatch = nxtExpr.GetMarkedChild(whichMark);
        if(isMatch != null)
        {
          return isMatch;
        }
      }
      return null;
    }

    /// <summary>
    /// Unlike GetMarkedChild, this ignores the container's own highlight and reports only which
    /// top-level child holds the mark.
    /// </summary>
    public int GetMarkIndex(MarkType whichMark)
    {
      foreach(PositionedPaintObj nxtExpr in exprList)
      {
        if(nxtExpr.GetMarkedChild(whichMark) != null)
        {
          return exprList.IndexOf(nxtExpr);
        }
      }
      return -1;
    }

    public virtual void Add(PositionedPaintObj expr)
    {
      // The container is flagged first, then the child must already be in the list before
      // SetPositionChangedAfter, which looks up its index.
      SetPositionChanged(true);

      expr.ParentObj = this;
      exprList.Add(expr);
      SetPositionChangedAfter(expr);
      SetRenderingChanged(true);
      SizeChanged = true;
    }

    public virtual void Insert(int index, PositionedPaintObj expr)
    {
      // Flags the inserted child and every child after index, as Add does for the last slot.
      SetPositionChanged(true);

      expr.ParentObj = this;
      exprList.Insert(index, expr);
      SetPositionChangedAfter(expr);
      SetRenderingChanged(true);
      SizeChanged = true;
    }

    /// <summary>
    /// Removes an expression from the list
    /// </summary>
    /// <param name="expr">The expression to Remove</param>
    /// <returns>Returns the index the expression was at when it was removed.</returns>
    public int Remove(PositionedPaintObj expr)
    {
      SetPositionChanged(true);

      if(expr.ParentObj == this) { expr.ParentObj = null; }
      // The index is taken and following siblings are flagged before removal, because after Remove
      // the child can no longer be found to mark where the gap begins.
      int indexOfExpr = exprList.IndexOf(expr);
      SetPositionChangedAfter(expr);
      exprList.Remove(expr);
      SetRenderingChanged(true);
      SizeChanged = true;
      return indexOfExpr;
    }

    /// <summary>
    /// Example: inserting at index 1 of three children flags indices 1 and 2 here, then the parent
    /// container flags this container and all its later siblings, and so on upward.
    /// </summary>
    private void SetPositionChangedAfter(PositionedPaintObj positionedObj)
    {
      for(int index = IndexOf(positionedObj); index < (exprList.Count); ++index)
      {
        exprList[index].SetPositionChanged(true);
      }
      // set position of next using parent's method, so all following expressions will get set.
      if(ParentObj is ExpressionContainer isParent)
      {
        isParent.SetPositionChangedAfter(this);
      }
    }

    #endregion Public Methods

    #region IEnumerable<PelvetroExpression> Members

    public IEnumerator<PositionedPaintObj> GetEnumerator()
    {
      return exprList.GetEnumerator();
    }

    #endregion IEnumerable<PelvetroExpression> Members

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion IEnumerable Members

    #region Public Methods

    /// <summary>
    /// Rebinds the owner and drops the cached visual so Visuals and LocateAt create a fresh one;
    /// formatting and style settings are also reset.
    /// </summary>
    public void Reset(IDocument owner)
    {
      Owner = owner;

      visualObject = null;
      Formatting.Reset(owner);
      styleSettings = new DisplayStyles();
    }

    /// <summary>
    /// Display expressions are flagged before the base object.
    /// </summary>
    public override void SetRenderingChanged(bool changed)
    {
      foreach(PelvetroExpression nxtExpr in Formatting.DisplayExpressions)
      {
        nxtExpr.SetRenderingChanged(changed);
      }

      base.SetRenderingChanged(changed);
    }

    /// <summary>
    /// The visual is disconnected and dropped before the formatting shuts down and the base
    /// shutdown runs.
    /// </summary>
    public override void Shutdown()
    {
      visualObject?.Disconnect();
      visualObject = null;

      Formatting.Shutdown();

      base.Shutdown();
    }

    public override void SetPositionChanged(bool changed)
    {
      foreach(PelvetroExpression nxtExpr in Formatting.DisplayExpressions)
      {
        nxtExpr.SetPositionChanged(changed);
      }

      base.SetPositionChanged(changed);
    }

    public override void UpdatePosition()
    {
      foreach(PelvetroExpression nxtExpr in Formatting.DisplayExpressions)
      {
        nxtExpr.UpdatePosition();
      }

      base.UpdatePosition();
    }

    /// <summary>
    /// The container is scaled first, then each child item; display expressions are not scaled
    /// here.
    /// </summary>
    public override void SetScale(double scale)
    {
      base.SetScale(scale);

      foreach(PositionedPaintObj nxtExpr in exprList)
      {
        nxtExpr.SetScale(scale);
      }
    }

    public override bool CanCalculateSize()
    {
      return true;
    }

    /// <summary>
    /// Does nothing unless SizeChanged is set, so repeated calls are cheap once sized.
    /// </summary>
    public override void CalculateSize()
    {
      if(SizeChanged && CanCalculateSize())
      {
        // Size deeper expressions first
        foreach(var nxt in exprList)
        {
          nxt.CalculateSize();
        }

        // Allow expressions to handle their sizes.
        Formatting.CalculateSize();

        // Must UpdatePosition of the child expressions after CalculateSize because of border padding.

        foreach(var nxt in exprList)
        {
          nxt.UpdatePosition();
        }

        // Add up the rectangle
        var center = new Point(AbsX, AbsY);
        // The union starts from a zero-size rectangle at the container origin, so the origin is
        // always inside the result. Example: origin (0,0) and one child rectangle at (10,10) of
        // size 20 by 5 give a union from (0,0) to (30,15), so XSize 30 and YSize 15.
        var displayRectangle = new Rect(center, center);
        for(int i = 0; i < exprList.Count; ++i)
        {
          displayRectangle = Rect.Union(displayRectangle, exprList[i].GetDispRect());
        }

        XSize = displayRectangle.Width;
        YSize = displayRectangle.Height;

        // The flag is cleared before the visuals are marked, so a later call skips recalculation
        // until something sets SizeChanged again.
        SizeChanged = false;
        SetVisualChanged();
        SetVisualHighlightChanged();
      }
    }

    /// <summary>
    /// Only display expressions are flagged; the base implementation is not called.
    /// </summary>
    public override void SetVisualChanged()
    {
      foreach(var nxt in Formatting.DisplayExpressions)
      {
        nxt.SetVisualChanged();
      }
    }

    /// <summary>
    /// Display expressions and all child items are flagged, and the container visual, if created,
    /// is marked as changed.
    /// </summary>
    public override void SetVisualHighlightChanged()
    {
      foreach(var nxtExpr in Formatting.DisplayExpressions)
      {
        nxtExpr.SetVisualHighlightChanged();
      }
      foreach(var nxtExpr in exprList)
      {
        nxtExpr.SetVisualHighlightChanged();
      }
      if(visualObject != null)
      {
        visualObject.HasChanged = true;
      }
    }

    public override void BuildVisuals()
    {
      foreach(var nxt in Formatting.DisplayExpressions)
      {
        nxt.BuildVisuals();
      }
    }

    public override void RenderVisuals(RenderType renderingState)
    {
      // Size and UpdatePosition must be called before RenderDisp.
      if(SizeChanged)
      {
        CalculateSize();
      }

      switch(renderingState)
      {
        case RenderType.Background:
          // In Background mode each changed visual is queued on the WPF dispatcher at Background
          // priority. Nothing is queued when there is no Application.Current.
          foreach(var nxtVisual in Visuals)
          {
            if(nxtVisual.HasChanged)
            {
              ViewModelVisual localVisual = nxtVisual;
              Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(
                  delegate ()
                  {
                    localVisual.Update();
                  }
                )
              );
            }
          }
          break;
        case RenderType.Dispatcher:
          // In Dispatcher mode changed visuals update synchronously, so the caller must already be
          // on the dispatcher thread; other render types only size.
          foreach(var nxtVisual in Visuals)
          {
            if(nxtVisual.HasChanged)
            {
              nxtVisual.Update();
            }
          }
          break;
      }
    }

    /// <summary>
    /// A container without a ContainerExpr counts as not highlighted.
    /// </summary>
    public override bool IsHighlighted()
    {
      return ContainerExpr != null && ContainerExpr.HasHighlightProperty();
    }

    /// <summary>
    /// The base and formatting are placed first. The visual is created if needed, then it and every
    /// child refresh their positions from the new location.
    /// </summary>
    public override void LocateAt(double x, double y, DispBoxCorner corner)
    {
      base.LocateAt(x, y, corner);

      Formatting.LocateAt(x, y, corner);

      if(visualObject == null)
      {
        visualObject = new ExpressionContainerVisual(this);
      }

      visualObject.UpdatePosition();

      foreach(var nxtExpr in exprList)
      {
        nxtExpr.UpdatePosition();
      }
    }

    public override void UpdateTextHighlight(HighlightContainerMark firstMark, HighlightContainerMark lastMark)
    {
      foreach(var nxtExpr in exprList)
      {
        nxtExpr.UpdateTextHighlight(firstMark, lastMark);
      }
    }

    /// <summary>
    /// Switching to Math edit mode clears the container's own highlight and passes highlighting to
    /// the first child; an empty container returns itself.
    /// </summary>
    public override PositionedPaintObj AdjustHighlightToEditMode(EditType newEditMode)
    {
      if(newEditMode == EditType.Math)
      {
        ContainerExpr.ClearHighlight();
        SetRenderingChanged(true);
        return exprList.Count > 0 ? exprList.First().AdjustHighlightToEditMode(newEditMode) : this;
      }
      return this;
    }

    public override XElement ToXml()
    {
      XElement beginning = base.ToXml();

      // The highlight is cleared on a separate MathOnlyObj built from ContainerExpr, so the saved
      // XML has no highlight while the live container keeps it.
      MathOnlyObj containerExpr = new MathOnlyObj(ContainerExpr);
      containerExpr.ClearHighlight();
      beginning.Add(containerExpr.ToXml());
      beginning.Add(Formatting.ToXml());

      XElement idList = new XElement(idListXMLName);
      // Children are saved only by ID; ConnectContainer later rebuilds the list from these IDs.
      foreach(var nxtExpr in exprList)
      {
        var xIDValue = new XElement(idXMLName, nxtExpr.ID);
        idList.Add(xIDValue);
      }

      beginning.Add(idList);

      return beginning;
    }

    public override void FromXml(XElement xml)
    {
      base.FromXml(xml);


      XElement xContainerExpr = XMLHelper.GetElement("MathOnlyObj", xml);
      if(xContainerExpr != null)
      {
        ContainerExpr = XMLHelper.BuildObject<MathOnlyObj>(xContainerExpr);
        // Container expressions stored under the Active.Regions namespace are renamed to their
        // Regions counterparts; other names in that namespace are left unchanged.
        if(ContainerExpr.MemberNamespace == "Active.Regions")
        {
          // This inserts migration for ActiveRegions back to Regions
          if(ContainerExpr.NameID == NamesActiveDotRegions.ContentList)
          {
            ContainerExpr.Rename(NamesRegions.ContentList);
          }
          else if(ContainerExpr.NameID == NamesActiveDotRegions.FormattedRegion)
          {
            ContainerExpr.Rename(NamesRegions.FormattedRegion);
          }
        }
      }

      // Formatting is rebuilt from scratch so no display expressions survive from before the load.
      Formatting = new ContainerFormatting(this);
      XElement xFormattingExpression = XMLHelper.GetElement("ContainerFormatting", xml);
      if(xFormattingExpression != null) { Formatting.FromXml(xFormattingExpression); }

      // Migration steps
      if(ContainerExpr == null)
      {
        // Older data without a MathOnlyObj gets FormattedRegion when formatting entries were read,
        // otherwise ContentList.
        if(Formatting.Count > 0)
        {
          ContainerExpr = new MathOnlyObj(NamesRegions.FormattedRegion);
        }
        else
        {
          ContainerExpr = new MathOnlyObj(NamesRegions.ContentList);
        }
      }
      // End Migration steps

      idList.Clear();
      // The IDList element must exist, and each ID element must hold an integer or int.Parse
      // throws. exprList is left untouched until ConnectContainer runs.
      XElement xIDs = xml.Element(idListXMLName);
      foreach(var nxtXML in xIDs.Elements())
      {
        if(nxtXML.Name == idXMLName)
        {
          int ID = int.Parse(nxtXML.Value);
          idList.Add(ID);
        }
      }
    }

    #endregion Public Methods

    #region Public Methods

    public override string ToString()
    {
      string containerName = MathCommon.NameList.GetName(ContainerExpr.NameID);
      return $"ExpressionContainer - {containerName}: {exprList.Count} items";
    }

    public override void ClearHighlight()
    {
      SetHighlight(false);
    }

    /// <summary>
    /// True sets the container's highlight property to 1 and false clears it; in both cases every
    /// child's highlight is cleared.
    /// </summary>
    public override void SetHighlight(bool highlight)
    {
      if(highlight)
      {
        ContainerExpr.SetHighlightProperty(1);
      }
      else
      {
        ContainerExpr.ClearHighlight();
      }

      foreach(var nxtExpression in exprList)
      {
        nxtExpression.ClearHighlight();
      }
      if(visualObject != null)
      {
        visualObject.HasChanged = true;
      }
    }

    public override bool HasHighlight()
    {
      // Any highlighted child makes the container highlighted, checked before the container's own
      // property.
      foreach(var nxtExpression in exprList)
      {
        if(nxtExpression.HasHighlight())
        {
          return true;
        }
      }
      return ContainerExpr.HasHighlightProperty();
    }

    /// <summary>
    /// Rebuilds the children in saved ID order. IDs absent from the lookup are skipped without
    /// error. Each one goes through Add, so it is re-parented and flagged for repositioning.
    /// </summary>
    public void ConnectContainer(Dictionary<int, PositionedPaintObj> connectionLookup)
    {
      exprList.Clear();
      foreach(int nxtID in idList)
      {
        if(connectionLookup.ContainsKey(nxtID))
        {
          Add(connectionLookup[nxtID]);
        }
      }
    }

    /// <summary>
    /// Only children that still name this container as parent are detached; the list is then
    /// emptied in any case.
    /// </summary>
    public void Disconnect()
    {
      foreach(var nxtExpr in exprList)
      {
        if(nxtExpr.ParentObj == this)
        {
          nxtExpr.ParentObj = null;
        }
      }
      exprList.Clear();
    }

    /// <summary>
    /// Picks the child whose left edge AbsX falls inside the most child display rectangles,
    /// counting its own. Ties go to the smallest GetExtensions total, and an empty container gives
    /// 0.0. Example: if one child's left edge lies inside two rectangles and every other child's
    /// inside one, that child's AbsX is returned.
    /// </summary>
    public double CalculateHorizontalAdornerPosition()
    {
      int maxContainsAmt = 0;
      var matchedObjs = new List<PositionedPaintObj>();
      foreach(var nxtExpr in exprList)
      {
        // A positioned object can overlap another object, so it can contain the start of a vector more than once.
        var containsAmt = GetContains(nxtExpr.AbsX);
        if(containsAmt > maxContainsAmt)
        {
          maxContainsAmt = containsAmt;
          matchedObjs.Clear();
          matchedObjs.Add(nxtExpr);
        }
        else if(containsAmt == maxContainsAmt)
        {
          matchedObjs.Add(nxtExpr);
        }
      }
      if(matchedObjs.Any())
      {
        if(matchedObjs.Count == 1)
        {
          return matchedObjs.First().AbsX;
        }
        var matchedResult = matchedObjs.First();
        var minExtensions = double.MaxValue;
        foreach(var nxtMatch in matchedObjs)
        {
          var totalExtensions = GetExtensions(nxtMatch.AbsX);
          if(totalExtensions < minExtensions)
          {
            minExtensions = totalExtensions;
            matchedResult = nxtMatch;
          }
        }
        return matchedResult.AbsX;
      }
      return 0.0;
    }

    /// <summary>
    /// For each child, adds the gap between the position and that child's span from AbsX to AbsX
    /// plus XSize, zero when inside. Example: position 5 against spans 10 to 20 and 0 to 3 gives 5
    /// plus 2, so 7.
    /// </summary>
    private double GetExtensions(double horizontalPosition)
    {
      PositionedPaintObj lastExpr = null;
      double totalExtensions = 0.0;
      foreach(var nxtExpr in exprList)
      {
        if(horizontalPosition < nxtExpr.AbsX)
        {
          totalExtensions += nxtExpr.AbsX - horizontalPosition;
        }
        else if(horizontalPosition > (nxtExpr.AbsX + nxtExpr.XSize))
        {
          totalExtensions += horizontalPosition - (nxtExpr.AbsX + nxtExpr.XSize);
        }

        if(lastExpr != null)
        {
          if(horizontalPosition < lastExpr.AbsX)
          {
            totalExtensions += lastExpr.AbsX - horizontalPosition;
          }
          else if(horizontalPosition > (lastExpr.AbsX + lastExpr.XSize))
          {
            totalExtensions += horizontalPosition - (lastExpr.AbsX + lastExpr.XSize);
          }
        }
      }
      return totalExtensions;
    }

    /// <summary>
    /// Counts children whose display rectangle covers the position horizontally, both edges
    /// included.
    /// </summary>
    private int GetContains(double horizontalPosition)
    {
      int containsAmt = 0;
      foreach(var nxtExpr in exprList)
      {
        var r = nxtExpr.GetDispRect();
        if((r.Left <= horizontalPosition) && (horizontalPosition <= r.Right))
        {
          ++containsAmt;
        }
      }
      return containsAmt;
    }
    /// <summary>
    /// For a ContentList the children stack vertically: each child before positionedObj adds its
    /// YSize plus 10, sizing stale children on the way. Example: heights 30 and 20 before the
    /// target give an offset of 70. Padding is then added for every container type.
    /// </summary>
    public Point GetPosition(PositionedPaintObj positionedObj)
    {
      Point position = new Point(AbsX, AbsY);
      PelvetroMargin padding = Formatting.GetPadding();
      if(ContainerExpr.NameID == NamesRegions.ContentList)
      {
        double temp = 0;
        foreach(PositionedPaintObj nxt in exprList)
        {
          if(nxt.SizeChanged)
          {
            nxt.CalculateSize();
          }
          if(nxt == positionedObj)
          {
            break;
          }
          temp = temp + nxt.YSize + 10.0;
        }
        position = new Point(position.X, position.Y + temp);
      }
      position.X += padding.Left;
      position.Y += padding.Top;

      return position;
    }
    #endregion Public Methods

    #region Protected Methods

    public override void UpdateHighlightDisplay(EditType editMode)
    {
      SetBackgroundColor(editMode);
    }
    #endregion Protected Methods

    #region Internal Methods

    /// <summary>
    /// When a formatting expression is given, formatting is updated and placed at the container's
    /// current top-left. Clear then acts on the new MathOnlyObj, not on the containerExpr argument.
    /// </summary>
    public void UpdateExpression(MathOnlyObj containerExpr, MathOnlyObj formattingExpression)
    {
      if(formattingExpression != null)
      {
        Formatting.Update(formattingExpression);
        Formatting.LocateAt(AbsX, AbsY, DispBoxCorner.TL);
      }
      ContainerExpr = new MathOnlyObj(containerExpr);
      ContainerExpr.Clear();
      SetRenderingChanged(true);
      SetPositionChanged(true);
    }

    /// <summary>
    /// Follows the location as a path of child indices, one level per entry; an empty path returns
    /// this container. Reaching a non-container before the path ends returns null, and an index out
    /// of range throws.
    /// </summary>
    internal PositionedPaintObj GetItem(MathLocation containerLocation)
    {
      PositionedPaintObj result = this;
      for(int index = 0; index < containerLocation.Count; ++index)
      {
        if(result is ExpressionContainer container)
        {
          int itemIndex = containerLocation[index];
          result = container.exprList[itemIndex];
        }
        else
        {
          return null;
        }
      }
      return result;
    }

    #endregion Internal Method

    #region Protected Methods

    /// <summary>
    /// Returns the closest of the children's nearest points by straight-line distance; an empty
    /// container falls back to its own origin.
    /// </summary>
    public override Point GetNearestPointInExpr(Point position)
    {
      Point? pt = null;
      double minDistance = double.MaxValue;
      foreach(PositionedPaintObj nxt in exprList)
      {
        Point locationPt = nxt.GetNearestPointInExpr(position);
        if(!pt.HasValue)
        {
          pt = locationPt;
          minDistance = Math.Sqrt(Math.Pow(locationPt.X - position.X, 2) + Math.Pow(locationPt.Y - position.Y, 2));
        }
        else
        {
          double distance = Math.Sqrt(Math.Pow(locationPt.X - position.X, 2) + Math.Pow(locationPt.Y - position.Y, 2));
          if(distance < minDistance)
          {
            minDistance = distance;
            pt = locationPt;
          }
        }
      }
      if(!pt.HasValue)
      {
        pt = new Point(AbsX, AbsY);
      }
      return pt.Value;
    }

    /// <summary>
    /// Uses the first child whose box contains the point. An expression child yields a mark whose
    /// container location is its index. A nested container's mark gets this index prepended and
    /// this container as Container. Example: a hit in child 2 of child 1 gives location 1 then 2. A
    /// nested container that returns null lets the search continue.
    /// </summary>
    public HighlightContainerMark BuildContainerMark(Point inPoint, MarkType whichMark)
    {
      foreach(PositionedPaintObj nxtObj in exprList)
      {
        if(nxtObj.InBox(inPoint))
        {
          if(nxtObj is PelvetroExpression sourceExr)
          {
            HighlightMark containerMark = sourceExr.BuildHighlightMark(sourceExr, inPoint);
            var containerLocation = new MathLocation();
            containerLocation = containerLocation.Add(exprList.IndexOf(nxtObj));
            var containerMarkResult = new HighlightContainerMark(whichMark)
            {
              Container = this,
              ContainerLocation = containerLocation,
              TextPosition = containerMark.TextPosition,
              ExprLocation = containerMark.ExprLocation,
              Expr = containerMark.Expr
            };
            return containerMarkResult;
          }
          else if(nxtObj is ExpressionContainer sourceContainer)
          {
            HighlightContainerMark containerMarkResult = sourceContainer.BuildContainerMark(inPoint, whichMark);
            if(containerMarkResult != null)
            {
              containerMarkResult.Container = this;
              MathLocation containerLocation = new MathLocation().Add(exprList.IndexOf(sourceContainer));
              containerMarkResult.ContainerLocation = MathLocation.Combine(containerLocation, containerMarkResult.ContainerLocation);
              return containerMarkResult;
            }
          }
        }
      }
      return null;
    }

    public IEnumerable<MathOnlyObj> GetNumberingGroups()
    {
      return Formatting.GetNumberingGroups();
    }

    /// <summary>
    /// Returns the first child whose bottom edge lies below yPosition, descending into nested
    /// containers; null when the position is below every child.
    /// </summary>
    public PositionedPaintObj GetNearestContent(double yPosition)
    {
      foreach(var nxt in exprList)
      {
        if((nxt.AbsY + nxt.YSize) > yPosition)
        {
          if(nxt is ExpressionContainer isExprContainer)
          {
            return isExprContainer.GetNearestContent(yPosition);
          }
          return nxt;
        }
      }
      return null;
    }
    #endregion Protected Methods
    #region Private Methods
    /// <summary>
    /// The highlight background applies only when the container is highlighted and the edit mode is
    /// Text; every other case gets the unhighlighted background.
    /// </summary>
    private void SetBackgroundColor(EditType editMode)
    {
      if(ContainerExpr.HasHighlightProperty() && editMode == EditType.Text)
      {
        styleSettings.SetColor(ColorLocation.CurrentBackground, ResourceManager.GetDefaultColor(ColorLocation.ExprHighlightBackground));
      }
      else
      {
        styleSettings.SetColor(ColorLocation.CurrentBackground, ResourceManager.GetDefaultColor(ColorLocation.UnhighlightedBackground));
      }
    }
    #endregion

    #region Private Fields
    /// <summary>
    /// idList holds IDs read by FromXml until ConnectContainer resolves them into exprList, which
    /// holds the live children.
    /// </summary>
    private readonly List<int> idList = new List<int>();
    private ExpressionContainerVisual visualObject;
    private readonly List<PositionedPaintObj> exprList = new List<PositionedPaintObj>();
    #endregion

    #region Xml
    private const string nameXMLName = "Name";
    private const string namespaceXMLName = "Namespace";
    private const string locationXMLName = "ContainerLocation";
    private const string idXMLName = "ID";
    private const string idListXMLName = "IDList";
    #endregion Xml
  }
}
