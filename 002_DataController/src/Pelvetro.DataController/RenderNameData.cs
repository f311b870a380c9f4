/*
 * Finds the rendering expression used to draw a given expression under a given rendering name. The
 * constructor does all the work: it looks up the object definitions registered for the
 * expression's name and scans their rendering groups for a definition whose name matches. The
 * chosen generator is type-inferred and stored in RenderingGeneratorInfo, which stays null when
 * nothing matches. A matching definition either names a function that produces the rendering, or
 * lists renderings that are chosen by parameter count. List renderings are expanded by copying a
 * mirror group once per extra parameter and adding connections between the copies.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Linq;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    internal class RenderNameData
    {
        //***** Private variables *****
        private readonly IDataProvider dataProvider;
        /// <summary>
        /// The expression being rendered: its name selects the definitions, and its parameter count
        /// selects the rendering.
        /// </summary>
        private readonly MathInfo exprInfo;

        //***** Private functions *****
        private MathInfo BuildRenderingExpression(MathInfo renderingName)
        {
            MathInfo rendering = null;

            // Definitions are tried in ascending order of their type's parameter count, and the
            // first one that yields a rendering wins. With no definition list the result is null.
            IObjectTypeList typeList = dataProvider.GetObjectDefinitionList(exprInfo.NameID);
            if (typeList != null)
            {
                foreach (MathObjectDefinition nxt in typeList.Items.OrderBy((def) => { return def.TypeDefinition.ParameterCount; }))
                {
                    rendering = GetRenderingExpressionFromObjectDefinition(nxt, renderingName);
                    if (rendering != null) break;
                }
            }

            return rendering;
        }

        /// <summary>
        /// Each rendering group whose definition matches the name gets three attempts, in order.
        /// First, a two-parameter definition names a function in parameter 2, which is run on the
        /// expression's parameters. Second, a rendering whose parameter count equals the
        /// expression's is used. Third, any rendering that accepts the count, such as a list
        /// object, is used. The first non-null result is returned; otherwise later groups and
        /// containers are tried.
        /// </summary>
        private MathInfo GetRenderingExpressionFromObjectDefinition(MathObjectDefinition objectDef, MathInfo renderingName)
        {
            MathOnlyObj nameGenerator = new MathOnlyObj(renderingName);

            foreach (ModuleItemContainer container in objectDef.ModuleItems)
            {
                foreach (RenderingGroupDefinition pair in container.ObjectItem.Groups)
                {
                    if (NamesObjectDefinition.IsRenderingDefinition(pair.RenderingDefinitionExpr) &&
                        MatchesRenderingName(pair.RenderingDefinitionExpr.Parameter(1), nameGenerator))
                    {
                        if (pair.RenderingDefinitionExpr.ParameterCount == 2)
                        {
                            //
                            // If we have only 2 rendering expr, must be a function, so process it
                            // This isn't stored in the Items below
                            //
                            MathOnlyObj functionParam = pair.RenderingDefinitionExpr.Parameter(2);

                            // A null function result falls through to the listed renderings of the
                            // same group.
                            MathInfo functionResult = GenerateRendering(functionParam.NameID);
                            if (functionResult != null)
                                return functionResult;
                        }

                        foreach (ObjectRendering nextRendering in pair.Items)
                        {
                            if (IsRenderingParameterCountExactMatch(exprInfo, nextRendering))
                            {
                                MathInfo rendering = BuildRenderingExpressionFromRendering(nextRendering);
                                return rendering;
                            }
                        }

                        // This pass is reached only when no exact match exists, so exact counts
                        // take priority over list objects. Example: for an expression with 3
                        // parameters, with a list rendering of count 1 listed before a rendering
                        // of count 3, the count-3 rendering is chosen.
                        foreach (ObjectRendering nextRendering in pair.Items)
                        {
                            if (IsRenderingParameterCountValid(exprInfo, nextRendering))
                            {
                                MathInfo rendering = BuildRenderingExpressionFromRendering(nextRendering);
                                return rendering;
                            }
                        }
                    }
                }
            }
            return null;
        }

        private static bool IsRenderingParameterCountExactMatch(MathInfo exprInfo, ObjectRendering nxtRendering)
        {
            return exprInfo.ParameterCount == nxtRendering.ParameterCount;
        }

        /// <summary>
        /// A list object accepts any positive parameter count; an expression with zero parameters
        /// matches only a rendering whose count is equal.
        /// </summary>
        private static bool IsRenderingParameterCountValid(MathInfo exprInfo, ObjectRendering nxtRendering)
        {
            if (exprInfo.ParameterCount > 0 && nxtRendering.IsListObject)
                return true;
            return exprInfo.ParameterCount == nxtRendering.ParameterCount;
        }

        /// <summary>
        /// A null rendering gives null. A list object is first expanded to the expression's
        /// parameter count, and the result is then type-inferred.
        /// </summary>
        private MathInfo BuildRenderingExpressionFromRendering(ObjectRendering renderingObject)
        {
            MathInfo rendering = null;
            if (renderingObject != null)
            {
                if (renderingObject.IsListObject)
                {
                    rendering = TypeInferencer.Inference(BuildListObjectRendering(
                        renderingObject.RenderingGeneratorExpression, exprInfo.ParameterCount), dataProvider.TypeComparer);
                }
                else
                    rendering = TypeInferencer.Inference(renderingObject.RenderingGeneratorExpression, dataProvider.TypeComparer);
            }
            return rendering;
        }
        /// <summary>
        /// Acts only when both a List group and a Mirror group are found in the rendering;
        /// otherwise the new object is returned without restructuring.
        /// </summary>
        private static MathOnlyObj BuildListObjectRendering(MathOnlyObj renderingExpr, int numParam)
        {
            // Move of the items relating to the mirror group.
            MathOnlyObj reNew = new MathOnlyObj(renderingExpr);

            MathOnlyObj childGroup = GetListGroup(reNew, MathGroupType.List);
            MathOnlyObj mirrorGroup = GetListGroup(reNew, MathGroupType.Mirror);
            if (childGroup != null && mirrorGroup != null)
            {
                // Two steps up from the mirror group reach the node that holds the components as
                // parameter 1 and the properties as parameter 2.
                MathLocation loc = MathLocation.Create(reNew, mirrorGroup);
                loc.Parent();
                loc.Parent();

                MathOnlyObj mirrorHost = loc.Get(reNew);
                MathOnlyObj mirrorComponents = mirrorHost.Parameter(1);
                MathOnlyObj mirrorProperties = mirrorHost.Parameter(2);

                // Get the connection from mirror properties
                MathLocation mirrorLoc = MathLocation.Create(mirrorComponents, mirrorGroup);
                // The Connect property whose first parameter is the mirror group's location within
                // the components becomes the template for connections between generated copies.
                MathOnlyObj connection = GetConnection(mirrorProperties, mirrorLoc);

                // Remove the connection from mirror properties, we'll build a new set of connections later
                if (connection != null)
                    mirrorProperties.Remove(connection);

                if (mirrorComponents != null)
                {
                    // Remove the mirror group since we'll duplicate it below
                    mirrorComponents.Remove(mirrorGroup);

                    if (numParam == 0)
                    {
                        // If no param then remove the list group, leaving only the mirror group
                        mirrorComponents.Remove(childGroup);
                    }
                    else if (numParam == 1)
                    {
                        // Remove the connection to the list since we added it above, the add will return a new MathOnlyObj
                        MathLocation listLoc = MathLocation.Create(mirrorComponents, childGroup);
                        MathOnlyObj listConnection = GetConnection(mirrorProperties, listLoc);
                        if (listConnection != null)
                            mirrorProperties.Remove(listConnection);

                        mirrorComponents.Remove(childGroup);
                    }
                    else
                    {
                        // For two or more parameters, one mirror copy is appended for each index
                        // from 3 to numParam and numbered with that index, plus a connection from
                        // its position to the previous one. Example: numParam 4 and offset 2 give
                        // copies numbered 3 and 4, with connections at offsetIndex 3 ([3] to [2])
                        // and 4 ([4] to [3]). numParam 2 adds nothing.
                        int offset = mirrorComponents.IndexOf(childGroup);
                        for (int ii = 3; ii <= numParam; ++ii)
                        {
                            AddGroup(mirrorGroup, mirrorComponents, ii);
                            if (connection != null)
                                mirrorProperties = AddConnectProperty(mirrorProperties, connection, ii - 2 + offset);
                        }
                    }
                }

                // Remove unnecessary property
                if (mirrorProperties.NameID == NamesProperties.Properties && mirrorProperties.ParameterCount == 1)
                    mirrorProperties.ReplaceBy(mirrorProperties.Parameter(1));
            }
            return reNew;
        }
        /// <summary>
        /// Matches only Connect properties with exactly six parameters whose first parameter equals
        /// the location expression, and returns the first match or null.
        /// </summary>
        private static MathOnlyObj GetConnection(MathOnlyObj properties, MathLocation mirrorLoc)
        {
            MathOnlyObj locExpression = mirrorLoc.ToExpression();

            foreach (MathOnlyObj nxt in properties)
                if (nxt.NameID == NamesRenderingDefinition.Connect && nxt.ParameterCount == 6 &&
                        nxt.Parameter(1).IsSameAs(locExpression))
                    return nxt;
            return null;
        }
        /// <summary>
        /// Copies the mirror group and sets the first parameter of its first parameter placeholder
        /// to the number i, then appends the copy to components.
        /// </summary>
        private static void AddGroup(MathOnlyObj mirrorGroup, MathOnlyObj components, int i)
        {
            MathOnlyObj copyMirrorGroup = new MathOnlyObj(mirrorGroup);

            MathOnlyObj n = GetParameter(copyMirrorGroup);
            n.Parameter(1).ReplaceBy(MathCommon.NewNumber(i));

            components.Add(copyMirrorGroup);
        }
        /// <summary>
        /// Copies the template connection and rewrites its endpoints: parameter 1 becomes location
        /// [offsetIndex] and parameter 2 becomes [offsetIndex - 1]. With null properties the copy
        /// alone is returned. A Properties node gets the copy appended in place and is returned.
        /// Any other single property is wrapped with the copy in a new Properties node, which the
        /// caller must keep.
        /// </summary>
        private static MathOnlyObj AddConnectProperty(MathOnlyObj properties, MathOnlyObj connection, int offsetIndex)
        {
            // Creates the connection using the list object.
            MathOnlyObj copyConnection = new MathOnlyObj(connection);
            MathOnlyObj paramA = copyConnection.Parameter(1);
            MathOnlyObj paramB = copyConnection.Parameter(2);

            MathLocation loc1 = new MathLocation([offsetIndex]);
            MathLocation loc2 = new MathLocation([offsetIndex - 1]);

            paramA.ReplaceBy(loc1.ToExpression());
            paramB.ReplaceBy(loc2.ToExpression());

            if (properties == null)
                return copyConnection;
            else if (properties.NameID == NamesProperties.Properties)
            {
                properties.Add(copyConnection);
                return properties;
            }
            else
            {
                MathOnlyObj ret = new MathOnlyObj(NamesProperties.Properties);
                ret.Add(properties);
                ret.Add(copyConnection);
                return ret;
            }
        }
        /// <summary>
        /// Depth-first search that returns the first group whose GroupType property names
        /// groupType. Rendering descends into parameter 1 and Components into each child. A group
        /// checks its own properties, either a single GroupType or a Properties list, before
        /// searching its content's children. Other nodes give null.
        /// </summary>
        private static MathOnlyObj GetListGroup(MathOnlyObj renderingExpr, MathGroupType groupType)
        {
            if (renderingExpr.NameID == NamesRenderingDefinition.Rendering &&
                    renderingExpr.ParameterCount > 0)
            {
                MathOnlyObj childGroup = GetListGroup(renderingExpr.Parameter(1), groupType);
                if (childGroup != null)
                    return childGroup;
            }
            else if (renderingExpr.NameID == NamesRenderingDefinition.Components)
            {
                foreach (MathOnlyObj nxt in renderingExpr)
                {
                    MathOnlyObj obj = GetListGroup(nxt, groupType);
                    if (obj != null)
                        return obj;
                }
            }
            else if (NamesRenderingDefinition.IsGroup(renderingExpr))
            {
                if (renderingExpr.ParameterCount == 2)
                {
                    MathOnlyObj properties = renderingExpr.Parameter(2);
                    if (IsGroupTypeProperty(properties, groupType))
                        return renderingExpr;
                    else if (properties.NameID == NamesProperties.Properties)
                    {
                        foreach (MathOnlyObj nxt in properties)
                        {
                            if (IsGroupTypeProperty(nxt, groupType))
                                return renderingExpr;
                        }
                    }
                }

                foreach (MathOnlyObj nxt in renderingExpr.Parameter(1))
                {
                    MathOnlyObj obj = GetListGroup(nxt, groupType);
                    if (obj != null)
                        return obj;
                }
            }
            return null;
        }
        private static bool IsGroupTypeProperty(MathOnlyObj property, MathGroupType groupType)
        {
            // Requires a GroupType property with at least one parameter, whose first parameter
            // names the normal, list or mirror kind being asked for.
            if (property.NameID == NamesRenderingDefinition.GroupType && property.ParameterCount > 0)
            {
                MathOnlyObj p = property.Parameter(1);
                switch (groupType)
                {
                    case MathGroupType.Normal:
                        if (p.NameID == NamesRenderingDefinition.NormalGroup)
                            return true;
                        break;
                    case MathGroupType.List:
                        if (p.NameID == NamesRenderingDefinition.ListGroup)
                            return true;
                        break;
                    case MathGroupType.Mirror:
                        if (p.NameID == NamesRenderingDefinition.MirrorGroup)
                            return true;
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the group's content when it is a parameter placeholder. Otherwise it returns the
        /// first placeholder among the Components children, descending into nested groups, or null.
        /// </summary>
        private static MathOnlyObj GetParameter(MathOnlyObj group)
        {
            if (NamesRenderingDefinition.IsGroup(group))
            {
                MathOnlyObj content = group.Parameter(1);
                if (NamesRenderingDefinition.IsParameter(content))
                    return content;
                else if (content.NameID == NamesRenderingDefinition.Components)
                {
                    foreach (MathOnlyObj nxt in content)
                    {
                        if (NamesRenderingDefinition.IsParameter(nxt))
                            return nxt;
                        else if (NamesRenderingDefinition.IsGroup(nxt))
                        {
                            MathOnlyObj p = GetParameter(nxt);
                            if (p != null)
                                return p;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Names are compared with IsSameAs; a null rName1 matches when rName2 is null or when
        /// rName2 reports itself the same as null.
        /// </summary>
        private static bool MatchesRenderingName(MathOnlyObj rName1, MathOnlyObj rName2)
        {
            if (rName1 != null)
                return rName1.IsSameAs(rName2);
            return rName2 == null || rName2.IsSameAs(rName1);
        }
        /// <summary>
        /// Runs function functionId on the expression's parameters with this provider; used for
        /// function-style rendering definitions, and the result may be null.
        /// </summary>
        public MathInfo GenerateRendering(int functionId)
        {
            return MathContext.ProcessFunction(functionId,
                          MathCommon.GetParameters(exprInfo), dataProvider, dataProvider.TypeComparer);
        }

        //***** Public variables *****
        public MathInfo RenderingGeneratorInfo;

        //***** Constructor *****
        internal RenderNameData(MathInfo exprInfo, MathInfo renderingName, IDataProvider dataProvider)
        {
            this.exprInfo = exprInfo;
            this.dataProvider = dataProvider;

            // Both fields have to be assigned before this call, because the search reads exprInfo
            // and dataProvider.
            RenderingGeneratorInfo = BuildRenderingExpression(renderingName);
        }
    }
}
