/*
 * Turns an expression into a tree of type settings, and for each GetType variant first works out
 * that expression's types. Each Execute checks the parameter count, then wraps the input as
 * MathOnly, solves its types through a term list and applies the result types to the expression.
 * GetTypeObject walks the typed expression into TypeSetting nodes. During that walk it collects
 * instance-list relations from leaf types into one dictionary shared by the whole walk. Those
 * relations are then emitted as a separate "Instance settings:" block paired with the type tree.
 */
using System.Collections.Generic;
using System.Linq;


namespace Pelvetro.Engine
{
    internal abstract class GetTypeBase : TypeFunctionBase
    {
        protected GetTypeBase(int nameId) : base(nameId)
        {
        }
        /// <summary>
        /// Returns the bare type tree when no instance relations were found, otherwise a PlainList
        /// of the type tree followed by the instance block. BuildTypeObject must fill the
        /// dictionary before BuildInstanceLists reads it, so these two calls cannot be swapped.
        /// </summary>
        protected static MathInfo GetTypeObject(MathInfo exprInfo, ITypeComparer typeComparer)
        {
            Dictionary<int, MathInfo> instanceLists = new Dictionary<int, MathInfo>();
            MathInfo type = BuildTypeObject(exprInfo, instanceLists, typeComparer);
            MathInfo inst = BuildInstanceLists(instanceLists, typeComparer);
            if (inst != null)
            {
                type = new MathInfo(NamesCore.PlainList, MathCommon.GetParameters(type, inst, null, null, null),
                    null, Predefined.TypeObject, typeComparer);
            }
            return type;
        }

        /// <summary>
        /// Mirrors the expression's shape. A leaf becomes its TypeSetting alone. A node becomes a
        /// Tree whose first element is its own TypeSetting and whose second is the child's tree for
        /// one parameter, or a PlainList of the trees of all enumerated items for more. For example
        /// g(x) yields Tree[TypeSetting(g), TypeSetting(x)].
        /// </summary>
        private static MathInfo BuildTypeObject(MathInfo exprInfo, Dictionary<int, MathInfo> instanceLists, ITypeComparer typeComparer)
        {
            if(exprInfo.ParameterCount == 0)
            {
                return BuildTypeDefinition(exprInfo, instanceLists, typeComparer);
            }

            List<MathInfo> parameters = new(1) { BuildTypeDefinition(exprInfo, instanceLists, typeComparer) };
            if(exprInfo.ParameterCount > 1)
            {
                List<MathInfo> p = new();
                foreach(MathInfo p2 in exprInfo)
                {
                    p.Add(BuildTypeObject(p2, instanceLists, typeComparer));
                }
                parameters.Add(new MathInfo(NamesCore.PlainList, p, null, Predefined.TypeObject, typeComparer));
            }
            else
            {
                // Parameters are numbered from 1, so this is the single parameter.
                parameters.Add(BuildTypeObject(exprInfo.Parameter(1), instanceLists, typeComparer));
            }

            return new MathInfo(NamesCore.Tree, parameters, null, Predefined.TypeObject, typeComparer);
        }

        /// <summary>
        /// Returns null when the dictionary is empty, which GetTypeObject treats as having no
        /// instance block. A single entry is unwrapped from its list, so two entries give
        /// Tree[head, PlainList[e1, e2]] while one gives Tree[head, e1].
        /// </summary>
        protected static MathInfo BuildInstanceLists(Dictionary<int, MathInfo> instanceLists, ITypeComparer typeComparer)
        {
            IEnumerable<MathInfo> exprs = InstanceExpressions(instanceLists);
            MathInfo list = new MathInfo(NamesCore.PlainList, exprs, null, Predefined.TypeVoid, typeComparer);
            if(list.ParameterCount > 0)
            {
                if (list.ParameterCount == 1)
                {
                    list = list.Parameter(1);
                }

                MathInfo head = new MathInfo(MathCommon.NameList.RegisterName("Instance settings:", "Local"), null, null, Predefined.TypeObject, typeComparer);
                return new MathInfo(NamesCore.Tree, new[] { head, list }, null, Predefined.TypeObject, typeComparer);
            }

            return null;
        }

        /// <summary>
        /// Sorts by the text of each key's name rather than by numeric ID, so keys named b and a,
        /// inserted in that order, come out as a then b.
        /// </summary>
        private static IEnumerable<MathInfo> InstanceExpressions(Dictionary<int, MathInfo> instanceLists)
        {
            foreach(int nameId in instanceLists.Keys.OrderBy(k => MathCommon.NameList.GetName(k)))
            {
                MathInfo expr = instanceLists[nameId];
                yield return expr;
            }
        }

        private static MathInfo BuildTypeDefinition(MathInfo exprInfo, Dictionary<int, MathInfo> instanceLists, ITypeComparer typeComparer)
        {
            MathInfo name = new MathInfo(exprInfo.NameID, null, null, exprInfo.ExpressionType, typeComparer);
            MathInfo type = BuildTypeExpression(exprInfo.ExpressionType, instanceLists, typeComparer);

            List<MathInfo> parameters = new(2) { name, type };

            return new MathInfo(NamesCore.TypeSetting, parameters, null, Predefined.TypeVoid, typeComparer);
        }

        /// <summary>
        /// Rebuilds compound types bottom-up so that relations on nested leaf types are collected
        /// too. Only leaf types are searched for properties.
        /// </summary>
        private static MathInfo BuildTypeExpression(MathInfo exprType, Dictionary<int, MathInfo> instanceLists, ITypeComparer typeComparer)
        {
            if (exprType.ParameterCount > 0)
            {
                exprType = exprType.ReplaceParameterAndType(exprType.Parameters.Select(p => BuildTypeExpression(p, instanceLists, typeComparer)),
                    exprType.ExpressionType, null);
            }
            else
            {
                IEnumerable<MathInfoProperty> properties = null;
                if(exprType.Properties != null)
                {
                    // properties stays null when the type has no properties at all.
                    properties = exprType.Properties.Where(p => p is MathInfoProperty).Cast<MathInfoProperty>().Where(p => p.Expression.NameID == NamesCore.InstanceList);
                }
                if(properties != null)
                {
                    foreach(MathInfoProperty property in properties)
                    {
                        if (property.Expression.NameID == NamesCore.InstanceList && property.Expression.ParameterCount == 1)
                        {
                            MathInfo instanceRelation = property.Expression.Parameter(1);
                            // An equality is stored under the name of its left side. TryAdd keeps
                            // the first relation found for a name and drops later ones.
                            if (instanceRelation.NameID == NamesLogic.Equal && instanceRelation.ParameterCount == 2)
                            {
                                MathInfo child = instanceRelation.Parameter(1);
                                instanceLists.TryAdd(child.NameID, instanceRelation);
                            }
                            else if (instanceRelation.NameID == NamesCore.Set)
                            {
                                // A bare set becomes an equality between this type and the set,
                                // keyed by the type's own name, so both forms end up as Equal
                                // relations in the output.
                                instanceRelation = new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(exprType, instanceRelation, null, null, null),
                                    null, Predefined.TypeBool, typeComparer);
                                instanceLists.TryAdd(exprType.NameID, instanceRelation);
                            }
                        }
                    }
                }
            }

            return exprType;
        }
    }

    internal class GetTypeFunction : GetTypeBase
    {
        public GetTypeFunction() : base(NamesCore.GetTypeID)
        {
        }

        protected GetTypeFunction(int nameId) : base(nameId)
        {
        }

        /// <summary>
        /// Any count other than one or two records an error on the context and returns null instead
        /// of a result.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage($"The GetType function must have one or two parameters."));
                return null;
            }

            return ExecuteGetType(exprInfo, context.TypeComparer);
        }

        /// <summary>
        /// Gets the term list from GetTermList, applies its solution's result types to the term
        /// list's expression, and passes the typed expression to GetTypeObject for formatting.
        /// </summary>
        protected MathInfo ExecuteGetType(MathInfo exprInfo, ITypeComparer typeComparer)
        {
            exprInfo = new MathInfo(new MathOnlyObj(exprInfo), typeComparer); // Convert to MathOnly to ignore type settings

            TermListV45 termLists = GetTermList(exprInfo, typeComparer);
            TypeSolution solution = termLists.Solution;
            return GetTypeObject(termLists.Expr.ApplyTypes(solution.ResultTypes, Predefined.TypeObject), typeComparer);
        }
    }

    /// <summary>
    /// Runs the same pipeline as GetTypeFunction under its own name ID, but accepts exactly two
    /// parameters.
    /// </summary>
    internal class GetTypeWithDeclarations : GetTypeFunction
    {
        public GetTypeWithDeclarations() : base (NamesCore.GetTypeWithDeclarations)
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage($"The GetTypeWithDeclarations function must have two parameters."));
                return null;
            }

            return ExecuteGetType(exprInfo, context.TypeComparer);
        }
    }
    /// <summary>
    /// Applies the same formatting to types solved through GetTermListOld, which receives the whole
    /// context rather than only its type comparer.
    /// </summary>
    internal class GetTypeOldFunction : GetTypeBase
    {
        public GetTypeOldFunction() : base(NamesCore.GetTypeOld)
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage($"The GetTypeOld function must have one or two parameters."));
                return null;
            }

            exprInfo = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer); // Convert to MathOnly to ignore type settings

            TermListV44 termLists = GetTermListOld(exprInfo, context);
            TypeSolution solution = termLists.Solution;
            return GetTypeBase.GetTypeObject(termLists.Expr.ApplyTypes(solution.ResultTypes, Predefined.TypeObject), context.TypeComparer);
        }
    }
}
