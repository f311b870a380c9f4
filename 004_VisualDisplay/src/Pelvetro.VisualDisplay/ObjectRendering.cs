using System.Linq;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Represents one rendering option for a particular object.
    /// </summary>
    public class ObjectRendering : XMLRegistered
    {
        /// <summary>
        /// The expression of rendering operators.  Used as the generator for renderings.
        /// </summary>
        /// <remarks>
        /// Used without display notation input expressions passed in.
        /// </remarks>
        public MathOnlyObj RenderingGeneratorExpression;

        /// <summary>
        /// Whether the rendering is a list (mirror group) of rendered objects.
        /// </summary>
        public bool IsListObject => HasListGroup(RenderingGeneratorExpression, MathGroupType.Mirror);

        /// <summary>
        /// The maximum parameter used in the operators of the rendering.
        /// </summary>
        public int ParameterCount => GetMaxParameter(RenderingGeneratorExpression, 0);

        /// <summary>
        /// Initializes the rendering with no generating rendering rule.
        /// </summary>
        public ObjectRendering() : base() { }

        /// <summary>
        /// Initializes the rendering with a generating rendering rule.
        /// </summary>
        /// <param name="renderingGeneratorExpression"></param>
        public ObjectRendering(MathOnlyObj renderingGeneratorExpression) : base()
        {
            RenderingGeneratorExpression = renderingGeneratorExpression;
        }

        /// <summary>
        /// Reads in xml.
        /// </summary>
        /// <param name="xml"></param>
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // Two Sym children mean the generator is the second one. With none or more than two,
            // the current generator is left as it is.
            int childCount = xml.Elements("Sym").Count();
            if (childCount == 1)
            {
                RenderingGeneratorExpression = XMLHelper.BuildObject<MathOnlyObj>(xml.Elements("Sym").ElementAt(0));
            }
            else if (childCount == 2)
            {
                RenderingGeneratorExpression = XMLHelper.BuildObject<MathOnlyObj>(xml.Elements("Sym").ElementAt(1));
            }
        }

        /// <summary>
        /// Generates xml.
        /// </summary>
        public override XElement ToXml()
        {
            XElement result = base.ToXml();
            // The generator must be set before writing. An instance made with the parameterless
            // constructor has none until FromXml or UpdateRendering assigns one.
            result.Add(RenderingGeneratorExpression.ToXml());
            return result;
        }

        /// <summary>
        /// Builds an expression for rendering of the given number of parameters.
        /// </summary>
        /// <param name="nameId"></param>
        /// <returns></returns>
        public MathOnlyObj BuildRenderingExpr(int nameId)
        {
            // This is the highest parameter index in the generator, or 0 when there is no
            // generator.
            int maxParam = GetMaxParameter(RenderingGeneratorExpression, 0);
            MathOnlyObj result = new MathOnlyObj(nameId, maxParam);
            // The list-object shape is a mirror group with a highest parameter of 3, as
            // GenerateListObject builds. For it, parameter 3 is renamed to "...", registered in
            // that parameter's own member namespace.
            if (HasListGroup(RenderingGeneratorExpression, MathGroupType.Mirror) && maxParam == 3)
            {
                MathOnlyObj mirrorGroupParam = result.Parameter(3);
                mirrorGroupParam.Rename(MathCommon.NameList.RegisterName("...", mirrorGroupParam.MemberNamespace));
            }
            return result;
        }

        /// <summary>
        /// Finds the maximum parameter number for parameter index expressions.
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="maxParam"></param>
        /// <returns></returns>
        private static int GetMaxParameter(MathOnlyObj expr, int maxParam)
        {
            // This is a depth-first search seeded with maxParam. For parameters 1, 3 and 2
            // anywhere in the tree it returns 3. The index is read from a parameter's first
            // argument. A parameter node is never searched further.
            if (expr == null)
            {
                return maxParam;
            }
            else if (NamesRenderingDefinition.IsParameter(expr))
            {
                MathOnlyObj paramExpr = expr.Parameter(1);
                // A parameter whose index has no value does not raise the maximum.
                if (paramExpr.Value != null && paramExpr.Value.Value > maxParam)
                {
                    maxParam = (int)paramExpr.Value.Value;
                }
                return maxParam;
            }
            foreach (MathOnlyObj subExpr in expr)
            {
                maxParam = GetMaxParameter(subExpr, maxParam);
            }
            return maxParam;
        }

        /// <summary>
        /// Determines whether a list or mirror group has been used in the rendering.
        /// </summary>
        /// <param name="renderingExpr"></param>
        /// <param name="groupType"></param>
        /// <returns></returns>
        private bool HasListGroup(MathOnlyObj renderingExpr, MathGroupType groupType)
        {
            // This is true at the first GroupType node whose single argument is a mirror group
            // with no arguments.
            if (renderingExpr == null)
            {
                return false;
            }
            else if (renderingExpr.NameID == NamesRenderingDefinition.GroupType && renderingExpr.ParameterCount == 1)
            {
                MathOnlyObj groupTypeExpr = renderingExpr.Parameter(1);
                if (groupTypeExpr.NameID == NamesRenderingDefinition.MirrorGroup && groupTypeExpr.ParameterCount == 0)
                {
                    return true;
                }
            }
            else
            {
                foreach (MathOnlyObj subExpr in renderingExpr)
                {
                    if (HasListGroup(subExpr, groupType))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the generator for the expression.
        /// </summary>
        /// <param name="renderingGenerator"></param>
        public void UpdateRendering(MathOnlyObj renderingGenerator)
        {
            RenderingGeneratorExpression = renderingGenerator;
        }

        /// <summary>
        /// Automatically generates a PSP-like rendering expression for the given expression.
        /// </summary>
        /// <param name="expr"></param>
        /// <returns></returns>
        public static MathOnlyObj GeneratePSPRendering(MathOnlyObj expr)
        {
            // Parameters are laid out left to right with a "?" symbol between neighbours. For 3
            // parameters the components are P1 ? P2 ? P3, which is 5 items and 4 connections.
            MathOnlyObj result = new MathOnlyObj(NamesRenderingDefinition.Rendering);
            MathOnlyObj components = new MathOnlyObj(NamesRenderingDefinition.Components);
            BuildParameters(components, expr.ParameterCount);
            MathOnlyObj connections = BuildConnections(components);
            result.Add(components);
            result.Add(connections);
            return result;
        }

        /// <summary>
        /// Generate properties for horizontal layout of renderings.
        /// </summary>
        /// <param name="components">renderings being laid out</param>
        /// <returns></returns>
        private static MathOnlyObj BuildConnections(MathOnlyObj components)
        {
            MathOnlyObj result = new MathOnlyObj(NamesProperties.Properties);
            // There is one Connect per adjacent pair of components, pairing component index+1 with
            // component index. Fewer than two components give an empty Properties node.
            for (int index = 1; index < components.ParameterCount; index++)
            {
                MathOnlyObj rightObj = components.Parameter(index + 1);
                MathOnlyObj leftObj = components.Parameter(index);
                var rightName = MathLocation.Create(components, rightObj);
                var leftName = MathLocation.Create(components, leftObj);
                MathOnlyObj nextConn = new MathOnlyObj(NamesRenderingDefinition.Connect);
                // The argument order is right location, left location, right corner, left corner,
                // then the two reals. Readers of Connect depend on this order.
                nextConn.Add(rightName.ToExpression());
                nextConn.Add(leftName.ToExpression());
                nextConn.Add(MathDispObj.ToExpressionCorner(WhichCorner(rightObj, true)));
                nextConn.Add(MathDispObj.ToExpressionCorner(WhichCorner(leftObj, false)));
                nextConn.Add(MathCommon.NewReal(2));
                nextConn.Add(MathCommon.NewReal(0));
                result.Add(nextConn);
            }
            return result;
        }

        /// <summary>
        /// Determines which corner to use for an object based on whether it is or
        /// is not a parameter and whether it would be on the left of the connector.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="left"></param>
        /// <returns></returns>
        private static DispBoxCorner WhichCorner(MathOnlyObj param, bool left)
        {
            // Parameter components get CL or CR. Every other component gets ML or MR.
            return NamesRenderingDefinition.IsParameter(param) ? (left ? DispBoxCorner.CL : DispBoxCorner.CR) : (left ? DispBoxCorner.ML : DispBoxCorner.MR);
        }

        /// <summary>
        /// Adds in all parameters and syntax like commas for a component.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="numParam"></param>
        private static void BuildParameters(MathOnlyObj result, int numParam)
        {
            // Separators go only between parameters. Zero parameters add nothing, and one adds no
            // separator.
            for (int paramNum = 1; paramNum <= numParam; paramNum++)
            {
                result.Add(BuildParameter(paramNum));
                if (paramNum < numParam)
                {
                    result.Add(BuildSymbol("?"));
                }
            }
        }

        private static MathOnlyObj BuildParameter(int paramIndex)
        {
            return NamesRenderingDefinition.BuildParameter(MathCommon.NewNumber(paramIndex), null);
        }

        private static MathOnlyObj BuildSymbol(string symbol)
        {
            MathOnlyObj expr = new MathOnlyObj(NamesText.Text);
            expr.Properties.Add(new TextProperty(symbol));
            return NamesRenderingDefinition.BuildSymbolString(expr, null);
        }

        //
        // Special case renderings 
        //
        /// <summary>
        /// Generates list rendering for ObjectModule expressions.
        /// </summary>
        /// <returns></returns>
        public static MathOnlyObj GenerateListObject()
        {
            // The components are parameter 1, a list group around parameter 2 and a mirror group
            // around parameter 3.
            MathOnlyObj result = new MathOnlyObj(NamesRenderingDefinition.Rendering);
            MathOnlyObj components = new MathOnlyObj(NamesRenderingDefinition.Components);
            components.Add(BuildParameter(1));
            components.Add(BuildGroup(MathGroupType.List, 2));
            components.Add(BuildGroup(MathGroupType.Mirror, 3));
            MathOnlyObj connections = BuildConnections(components);
            result.Add(components);
            result.Add(connections);
            return result;
        }

        /// <summary>
        /// Each group holds a comma followed by its parameter, chained by the same horizontal
        /// connections.
        /// </summary>
        private static MathOnlyObj BuildGroup(MathGroupType whichGroup, int paramIndex)
        {
            MathOnlyObj components = new MathOnlyObj(NamesRenderingDefinition.Components);
            components.Add(BuildSymbol(","));
            components.Add(BuildParameter(paramIndex));
            MathOnlyObj connections = BuildConnections(components);
            // Normal groups get no GroupType node. Other groups append one to the connections, the
            // node HasListGroup looks for.
            if (whichGroup != MathGroupType.Normal)
            {
                MathOnlyObj groupTypeExpr = new MathOnlyObj(NamesRenderingDefinition.GroupType);
                groupTypeExpr.Add(new MathOnlyObj(GetGroupType(whichGroup)));
                connections.Add(groupTypeExpr);
            }
            return NamesRenderingDefinition.BuildGroup(components, connections);
        }

        private static int GetGroupType(MathGroupType whichGroup)
        {
            switch (whichGroup)
            {
                case MathGroupType.List:
                    return NamesRenderingDefinition.ListGroup;

                case MathGroupType.Mirror:
                    return NamesRenderingDefinition.MirrorGroup;

                // Normal and any unlisted group type map to NormalGroup.
                default:
                    return NamesRenderingDefinition.NormalGroup;
            }
        }
    }
}
