/*
 * Keeps an ordered list of child positioned objects as one nested display unit. Alongside it sit a
 * ContainerExpr math object, which names and highlights the container, and a ContainerFormatting
 * whose display expressions are drawn beside the children. Loading has two phases: FromXml
 * restores the container expression, the formatting and a list of child IDs, then
 * BuildConnectionLookup maps load IDs to objects and ConnectContainer turns those IDs into real
 * children. Add, Insert and Remove raise position, rendering and size flags, which CalculateSize
 * and UpdatePosition consume later. RenderVisuals then updates changed visuals either at once or
 * through the dispatcher, while hit tests, marks and highlight queries recurse into nested
 * containers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Pelvetro.Engine;
using System.Xml.Linq;
using System.Windows.Threading;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Container for positioned objects, this class maintains display nesting.
    /// </summary>
    public class ExpressionContainer : PositionedPaintObj, IEnumerable<PositionedPaintObj>
    {
        /// <summary>
        /// Builds the load-ID-to-object map that ConnectContainer reads. The module settings seed
        /// it first, then each positioned object in contentList with a non-negative LoadID is
        /// added. Dictionary.Add throws on a repeated ID, including one the module settings already
        /// placed.
        /// </summary>
        public static Dictionary<int, PositionedPaintObj> BuildConnectionLookup(IEnumerable<PaintObj> contentList, ModuleSettings moduleSettings)
        {
            var connectionLookup = new Dictionary<int, PositionedPaintObj>();
            moduleSettings.UpdateConnectionLookup(connectionLookup);
            foreach (var paintObj in contentList)
            {
                if (paintObj is PositionedPaintObj positionedObj && paintObj.LoadID >= 0)
                {
                    connectionLookup.Add(paintObj.LoadID, positionedObj);
                }
            }
            return connectionLookup;
        }

        /// <summary>
        /// Names the container kind (ContentList or FormattedRegion in this code) and carries the
        /// container's own highlight property. The parameterless constructor leaves it null until
        /// FromXml or UpdateExpression sets it.
        /// </summary>
        public MathOnlyObj ContainerExpr { get; private set; }
        /// <summary>
        /// Child IDs read by FromXml. They only become children when ConnectContainer resolves
        /// them, so loading alone leaves exprList unchanged.
        /// </summary>
        private readonly List<int> idList = new List<int>();
        /// <summary>
        /// Direct children in order. That order drives positional invalidation, mark indexes, the
        /// hit-test priority and the vertical stacking in GetPosition.
        /// </summary>
        private readonly List<PositionedPaintObj> exprList = new List<PositionedPaintObj>();

        public IEnumerable<PositionedPaintObj> Expressions { get { return exprList; } }
        public int Count { get { return exprList.Count; } }
        public ContainerFormatting Formatting { get; private set; }

        public override bool RenderingChanged
        {
            get
            {
                // True when this object or any formatting display expression needs re-rendering;
                // children in exprList are not consulted here.
                return base.RenderingChanged || Formatting.DisplayExpressions.FirstOrDefault(item => item.RenderingChanged) != null;
            }
        }
        
        public ExpressionContainer()
        {
            Formatting = new ContainerFormatting(this);
        }

        public ExpressionContainer(int exprNameID)
        {
            ContainerExpr = new MathOnlyObj(exprNameID);
            Formatting = new ContainerFormatting(this);
        }

        /// <summary>
        /// Checks direct children only; ContainsChild also searches nested descendants.
        /// </summary>
        public bool Contains(PositionedPaintObj expr)
        {
            return exprList.Contains(expr);
        }
        
        /// <summary>
        /// Asks each child in list order, and the first non-null answer wins, so earlier children
        /// take priority where boxes overlap. The container itself is never returned.
        /// </summary>
        public override PositionedPaintObj GetContentAt(Point clickPoint)
        {
            foreach (var expr in exprList)
            {
                var content = expr.GetContentAt(clickPoint);
                if (content != null)
                {
                    return content;
                }
            }

            return null;
        }

        /// <summary>
        /// Tests the direct children first, then recurses into each child's own subtree.
        /// </summary>
        public override bool ContainsChild(PositionedPaintObj child)
        {
            if (exprList.Contains(child))
            {
                return true;
            }

            foreach (var expr in exprList)
            {
                if (expr.ContainsChild(child))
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
        /// Returns the index of the direct child that either is expr or contains it somewhere
        /// below, so a deep descendant maps to its top-level branch. Returns -1 if no child
        /// matches.
        /// </summary>
        public int IndexOfChild(PositionedPaintObj expr)
        {
            for (int i = 0; i < exprList.Count; i++)
            {
                var curExpr = exprList[i];

                if (curExpr == expr) return i;
                if (curExpr.ContainsChild(expr)) return i;
            }

            return -1;
        }

        /// <summary>
        /// The container itself is returned when its own highlight property has the mark at its
        /// start or end. Otherwise the search goes depth-first through the children in order.
        /// </summary>
        public override PositionedPaintObj GetMarkedChild(MarkType whichMark)
        {
            var markObj = ContainerExpr.GetHighlightProperty();
            if (markObj != null)
            {
                if (markObj.MarkStart == whichMark)
                {
                    return this;
                }

                if (markObj.MarkEnd == whichMark)
                {
                    return this;
                }
            }
            foreach (var expr in exprList)
            {
                var found = expr.GetMarkedChild(whichMark);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Index of the first direct child whose subtree carries the mark, or -1.
        /// </summary>
        public int GetMarkIndex(MarkType whichMark)
        {
            foreach (var expr in exprList)
            {
                if (expr.GetMarkedChild(whichMark) != null)
                {
                    return exprList.IndexOf(expr);
                }
            }

            return -1;
        }

        /// <summary>
        /// Order matters here. The whole container is flagged first, the child is appended, and
        /// only then does SetPositionChangedAfter run, because it finds the child by its index. The
        /// new child and the siblings that follow this container at each ancestor level are flagged
        /// too. Rendering and size are then marked dirty for the next CalculateSize.
        /// </summary>
        public virtual void Add(PositionedPaintObj expr)
        {
            SetPositionChanged(true);
            expr.ParentObj = this;
            exprList.Add(expr);
            SetPositionChangedAfter(expr);
            SetRenderingChanged(true);
            SizeChanged = true;
        }

        /// <summary>
        /// Same sequence as Add. Because the object is inserted before SetPositionChangedAfter
        /// runs, every child from index to the end is flagged to move.
        /// </summary>
        public virtual void Insert(int index, PositionedPaintObj expr)
        {
            SetPositionChanged(true);
            expr.ParentObj = this;
            exprList.Insert(index, expr);
            SetPositionChangedAfter(expr);
            SetRenderingChanged(true);
            SizeChanged = true;
        }

        /// <summary>
        /// The parent link is cleared only if it still points here, so an object already moved to
        /// another container keeps its new parent. The index is captured and the later siblings are
        /// flagged before the removal, while the object can still be found in the list. The former
        /// index is returned.
        /// </summary>
        public int Remove(PositionedPaintObj expr)
        {
            SetPositionChanged(true);
            if (expr.ParentObj == this)
            {
                expr.ParentObj = null;
            }

            var index = exprList.IndexOf(expr);

            SetPositionChangedAfter(expr);

            exprList.Remove(expr);
            SetRenderingChanged(true);
            SizeChanged = true;
            return index;
        }

        /// <summary>
        /// Flags every child from the object's index to the end. For example, with 5 children and
        /// the object at 2, children 2, 3 and 4 are flagged. The parent container then repeats this
        /// from this container's own index, so later siblings at every level are repositioned.
        /// </summary>
        private void SetPositionChangedAfter(PositionedPaintObj positionedObj)
        {
            for (int i = IndexOf(positionedObj); i < exprList.Count; i++)
            {
                exprList[i].SetPositionChanged(true);
            }

            var container = ParentObj as ExpressionContainer;
            container?.SetPositionChangedAfter(this);
        }

        public IEnumerator<PositionedPaintObj> GetEnumerator()
        {
            return exprList.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Creates the container and highlight visuals lazily, yields them first, then yields the
        /// visuals of each formatting display expression. Children in exprList contribute no
        /// visuals through this property.
        /// </summary>
        public override IEnumerable<ViewModelVisual> Visuals
        {
            get
            {
                if (visualObject == null)
                {
                    visualObject = new ExpressionContainerVisual(this);
                }
                if (visualHighlight == null)
                {
                    visualHighlight = new ContainerHighlightVisual(this);
                }
                yield return visualObject;
                yield return visualHighlight;
                foreach (var expr in Formatting.DisplayExpressions)
                {
                    foreach (var visual in expr.DisplayExpr.Visuals)
                    {
                        yield return visual;
                    }
                }
            }
        }

        /// <summary>
        /// The setter replaces the slot directly, without setting ParentObj or raising any change
        /// flags.
        /// </summary>
        public PositionedPaintObj this[int index] { get { return exprList[index]; } set { exprList[index] = value; } }

        /// <summary>
        /// Drops only the container visual, so the next Visuals read recreates it; the highlight
        /// visual is kept. Formatting is reset to the new owner and the style settings are
        /// replaced.
        /// </summary>
        public void Reset(IDocument owner)
        {
            Owner = owner;
            visualObject = null;
            Formatting.Reset(owner);
            styleSettings = new DisplayStyles();
        }

        /// <summary>
        /// Passes the flag on to the formatting display expressions but not to the children in
        /// exprList.
        /// </summary>
        public override void SetRenderingChanged(bool changed)
        {
            foreach (var expr in Formatting.DisplayExpressions)
            {
                expr.SetRenderingChanged(changed);
            }
            base.SetRenderingChanged(changed);
        }
        
        /// <summary>
        /// Visuals are disconnected and nulled, so a later Visuals read would build fresh ones. The
        /// formatting is shut down before the base.
        /// </summary>
        public override void Shutdown()
        {
            visualObject?.Disconnect();
            visualObject = null;

            visualHighlight?.Disconnect();
            visualHighlight = null;
            Formatting.Shutdown();
            base.Shutdown();
        }
        public override void SetPositionChanged(bool changed)
        {
            foreach (var expr in Formatting.DisplayExpressions)
            {
                expr.SetPositionChanged(changed);
            }

            base.SetPositionChanged(changed);
        }
        
        /// <summary>
        /// Does nothing beyond the base step while rendering is still pending. Otherwise the
        /// children are positioned first, and each formatting display expression is then laid out
        /// against them. Here xnew holds the vertical value and ynew the horizontal one, and
        /// LocateAt receives them as (ynew, xnew). Vertically, baselines line up with the first
        /// child: AbsY 100, first-child baseline 12 and own baseline 8 give a top at 104.
        /// Horizontally, the expression is centred in the left padding: AbsX 50, pad.Left 20 and
        /// width 10 give x 55.
        /// </summary>
        public override void UpdatePosition()
        {
            base.UpdatePosition();
            if (RenderingChanged)
            {
                return;
            }

            foreach (var expr in exprList)
            {
                expr.UpdatePosition();
            }

            foreach (var expr in Formatting.DisplayExpressions)
            {
                if (expr.SizeChanged)
                {
                    expr.CalculateSize();
                }

                var pad = Formatting.GetPadding();
                var baseline = expr.DisplayExpr.Baseline ?? CalculateDefaultBaseline(expr);
                var exprBaseline = GetExprBaseline();
                var xnew = AbsY + exprBaseline - baseline;
                var ynew = AbsX + (pad.Left - expr.XSize)/2;
                expr.LocateAt(ynew, xnew, DispBoxCorner.TL);
            }
        }

        /// <summary>
        /// Centres a default-sized text line in the expression's height: half the spare height
        /// (YSize minus DefaultTextSize) plus DefaultBaseline.
        /// </summary>
        private static double CalculateDefaultBaseline(SymExpression expr)
        {
            return (expr.YSize-VisualPaintObj.DefaultTextSize)/2 + VisualPaintObj.DefaultBaseline;
        }

        /// <summary>
        /// Uses the first child's baseline only when that child is a SymExpression with an explicit
        /// baseline; otherwise it falls back to the default.
        /// </summary>
        private double GetExprBaseline()
        {
            var expr = exprList.FirstOrDefault() as SymExpression;

            if (expr != null)
            {
                if (expr.DisplayExpr.Baseline != null)
                {
                    return expr.DisplayExpr.Baseline.Value;
                }
            }
            return VisualPaintObj.DefaultBaseline;
        }
        
        /// <summary>
        /// Passes the scale to the direct children only; formatting expressions are not rescaled
        /// here.
        /// </summary>
        public override void SetScale(double scale)
        {
            base.SetScale(scale);
            foreach (var expr in exprList)
            {
                expr.SetScale(scale);
            }
          
        }
       
        public override bool CanCalculateSize()
        {
            return true;
        }

        public override void CalculateSize()
        {
            // Skipped unless the size is flagged, so repeated calls cost nothing until the next
            // change.
            if (!(SizeChanged && CanCalculateSize()))
            {
                return;
            }
            foreach (var expr in exprList)
            {
                expr.CalculateSize();
            }
            // The children and the formatting are sized before UpdatePosition, so the boxes
            // unioned below are current.
            Formatting.CalculateSize();
            
            UpdatePosition();
            var corner = new Point(AbsX, AbsY);
            // The bounding box starts as a zero-size rect at the container's corner, so that
            // corner is always included. For example, with the corner at (0,0) and one child at
            // (10,5) sized 20×8, the result is 30 wide and 13 high.
            var rect = new Rect(corner, corner);

            for (var i = 0; i < exprList.Count; i++)
            {
                rect = Rect.Union(rect, exprList[i].GetDispRect());
            }

            XSize = rect.Width;
            YSize = rect.Height;

            SizeChanged = false;
            // Size is cleared first, then both visuals are marked changed so that RenderVisuals
            // redraws them.
            SetVisualChanged();
            SetVisualHighlightChanged();
        }

        public override void BuildVisuals()
        {
            foreach (var expr in Formatting.DisplayExpressions)
            {
                expr.BuildVisuals();
            }
        }
        /// <summary>
        /// The container visual is marked changed only if it already exists; a missing one is built
        /// later by Visuals.
        /// </summary>
        public override void SetVisualChanged()
        {
            foreach (var expr in Formatting.DisplayExpressions)
            {
                expr.SetVisualChanged();
            }
            if (visualObject != null)
            {
                visualObject.HasChanged = true;
            }
        }
        public override void SetVisualHighlightChanged()
        {
            foreach (var expr in Formatting.DisplayExpressions)
            {
                expr.SetVisualHighlightChanged();
            }
            if (visualHighlight != null)
            {
                visualHighlight.HasChanged = true;
            }
        }
        /// <summary>
        /// A pending size change is handled first, and that can create visuals through the Visuals
        /// property. Immediate mode updates each changed visual synchronously. Background mode
        /// queues one update per changed visual at Background dispatcher priority, and queues
        /// nothing when no Application is running.
        /// </summary>
        public override void RenderVisuals(RenderType renderingState)
        {
            if (SizeChanged)
            {
                CalculateSize();
            }

            switch (renderingState)
            {
                case RenderType.Immediate:
                    foreach (var nextVisual in Visuals)
                    {
                        if (nextVisual.HasChanged)
                        {
                            nextVisual.Update();
                        }
                    }
                    break;
                case RenderType.Background:
                    foreach (var nextVisual in Visuals)
                    {
                        if (nextVisual.HasChanged)
                        {
                            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(
                                                                      () =>
                                                                      {
                                                                          nextVisual.Update();
                                                                      }));
                        }
                    }
                    break;
            }
        }

        public override bool IsHighlighted()
        {
            // False when no container expression has been set yet.
            return ContainerExpr != null && ContainerExpr.HasHighlightProperty();
        }

        private ExpressionContainerVisual visualObject;
        private ContainerHighlightVisual visualHighlight;
        private const string nameXMLName = "Name";
        private const string namespaceXMLName = "Namespace";
        private const string locationXMLName = "ContainerLocation";
        /// <summary>
        /// idListXMLName and idXMLName name the child-ID list that ToXml writes and FromXml reads
        /// back.
        /// </summary>
        private const string idXMLName = "ID";
        private const string idListXMLName = "IDList";

        /// <summary>
        /// After the base move, the children and formatting are repositioned, then both visuals
        /// follow the new location.
        /// </summary>
        public override void LocateAt(double x, double y, DispBoxCorner corner)
        {
            base.LocateAt(x, y, corner);

            UpdatePosition();

            visualObject?.UpdatePosition();
            visualHighlight?.UpdatePosition();
        }

        public override void UpdateTextHighlight(HighlightContainerMark firstMark, HighlightContainerMark lastMark)
        {
            foreach (var expr in exprList)
            {
                expr.UpdateTextHighlight(firstMark, lastMark);
            }
        }

        /// <summary>
        /// In expression mode the container's own highlight is cleared and the request is handed to
        /// the first child. The container returns itself when it is empty or for any other mode.
        /// </summary>
        public override PositionedPaintObj AdjustHighlightToEditMode(EditType newEditMode)
        {
            if (newEditMode == EditType.Expression)
            {
                ContainerExpr.ClearHighlight();
                SetRenderingChanged(true);
                return exprList.Count > 0 ? exprList.First().AdjustHighlightToEditMode(newEditMode) : this;
            }
            else
            {
                return this;
            }
        }

        public override XElement ToXml()
        {
            // The highlight is cleared on a new MathOnlyObj built from ContainerExpr, not on
            // ContainerExpr itself, before that object is written.
            var element = base.ToXml();
            // clear the highlight from the expression
            var containerExpr = new MathOnlyObj(ContainerExpr);
            containerExpr.ClearHighlight();
            element.Add(containerExpr.ToXml());

            element.Add(Formatting.ToXml());

            var idListElement = new XElement(idListXMLName);
            // Children are written only as their IDs, not their content; FromXml reads these back
            // into idList.
            foreach (var expr in exprList)
            {
                var idnumber = new XElement(idXMLName, expr.ID);
                idListElement.Add(idnumber);
            }
            element.Add(idListElement);

            return element;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            var exprElement = XMLHelper.GetElement(typeof(MathOnlyObj).Name, xml);
            if (exprElement != null)
            {
                this.ContainerExpr = XMLHelper.BuildObject<MathOnlyObj>(exprElement);
                // Container expressions saved under the older "Active.Regions" namespace are
                // renamed to the NamesRegions equivalents, so the name checks elsewhere match.
                if (ContainerExpr.MemberNamespace == "Active.Regions")
                {
                    // update names
                    if (ContainerExpr.NameID == NamesActiveDotRegions.ContentList)
                    {
                        ContainerExpr.Rename(NamesRegions.ContentList);
                    }
                    else if (ContainerExpr.NameID == NamesActiveDotRegions.FormattedRegion)
                    {
                        ContainerExpr.Rename(NamesRegions.FormattedRegion);
                    }
                }
            }

            // Formatting is always rebuilt, even when the XML has no formatting element.
            this.Formatting = new ContainerFormatting(this);
            var formattingElement = XMLHelper.GetElement(typeof(ContainerFormatting).Name, xml);
            if (formattingElement != null)
            {
                Formatting.FromXml(formattingElement);
            }

            // With no stored container expression, the kind is inferred: a formatted region if the
            // formatting has entries, otherwise a content list.
            if (ContainerExpr == null)
            {
                if (Formatting.Count > 0)
                {
                    ContainerExpr = new MathOnlyObj(NamesRegions.FormattedRegion);
                }
                else
                {
                    ContainerExpr = new MathOnlyObj(NamesRegions.ContentList);
                }
            }

            // Only idList is refilled; exprList stays as it was until ConnectContainer runs.
            // int.Parse throws on text that is not an integer.
            idList.Clear();
            var idListEle = xml.Element(idListXMLName);
            foreach (var idxml in idListEle.Elements())
            {
                if (idxml.Name == idXMLName)
                {
                    int id = int.Parse(idxml.Value);
                    idList.Add(id);
                }
            }
        }

        public override string ToString()
        {
            var name = MathCommon.NameList.GetName(ContainerExpr.NameID);
            return $@"ExpressionContainer - {name}: {exprList.Count} items";
        }

        public override void ClearHighlight()
        {
            SetHighlight(false);
        }

        /// <summary>
        /// A change is detected when the container's highlight differs from the request, or, when
        /// they agree, when any child is highlighted. For example, an unhighlighted container asked
        /// to highlight counts as changed. On a change, the container's property is set to 1 or
        /// cleared, and every child's highlight is cleared, so the highlight ends up on the
        /// container alone.
        /// </summary>
        public override void SetHighlight(bool highlight)
        {
            bool changed = false;
            if (ContainerExpr.HasHighlight() && !highlight)
            {
                changed = true;
            }
            else if (!ContainerExpr.HasHighlight() & highlight)
            {
                changed = true;
            }
            else
            {
                foreach(var expr in exprList)
                {
                    if (expr.HasHighlight())
                    {
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                if (highlight)
                {
                    ContainerExpr.SetHighlightProperty(1);
                }
                else
                {
                    ContainerExpr.ClearHighlight();
                }
                foreach (var expr in exprList)
                {
                    expr.ClearHighlight();
                }
                
                SetVisualHighlightChanged();
            }
        }

        /// <summary>
        /// True if any direct child is highlighted, or failing that, if the container's own
        /// highlight property is set.
        /// </summary>
        public override bool HasHighlight()
        {
            foreach (var expr in exprList)
            {
                if (expr.HasHighlight())
                {
                    return true;
                }
            }
            return ContainerExpr.HasHighlightProperty();
        }

        private void SetBackgroundColor(EditType editMode)
        {
            // The highlight background is used only when the container's own property is set and
            // the edit mode is Text.
            if (ContainerExpr.HasHighlightProperty() && editMode == EditType.Text)
            {
                styleSettings.SetColor(ColorLocation.CurrentBackground, 
                    ResourceManager.GetDefaultColor(ColorLocation.ExprHighlightBackground));
            }
            else
            {
                styleSettings.SetColor(ColorLocation.CurrentBackground,
                    ResourceManager.GetDefaultColor(ColorLocation.UnhighlightedBackground));
            }
        }

        /// <summary>
        /// Rebuilds the children from idList in the saved order through Add, so each child gets
        /// this container as its parent. IDs missing from the lookup are skipped without error.
        /// </summary>
        public void ConnectContainer(Dictionary<int, PositionedPaintObj> connectionLookup)
        {
            exprList.Clear();
            foreach (var id in idList)
            {
                if (connectionLookup.TryGetValue(id, out var connectTo))
                {
                    Add(connectTo);
                }
            }
        }

        /// <summary>
        /// The parent link is released only for children still pointing here, then the list is
        /// emptied.
        /// </summary>
        public void Disconnect()
        {
            foreach (var expr in exprList)
            { 
                if (expr.ParentObj == this)
                {
                    expr.ParentObj = null;
                }
            }

            exprList.Clear();
        }

        /// <summary>
        /// Picks an x coordinate for an adorner from the children's left edges, preferring the one
        /// covered by the most child boxes. For example, with children spanning [0,10], [5,20] and
        /// [30,40], the edge at 5 lies in two boxes and wins. Ties go to the edge with the smallest
        /// total gap to the boxes that do not cover it. An empty container gives 0.
        /// </summary>
        public double CalculateHorizontalAdornerPosition()
        {
            var maxContains = 0;
            var candidates = new List<PositionedPaintObj>();
            
            // determine of all the candidate positions, which has the most
            // containers on it
            foreach (var expr in exprList)
            {
                var cnt = GetContains(expr.AbsX);
                if (cnt > maxContains )
                {
                    maxContains = cnt;
                    candidates.Clear();
                    candidates.Add(expr);
                }
                else if (cnt == maxContains)
                {
                    candidates.Add(expr);
                }
            }

            if (candidates.Count > 0)
            {
                if (candidates.Count == 1)
                {
                    return candidates.First().AbsX;
                }

                // If we still have several candidates, do sum of segments min 
                var bestLocation = candidates.First();
                // On equal gap totals, the earlier candidate stays, because the comparison is
                // strict.
                double minDistance = double.MaxValue;
                foreach (var candidate in candidates)
                {
                    var extensions = GetExtensions(candidate.AbsX);
                    if (extensions < minDistance)
                    {
                        minDistance = extensions;
                        bestLocation = candidate;
                    }
                }
                return bestLocation.AbsX;
            }

            return 0;
        }

        /// <summary>
        /// Determine extend of spans across all children
        /// </summary>
        private double GetExtensions(double horizontalPosition)
        {
            // Adds up how far the position lies outside each child's span. For example, x = 25
            // against [0,10], [5,20] and [30,40] gives 15 + 5 + 5 = 25; a child whose span covers
            // x adds nothing.
            double totalSegment = 0;
            foreach (var expr in exprList)
            {
                if (horizontalPosition < expr.AbsX)
                {
                    totalSegment += expr.AbsX - horizontalPosition;
                }
                else if (horizontalPosition > expr.AbsX + expr.XSize)
                {
                    totalSegment += horizontalPosition - (expr.AbsX + expr.XSize);
                }
            }
            return totalSegment;
        }

        private int GetContains(double horizontalPosition)
        {
            var count = 0;
            foreach (var expr in exprList)
            {
                var box = expr.GetDispRect();
                // Both edges count as inside.
                if (box.Left <= horizontalPosition && horizontalPosition <= box.Right)
                {
                    count += 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the container's corner shifted by the formatting padding. Content lists also
        /// stack their children downward: each earlier child adds its height plus 10. For example,
        /// heights of 30 and 20 before the target give an offset of 60. An object not in the list
        /// receives the sum over all children.
        /// </summary>
        public Point GetPosition(PositionedPaintObj positionedObj)
        {
            var point = new Point(AbsX, AbsY);
            var pad = Formatting.GetPadding();
            if (ContainerExpr.NameID == NamesRegions.ContentList)
            {
                double adjust = 0;
                foreach (var expr in exprList)
                {
                    if (expr == positionedObj)
                    {
                        break;
                    }
                    adjust += expr.YSize + 10;
                }
                point = new Point(point.X, point.Y + adjust);
            }
            point.X += pad.Left;
            point.Y += pad.Top;
            return point;
        }

        public override void UpdateHighlightDisplay(EditType editMode)
        {
            SetBackgroundColor(editMode);
        }

        /// <summary>
        /// Formatting is updated and relocated to the container's corner only when a formatting
        /// expression is supplied. The argument is not stored itself; a new MathOnlyObj built from
        /// it is, and Clear runs on that object before rendering and position are flagged.
        /// </summary>
        public void UpdateExpression(MathOnlyObj containerExpr, MathOnlyObj formattingExpression)
        {
            if (formattingExpression != null)
            {
                Formatting.Update(formattingExpression);
                Formatting.LocateAt(AbsX, AbsY, DispBoxCorner.TL);
            }
            this.ContainerExpr = new MathOnlyObj(containerExpr); 
            ContainerExpr.Clear();
            SetRenderingChanged(true);
            SetPositionChanged(true);
        }

        internal PositionedPaintObj GetItem(MathLocation containerLocation)
        {
            // An empty location returns the container itself.
            var result = (PositionedPaintObj)this;
            for (var i = 0; i< containerLocation.Count; i++)
            {
                if (result is ExpressionContainer container)
                {
                    var locationIndex = containerLocation[i];
                    // Each step indexes the current container's children; List indexing throws if
                    // the index is out of range.
                    result = container.exprList[locationIndex];
                }
                else
                {
                    // A path that runs through a non-container yields null.
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the child's nearest point with the smallest straight-line distance to position,
        /// and on ties the earlier child wins. An empty container answers with its own corner.
        /// </summary>
        public override Point GetNearestPointInExpr(Point position)
        {
            Point? result = null;
            double minDistance = double.MaxValue;

            foreach (var expr in exprList)
            {
                var nearestPoint = expr.GetNearestPointInExpr(position);
                if (result == null)
                {
                    result = nearestPoint;
                    minDistance = Math.Sqrt(Math.Pow(nearestPoint.X - position.X, 2) +
                        Math.Pow(nearestPoint.Y - position.Y, 2));
                }
                else
                {
                    var myDistance = Math.Sqrt(Math.Pow(nearestPoint.X - position.X, 2) +
                        Math.Pow(nearestPoint.Y - position.Y, 2));
                    if (myDistance < minDistance)
                    {
                        minDistance = myDistance;
                        result = nearestPoint;
                    }
                }
            }

            if (result == null)
            {
                return new Point(AbsX, AbsY);
            }
            else
            {
                return result.Value;
            }
        }

        public HighlightContainerMark BuildContainerMark(Point inPoint, MarkType whichMark)
        {
            foreach (var expr in exprList)
            {
                // Only the first child whose box contains the point is tried for a direct mark. A
                // nested container that returns null lets the search go on to later children.
                if (expr.InBox(inPoint))
                {
                    var inexpr = expr as SymExpression;
                    if (inexpr != null)
                    {
                        var mark = inexpr.BuildHighlightMark(inexpr, inPoint);
                        var containerLocation = new MathLocation();
                        // A mark inside a direct expression child gets a one-step location holding
                        // that child's index.
                        containerLocation = containerLocation.Add(exprList.IndexOf(expr));
                        return new HighlightContainerMark(whichMark)
                        {
                            Container = this,
                            ContainerLocation = containerLocation,
                            TextPosition = mark.TextPosition,
                            ExprLocation = mark.ExprLocation,
                            Expr = mark.Expr
                        };
                    }

                    var container = expr as ExpressionContainer;
                    if (container != null)
                    {
                        var mark = container.BuildContainerMark(inPoint, whichMark);
                        if (mark != null)
                        {
                            mark.Container = this;
                            var containerLocation = new MathLocation().Add(exprList.IndexOf(container));
                            // The nested container's location is prefixed with this child's index,
                            // and Container is reassigned to this object. For example, a point in
                            // child 3 of nested child 1 ends as location [1,3] owned by the
                            // outermost container.
                            mark.ContainerLocation = MathLocation.Combine(containerLocation, mark.ContainerLocation);
                            return mark;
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

        public PositionedPaintObj GetNearestContent(double yPosition)
        {
            foreach (var paintObj in exprList)
            {
                // Returns the first child, in list order, whose bottom edge lies below yPosition,
                // descending into nested containers. The nested result may itself be null, and a
                // position past every child gives null.
                if (paintObj.AbsY + paintObj.YSize > yPosition)
                {
                    if (paintObj is ExpressionContainer container)
                    {
                        return container.GetNearestContent(yPosition);
                    }

                    return paintObj;
                }
            }

            return null;
        }
    }
}
