/*
 * Turns an expression whose nodes already carry inferred types into a displayable type object. The
 * result is a tree with the expression's shape, where each node becomes a TypeSetting that pairs
 * the node's name with its type. While the types are walked, instance-list properties on leaf
 * types are gathered into a dictionary keyed by name ID. Afterwards they are sorted by name and
 * attached under an "Instance settings:" label. GetTypeObject runs both steps in that order,
 * because BuildInstanceLists only sees what BuildTypeObject has gathered.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    internal abstract class GetTypeBase : TypeFunctionBase
    {
        protected GetTypeBase(int nameId)
            : base(nameId)
        {
        }

        protected MathInfo GetTypeObject(MathInfo exprInfo, ITypeComparer typeComparer)
        {
            // One dictionary is shared by every recursive call below, so at most one instance
            // setting per name ID is kept across the whole expression.
            Dictionary<int, MathInfo> instanceLists = new Dictionary<int, MathInfo>();
            MathInfo typeObj = BuildTypeObject(exprInfo, instanceLists, typeComparer);

            MathInfo instanceListsObj = BuildInstanceLists(instanceLists, typeComparer);

            // With no instance settings the bare type tree is returned; otherwise the result is
            // PlainList(type tree, settings tree).
            if (instanceListsObj != null)
            {
                MathInfo constList = new MathInfo(NamesCore.PlainList, MathCommon.GetParameters(typeObj, instanceListsObj), null, Predefined.TypeObject, typeComparer);

                typeObj = constList;
            }
            return typeObj;
        }

        /// <summary>
        /// A leaf yields only its TypeSetting, a node with one parameter yields Tree(setting,
        /// child), and a node with several yields Tree(setting, PlainList(children)); for f(a, b)
        /// this gives Tree(f:type, [a:type, b:type]).
        /// </summary>
        private MathInfo BuildTypeObject(MathInfo exprInfo, Dictionary<int, MathInfo> instanceLists, ITypeComparer typeComparer)
        {
            if (exprInfo.ParameterCount == 0)
            {
                return BuildTypeDefinition(exprInfo, instanceLists, typeComparer);
            }

            List<MathInfo> treeList = new List<MathInfo>() { BuildTypeDefinition(exprInfo, instanceLists, typeComparer) };

            if (exprInfo.ParameterCount > 1)
            {
                List<MathInfo> parameters = new List<MathInfo>();

                foreach (MathInfo mathInfo in exprInfo)
                {
                    parameters.Add(BuildTypeObject(mathInfo, instanceLists, typeComparer));
                }

                treeList.Add(new MathInfo(NamesCore.PlainList, parameters, null, Predefined.TypeObject, typeComparer));
            }
            else
            {
                // Parameter indexing starts at 1, so this is the only child.
                treeList.Add(BuildTypeObject(exprInfo.Parameter(1), instanceLists, typeComparer));
            }

            return new MathInfo(NamesCore.Tree, treeList, null, Predefined.TypeObject, typeComparer);
        }

        /// <summary>
        /// Returns null when nothing was gathered, which is how GetTypeObject knows not to wrap. A
        /// single setting is unwrapped from its list so the label points straight at it.
        /// </summary>
        protected MathInfo BuildInstanceLists(Dictionary<int, MathInfo> instanceLists, ITypeComparer typeComparer)
        {
            MathInfo list = new MathInfo(NamesCore.PlainList, InstanceExpressions(instanceLists), null, Predefined.TypeVoid, typeComparer);
            if (list.ParameterCount > 0)
            {
                if (list.ParameterCount == 1)
                {
                    list = list.Parameter(1);
                }

                MathInfo label = new MathInfo(MathCommon.NameList.RegisterName("Instance settings:", "Local"), null, null, Predefined.TypeObject, typeComparer);

                return new MathInfo(NamesCore.Tree, new List<MathInfo>() { label, list }, null, Predefined.TypeObject, typeComparer);
            }
            return null;
        }
        private IEnumerable<MathInfo> InstanceExpressions(Dictionary<int, MathInfo> instanceLists)
        {
            // Settings are ordered by their registered name text, not by numeric ID.
            foreach (int key in instanceLists.Keys.OrderBy((k) => MathCommon.NameList.GetName(k)))
            {
                MathInfo instanceListExpr = instanceLists[key];
                yield return instanceListExpr;
            }
        }

        private MathInfo BuildTypeDefinition(MathInfo exprInfo, Dictionary<int, MathInfo> instanceLists, ITypeComparer typeComparer)
        {
            // A copy of the node's name with no parameters, typed with the node's type, forms the
            // left side of the TypeSetting.
            MathInfo defTerm = new MathInfo(exprInfo.NameID, null, null, exprInfo.ExpressionType, typeComparer);

            MathInfo definedTypeExpr = BuildTypeExpression(exprInfo.ExpressionType, instanceLists, typeComparer);
            List<MathInfo> parameters = new List<MathInfo>() { defTerm, definedTypeExpr };

            return new MathInfo(NamesCore.TypeSetting, parameters, null, Predefined.TypeVoid, typeComparer);
        }

        /// <summary>
        /// Compound types are rebuilt bottom-up from recursively processed parameters, so instance
        /// settings are only read from leaf types, which have no parameters.
        /// </summary>
        private static MathInfo BuildTypeExpression(MathInfo exprType, Dictionary<int, MathInfo> instanceLists, ITypeComparer typeComparer)
        {
            if (exprType.ParameterCount > 0)
            {
                exprType = exprType.ReplaceParameterAndType(
                    exprType.Parameters.Select((p) => BuildTypeExpression(p, instanceLists, typeComparer)),
                    exprType.ExpressionType);
            }
            else
            {
                // For unification types get instance settings from isdefined and match
                IEnumerable<MathInfoProperty> defList = null;
                if (exprType.Properties != null)
                {
                    // Only MathInfoProperty entries whose expression is an InstanceList are
                    // considered.
                    defList = exprType.Properties.Where((p) => p is MathInfoProperty).Cast<MathInfoProperty>().Where((p) => p.Expression.NameID == NamesCore.InstanceList);
                }
                if (defList != null)
                {
                    foreach (MathInfoProperty pair in defList)
                    {
                        // The single InstanceList argument is accepted in two forms: an Equal
                        // whose left side names the variable to key on, stored as is, or a Set,
                        // wrapped into Equal(this type, set) and keyed on this type's name ID.
                        if (pair.Expression.NameID == NamesCore.InstanceList &&
                            pair.Expression.ParameterCount == 1)
                        {
                            MathInfo sublistTerm = pair.Expression.Parameter(1);

                            if (sublistTerm.NameID == NamesLogic.Equal &&
                                sublistTerm.ParameterCount == 2)
                            {
                                MathInfo substituteTypeVar = sublistTerm.Parameter(1);
                                // The first setting seen for a name ID wins, and later ones are
                                // skipped instead of making Add throw.
                                if (!instanceLists.ContainsKey(substituteTypeVar.NameID))
                                {
                                    instanceLists.Add(substituteTypeVar.NameID, sublistTerm);
                                }
                            }
                            else if (sublistTerm.NameID == NamesCore.Set)
                            {
                                sublistTerm = new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(exprType, sublistTerm), null, Predefined.TypeBool, typeComparer);

                                if (!instanceLists.ContainsKey(exprType.NameID))
                                {
                                    instanceLists.Add(exprType.NameID, sublistTerm);
                                }
                            }
                        }

                    }
                }
            }

            return exprType;
        }

    }
}
