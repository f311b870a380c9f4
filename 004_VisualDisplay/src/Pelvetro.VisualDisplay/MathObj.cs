/*
 * Builds a displayable object around a MathGroupObj of child display items, adding margins,
 * optional background layers keyed by layer number, and WPF and render-engine visuals. Content
 * comes from Update, which takes a rendering expression, from GenerateDefaultDisplayObject, which
 * shows name(p1,p2,…), or from GenerateGridDisplayObject, which shows the parameters only. Each of
 * these calls Clear first. Layout places the group at the left and top margin offset, so sizes and
 * the center line include the margins. ToExpression turns the group back into a Rendering
 * expression.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Windows.Media;
using Pelvetro.Engine;
using static Pelvetro.Engine.MathCommon;

namespace Pelvetro.VisualDisplay
{
    public class MathObj : VisualPaintObj, IParamDisp
    {
        /// <summary>
        /// Created on the first AddBackground call and set back to null by Clear and Shutdown. It
        /// holds at most one layer per layer number.
        /// </summary>
        private ConcurrentDictionary<int, BackgroundLayer> backgroundLayers;
        public override Color ForegroundColor => styleSettings.ForegroundColor ?? ResourceManager.GetDefaultColor(ColorLocation.TextActive);
        /// <summary>
        /// Yields nothing until a layer has been added. After that it yields the dictionary values
        /// in no set order.
        /// </summary>
        public IEnumerable<BackgroundLayer> BackgroundLayers
        {
            get
            {
                if (backgroundLayers != null)
                {
                    foreach (var layer in backgroundLayers.Values)
                    {
                        yield return layer;
                    }
                }
            }
        }

        public int NameID;
        public bool RenderTransparentBackground;
        public MathGroupObj Group { get; private set; }
        public string Name => NameList.GetName(NameID);
        public string MemberNamespace => NameList.GetNamespaceName(NameID);
        public MathDispObj CenterLineObj
        {
            get => Group.CenterLineObj;
            set => Group.CenterLineObj = value;
        }

        public MathObjVisual VisualObject { get; private set; }
        public HighlightVisual VisualHighlight { get; private set; }

        public IEnumerable<ViewModelVisual> Visuals
        {
            get
            {
                if (VisualObject != null)
                {
                    yield return VisualObject;
                }
                if (VisualHighlight != null)
                {
                    yield return VisualHighlight;
                }
                // Parameters whose expression has no DisplayExpr add no visuals.
                foreach (var param in Group.Parameters)
                {
                    if (param.MExpr.DisplayExpr != null)
                    {
                        foreach (var disp in param.MExpr.DisplayExpr.Visuals)
                        {
                            yield return disp;
                        }
                    }
                }
            }
        }

        public IEnumerable<ParamDispObj> Parameters => Group.Parameters;
        /// <summary>
        /// Gives the baseline relative to this object's top. For example, a center-line object at
        /// AbsY 30 with Baseline 5, inside this object at AbsY 10, gives 20 + 5 = 25. It is null
        /// when there is no center-line object or that object has no baseline.
        /// </summary>
        public double? Baseline
        {
            get
            {
                if (CenterLineObj is { Baseline: not null })
                {
                    var cl = CenterLineObj.AbsY - AbsY;
                    return cl + CenterLineObj.Baseline;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the first IHighlightTextSource among the group's children, or null if there is
        /// none.
        /// </summary>
        public IHighlightTextSource TextSource => Group.GetChildren<IHighlightTextSource>().FirstOrDefault();
        /// <summary>
        /// Only Left and Top are set explicitly here; Clear rebuilds the margin the same way.
        /// </summary>
        public SymMargin Margin { get; private set; } = new()
        {
            Left = 0,
            Top = 0
        };

        /// <summary>
        /// The group's ParentObj points back to this object, so children can reach their owner.
        /// </summary>
        public MathObj()
        {
            Group = new MathGroupObj
            {
                ParentObj = this
            };
        }

        public MathObj(int nameId)
        {
            NameID = nameId;
            Group = new MathGroupObj
            {
                ParentObj = this
            };
        }

        /// <summary>
        /// Swaps in a new margin object rather than editing the old one, and drops all background
        /// layers. NameID is kept.
        /// </summary>
        public override void Clear()
        {
            RenderTransparentBackground = false;
            Margin = new SymMargin
            {
                Left = 0,
                Top = 0
            };
            Group.Clear();
            backgroundLayers = null;
            base.Clear();
        }

        public override void Shutdown()
        {
            VisualObject?.Disconnect();
            VisualObject = null;
            Group.Shutdown();
            backgroundLayers = null;
            base.Shutdown();
        }

        /// <summary>
        /// The order matters. Clear runs first, so the margin and background layers parsed
        /// afterwards from the rendering definition are not wiped out. Validate runs last, on the
        /// finished group.
        /// </summary>
        public void Update(int nameId, MathOnlyObj renderingExpr, IClassConverter classConverter, bool renderTransparent)
        {
            Clear();
            NameID = nameId;
            RenderTransparentBackground = renderTransparent;
            Group = new MathGroupObj(renderingExpr, classConverter, this);
            // Parameter 2 of the rendering expression holds its rendering-definition properties.
            var renderingDefinition = renderingExpr.Parameter(2);
            FromRenderingDefinitionProperties(renderingDefinition);
            BuildFormatExpression(GetStyleProperties(null, renderingDefinition));
            styleSettings.Update(renderingExpr, classConverter);
            Validate();
        }

        public void GenerateGridDisplayObject(MathOnlyObj expr)
        {
            Clear();
            NameID = expr.NameID;
            var parameterCount = expr.ParameterCount;
            // Parameters are 1-based, and i is stored as the ParamIndex that GetParam sorts by.
            for (int i = 1; i <= parameterCount; i++)
            {
                var param = expr.Parameter(i);
                Group.AddChild(new ParamDispObj(new MathOnlyObj(param), i));
            }
        }

        /// <summary>
        /// For f with two parameters this adds six children: "f", "(", p1, ",", p2, ")". With no
        /// parameters it adds only the name.
        /// </summary>
        public void GenerateDefaultDisplayObject(MathOnlyObj expr)
        {
            Clear();
            NameID = expr.NameID;
            if (expr.ParameterCount > 0)
            {
                Group.AddChild(new SymStrObj(NameList.GetName(expr.NameID)));
                Group.AddChild(new SymStrObj("("));
                BuildParameters(expr, ",");
                Group.AddChild(new SymStrObj(")"));
            }
            else
            {
                Group.AddChild(new SymStrObj(NameList.GetName(expr.NameID)));
            }
            Group.InitConnects();
        }

        /// <summary>
        /// Puts a separator only between consecutive parameters, so three parameters get two
        /// separators.
        /// </summary>
        private void BuildParameters(MathOnlyObj expr, string pelvetroChar)
        {
            var parameterCount = expr.ParameterCount;
            for (int i = 1; i <= parameterCount; i++)
            {
                var param = expr.Parameter(i);
                Group.AddChild(new ParamDispObj(new MathOnlyObj(param), i));
                if (i < parameterCount)
                {
                    Group.AddChild(new SymStrObj(pelvetroChar));
                }
            }
        }

        /// <summary>
        /// Existing visuals are kept, so repeated calls are harmless.
        /// </summary>
        public void BuildVisuals()
        {
            VisualObject ??= new MathObjVisual(this);
            VisualHighlight ??= new HighlightVisual(this);
        }

        public void AddBackground(int whichLayer, Color color)
        {
            if (backgroundLayers == null)
            {
                backgroundLayers = new ConcurrentDictionary<int, BackgroundLayer>();
            }
            var backgroundRect = new BackgroundLayer(whichLayer, color);
            // TryAdd fails when the layer number already exists. The indexer then replaces that
            // layer, so the newest color wins.
            if (!backgroundLayers.TryAdd(whichLayer, backgroundRect))
            {
                backgroundLayers[whichLayer] = backgroundRect;
            }
        }

        public void RemoveBackground(int whichLayer)
        {
            // Does nothing when no layers were ever added or the layer number is absent.
            backgroundLayers?.Remove(whichLayer, out _);
        }

        /// <summary>
        /// A List property applies its items in order, so a later margin, or a later layer with the
        /// same number, overrides an earlier one.
        /// </summary>
        internal override void FromRenderingDefinitionProperty(MathOnlyObj property)
        {
            if (property.NameID == NamesCode.List)
            {
                foreach (var styleExpr in property)
                {
                    FromStyle(styleExpr);
                }
            }
            else
            {
                FromStyle(property);
            }
        }

        /// <summary>
        /// Style names other than these three are ignored.
        /// </summary>
        private void FromStyle(MathOnlyObj styleExpr)
        {
            if (styleExpr.NameID == NamesStyleSheets.Margin)
            {
                ParseMargin(styleExpr);
            }
            else if (styleExpr.NameID == NamesStyleSheets.BackgroundLayer)
            {
                ParseBackgroundLayer(styleExpr);
            }
            else if (styleExpr.NameID == NamesStyleSheets.Backgroundcolor)
            {
                ParseBackgroundColor(styleExpr);
            }
        }

        private static void ParseBackgroundColor(MathOnlyObj styleExpr)
        {
        }

        /// <summary>
        /// Needs exactly two parameters; any other count is ignored. The layer key is the first
        /// parameter's NameID, not a numeric value, and the second parameter is converted to a
        /// color.
        /// </summary>
        private void ParseBackgroundLayer(MathOnlyObj styleExpr)
        {
            if (styleExpr.ParameterCount == 2)
            {
                var layerExpr = styleExpr.Parameter(1);
                var colorExpr = styleExpr.Parameter(2);
                var layer = layerExpr.NameID;
                var clr = ResourceManager.ConvertExpressionToColor(colorExpr);
                AddBackground(layer, clr);
            }
        }

        /// <summary>
        /// Needs exactly four parameters (left, top, right, bottom); any other count leaves the
        /// margin as it is. A parameter that gives no real value becomes 0. The current margin
        /// object is edited in place.
        /// </summary>
        private void ParseMargin(MathOnlyObj styleExpr)
        {
            if (styleExpr.ParameterCount == 4)
            {
                Margin.Left = styleExpr.Parameter(1).GetReal() ?? 0.0;
                Margin.Top = styleExpr.Parameter(2).GetReal() ?? 0.0;
                Margin.Right = styleExpr.Parameter(3).GetReal() ?? 0.0;
                Margin.Bottom = styleExpr.Parameter(4).GetReal() ?? 0.0;
            }
        }

        public void Validate()
        {
            Group.Validate();
        }

        public override void UpdateParents(PaintObj parent)
        {
            base.UpdateParents(parent);
            Group.UpdateParents(this);
        }

        /// <summary>
        /// Acts only once BuildREVisual has created REVisualObject. It detaches the old children,
        /// reconnects the group, and adds the group's visual as a child.
        /// </summary>
        public override void ConnectREVisuals()
        {
            if (REVisualObject != null)
            {
                REVisualObject.Disconnect();
                Group.ConnectREVisuals();
                REVisualObject.Children.Add(Group.REVisualObject!);
            }
        }

        /// <summary>
        /// Builds this object's render-engine visual and then the group's. ConnectREVisuals links
        /// them afterwards.
        /// </summary>
        public override void BuildREVisual()
        {
            REVisualObject = new MathObjREVisual(this);
            Group.BuildREVisual();
        }

        /// <summary>
        /// Measured from this object's top. For example, a center line of 8 in the center-line
        /// object, with the group's top-left Y at 0 and a top margin of 4, gives 12.
        /// </summary>
        public override double GetCenterLine()
        {
            if (Group.CenterLineObj != null)
            {
                return Group.CenterLineObj.GetCenterLine() + Group.GetCornerY(DispBoxCorner.TL) + Margin.Top;
            }
            return base.GetCenterLine() + Margin.Top;
        }

        public override bool Move(double x, double y, DispBoxCorner corner)
        {
            // The group is always moved to the margin offset inside this object, not to x and y.
            // Only this object itself goes to x and y.
            var moved = Group.Move(Margin.Left, Margin.Top, corner);
            // Putting base.Move before the || keeps it from being skipped. The result is true if
            // either the group or this object moved.
            moved = base.Move(x, y, corner) || moved;
            return moved;
        }

        public override bool Contains(PaintObj dispObject)
        {
            return Group.Contains(dispObject) || base.Contains(dispObject);
        }

        public void SetVisual(MathObjVisual newVisual)
        {
            VisualObject = newVisual;
            VisualObject?.UpdateDisplayObject(this);
        }

        public IEnumerator<MathDispObj> GetEnumerator()
        {
            return Group.GetEnumerator();
        }

        public MathGroupObj GetGroup(MathDispObj displayObject)
        {
            return Group.GetGroup(displayObject);
        }

        public void Rename(int nameId)
        {
            NameID = nameId;
        }

        /// <summary>
        /// paramNum is 1-based after sorting by ParamIndex. For example, with three parameters, 2
        /// returns the one with the second-lowest index and 4 returns null.
        /// </summary>
        public ParamDispObj GetParam(int paramNum)
        {
            var parameters = Parameters.OrderBy(nxt => nxt.ParamIndex).ToList();
            if (parameters.Count < paramNum)
            {
                return null;
            }
            return parameters[paramNum - 1];
        }

        public override void SetScale(double scale)
        {
            base.SetScale(scale);
            Group.SetScale(scale);
        }

        /// <summary>
        /// Does nothing unless SizeChanged is set. The group is placed at the margin offset, given
        /// its default size and measured. It is then placed again, because sizing can disturb its
        /// position, and measured a second time if it still reports a change.
        /// </summary>
        public override void CalculateSize()
        {
            if (SizeChanged)
            {
                Group.LocateAt(Margin.Left, Margin.Top, DispBoxCorner.TL);
                Group.CalculateDefaultSize();
                CalculateGroupSize();
                Group.LocateAt(Margin.Left, Margin.Top, DispBoxCorner.TL);
                if (Group.SizeChanged)
                {
                    CalculateGroupSize();
                }
                SizeChanged = false;
            }
        }

        /// <summary>
        /// For example, a 100×20 group with margins L2, R3, T4 and B5 gives 105×29. THYSize adds
        /// only the top margin.
        /// </summary>
        private void CalculateGroupSize()
        {
            Group.CalculateSize();
            XSize = Group.XSize + Margin.Right + Margin.Left;
            YSize = Group.YSize + Margin.Top + Margin.Bottom;
            THYSize = Group.THYSize + Margin.Top;
        }

        public override void ClearAdorners()
        {
            base.ClearAdorners();
            Group.ClearAdorners();
        }

        public override IEnumerable<IMathAdorner> GetAdorners()
        {
            foreach (var adorner in base.GetAdorners())
            {
                yield return adorner;
            }
            foreach (var adorner in Group.GetAdorners())
            {
                yield return adorner;
            }
        }

        public SymExpression GetParameterAt(Point startPos, Point endPos)
        {
            // Both points must lie in this object's box, otherwise the result is null.
            if (InBox(startPos) && InBox(endPos))
            {
                return Group.GetParameterAt(startPos, endPos);
            }
            return null;
        }

        /// <summary>
        /// The result is always a Rendering expression. It has no parameters when the group gives
        /// null or an empty expression. Otherwise it holds the group's first parameter and then
        /// either the second or None.
        /// </summary>
        public MathOnlyObj ToExpression()
        {
            // No need to Update.  We simple need to get the Group to respond
            var expr = Group.ToExpression();
            var render = new MathOnlyObj(NamesRenderingDefinition.Rendering);
            if (expr != null && expr.ParameterCount > 0)
            {
                render.Add(expr.Parameter(1));
                if (expr.ParameterCount == 2)
                {
                    render.Add(expr.Parameter(2));
                }
                else
                {
                    // None is the second parameter whenever the group expression has one parameter
                    // or more than two, so a non-empty result always has exactly two.
                    render.Add(new MathOnlyObj(NamesCore.None));
                }
            }
            return render;
        }
    }
}
