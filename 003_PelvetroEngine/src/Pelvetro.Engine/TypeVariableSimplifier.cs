/*
 * Splits a union or intersection type expression into the type variables left free (TypeVariables)
 * and a chosen part (NewSettingExpr). Each class does all its work in its constructor: it fixes
 * the expression to split in ProcessExpr, fills TypeVariables with candidates and then chooses
 * NewSettingExpr, or sets ProcessExpr to null and empties TypeVariables when no split is kept. The
 * New classes take every child of the setting as a candidate and filter them with subtype checks
 * through ITypeComparer and the TypeConditionList. The other classes search depth-first for a
 * union or intersection node and drop variables found nested inside a map. A caller reads the
 * three fields afterwards and builds TermPair values with MakePair, whose operand order follows
 * the subtype direction or mostGeneral.
 */
namespace Pelvetro.Engine
{
    /// <summary>
    /// State and checks shared by SplitIntersectionNew and SplitUnionNew; NewIsSubtype sets the
    /// direction of every subtype check and of the pair MakePair builds (true for the intersection
    /// splitter, false for the union one).
    /// </summary>
    internal abstract class SplitUnionIntersectionNewBase
    {
        protected readonly Dictionary<MathInfo, MathInfo> settings;
        protected readonly TypeConditionList conditionList;
        internal readonly bool NewIsSubtype;
        /// <summary>
        /// Set by each subclass constructor, not by this base; it decides whether explicit
        /// candidates are preferred when NewSettingExpr is chosen.
        /// </summary>
        protected bool mostGeneral;
        /// <summary>
        /// The setting being split; stays null when the intersection setting holds a nested union
        /// or intersection, and is reset to null when a split would leave nothing in TypeVariables.
        /// </summary>
        internal MathInfo ProcessExpr;
        internal MathInfo NewSettingExpr;
        /// <summary>
        /// Starts as every child of the setting and, after a split, holds the children not moved
        /// into NewSettingExpr.
        /// </summary>
        internal HashSet<MathInfo> TypeVariables = [];

        internal SplitUnionIntersectionNewBase(bool newIsSubtype, Dictionary<MathInfo, MathInfo> settings, TypeConditionList conditionList)
        {
            this.settings = settings;
            NewIsSubtype = newIsSubtype;
            this.conditionList = conditionList;
        }

        /// <summary>
        /// A candidate qualifies if it is a DotU or DotV variable, or if it passes
        /// CanBeRemainingParameter against every member of TypeVariables, itself included, since
        /// both callers draw expr from that same set. With an empty TypeVariables the loop does not
        /// run and the answer is true.
        /// </summary>
        protected bool CanBeRemaining(MathInfo expr, ITypeComparer typeComparer)
        {
            if (TypeVariableProvider.IsDotUVariable(expr) || TypeVariableProvider.IsDotVVariable(expr))
                return true;
            foreach (MathInfo expr2 in TypeVariables)
            {
                if (!CanBeRemainingParameter(expr, expr2, typeComparer))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// When either side is a DotG variable with a condition in conditionList, that side is
        /// replaced by each of its listed type instances in turn, and the test passes if any one
        /// instance passes; an empty instance list therefore fails. expr1 is expanded before expr2,
        /// and a DotG variable without a condition is compared as it stands.
        /// </summary>
        private bool CanBeRemainingParameter(MathInfo expr1, MathInfo expr2, ITypeComparer typeComparer)
        {
            if (TypeVariableProvider.IsDotGVariable(expr1))
            {
                TypeCondition? typeCondition = conditionList.Get(expr1);
                if (typeCondition != null)
                {
                    bool flag = false;
                    foreach (MathInfo expr22 in typeCondition.TypeInstanceList)
                    {
                        if (CanBeRemainingParameter(expr22, expr2, typeComparer))
                        {
                            flag = true;
                            break;
                        }
                    }
                    return flag;
                }
            }
            if (TypeVariableProvider.IsDotGVariable(expr2))
            {
                TypeCondition? typeCondition2 = conditionList.Get(expr2);
                if (typeCondition2 != null)
                {
                    bool flag2 = false;
                    foreach (MathInfo expr23 in typeCondition2.TypeInstanceList)
                    {
                        if (CanBeRemainingParameter(expr1, expr23, typeComparer))
                        {
                            flag2 = true;
                            break;
                        }
                    }
                    return flag2;
                }
            }
            return CanBeSubtype(expr1, expr2, typeComparer);
        }

        /// <summary>
        /// Rejects only a definite No from the comparer; Yes and unknown answers both pass.
        /// NewIsSubtype picks the argument order: false asks IsSubTypeTri(expr1, expr2), true asks
        /// IsSubTypeTri(expr2, expr1).
        /// </summary>
        private bool CanBeSubtype(MathInfo expr1, MathInfo expr2, ITypeComparer typeComparer)
        {
            if (!NewIsSubtype)
            {
                if (typeComparer.IsSubTypeTri(expr1, expr2) == TriState.No)
                    return false;
            }
            if (NewIsSubtype)
            {
                if (typeComparer.IsSubTypeTri(expr2, expr1) == TriState.No)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// NewSettingExpr goes second when NewIsSubtype is false and first when it is true, the
        /// same order CanBeSubtype uses for the candidate.
        /// </summary>
        public TermPair MakePair(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            if (!NewIsSubtype)
                return new TermPair(typeExpr, NewSettingExpr, typeComparer);
            return new TermPair(NewSettingExpr, typeExpr, typeComparer);
        }

        /// <summary>
        /// Checks each item that expr enumerates and answers true as soon as one contains the
        /// intersection or the union name id.
        /// </summary>
        protected bool ContainsUnionIntersection(MathInfo expr)
        {
            foreach (MathInfo info in expr)
            {
                if (info.Contains(NamesCore.TypeIntersection))
                    return true;
                if (info.Contains(NamesCore.TypeUnion))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A type variable is explicit only if it is a DotG variable, a ResultType expression never
        /// is, and an intersection or union is explicit only when all its terms are, checked
        /// recursively; anything else is explicit. Example: an intersection of a DotG variable and
        /// a non-DotG type variable is not explicit, because the second term fails.
        /// </summary>
        protected static bool IsExplicitType(MathInfo expr)
        {
            if (expr.IsTypeVariable)
            {
                return TypeVariableProvider.IsDotGVariable(expr);
            }
            if (expr.NameID == NamesCore.ResultType)
                return false;
            if (expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion)
            {
                foreach (MathInfo term in expr)
                {
                    if (!IsExplicitType(term))
                        return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Splits an intersection setting whose children hold no further union or intersection; the
    /// base is built with NewIsSubtype true.
    /// </summary>
    internal class SplitIntersectionNew: SplitUnionIntersectionNewBase
    {
        internal SplitIntersectionNew(MathInfo setting, bool mostGeneral, Dictionary<MathInfo, MathInfo> settings, TypeConditionList conditionList, ITypeComparer typeComparer)
            :base(true, settings, conditionList)
        {
            this.mostGeneral = mostGeneral;
            // A nested union or intersection leaves the setting unsplit: ProcessExpr stays null
            // and TypeVariables empty.
            if (ContainsUnionIntersection(setting))
                return;
            foreach (MathInfo expr in setting)
                TypeVariables.Add(expr);
            ProcessExpr = setting;
            GetRemainingExpr(typeComparer, NamesCore.TypeIntersection);     
        }

        /// <summary>
        /// Keeps the children that pass CanBeRemaining and sorts them into explicit and
        /// non-explicit candidates. A split is attempted only when at least one non-explicit
        /// candidate exists; otherwise TypeVariables, ProcessExpr and NewSettingExpr stay as the
        /// constructor set them.
        /// </summary>
        protected void GetRemainingExpr(ITypeComparer typeComparer, int exprNameId)
        {
            HashSet<MathInfo> remaining = [];
            HashSet<MathInfo>? remainingExp = null;
            foreach (MathInfo variable in TypeVariables)
            {
                if (CanBeRemaining(variable, typeComparer))
                {
                    if (SplitUnionIntersectionNewBase.IsExplicitType(variable))
                    {
                        remainingExp ??= [];
                        remainingExp.Add(variable);
                    }
                    else
                    {
                        remaining.Add(variable);
                    }
                }
            }
            if (remaining.Count > 0)
            {
                HashSet<MathInfo> remainingExpr;
                // With mostGeneral all explicit candidates are taken together; without it, or when
                // there are none, only the first non-explicit candidate the set enumerates is
                // taken. Example: children A, B, C where A and B are non-explicit candidates and C
                // is explicit; mostGeneral gives NewSettingExpr C and TypeVariables {A, B},
                // otherwise A is chosen and TypeVariables becomes {B, C}.
                if (mostGeneral)
                {
                    if (remainingExp != null)
                    {
                        remainingExpr = remainingExp;
                    }
                    else remainingExpr = [];
                }
                else remainingExpr = [];
                if (remainingExpr.Count == 0)
                {
                    MathInfo expr = remaining.First();
                    remainingExpr.Add(expr);
                }
                // Chosen members leave TypeVariables, so the two sides of the pair never share a
                // member.
                TypeVariables.RemoveWhere(variable => remainingExpr.Contains(variable));
                // The chosen set always has at least one member by now, so whether the split is
                // kept depends on something being left in TypeVariables.
                if (remainingExpr.Count > 0 && TypeVariables.Count > 0)
                {
                    // One chosen member is used as it stands; several are joined under exprNameId
                    // into a new expression of type Predefined.TypeType.
                    if (remainingExpr.Count == 1)
                        NewSettingExpr = remainingExpr.First();
                    else NewSettingExpr = new MathInfo(exprNameId, remainingExpr, null, Predefined.TypeType, typeComparer);
                    return;
                }
                // Every candidate was chosen, so there is nothing on the other side: the setting
                // is dropped and TypeVariables emptied, while NewSettingExpr stays unset.
                ProcessExpr = null;
                TypeVariables.Clear();
            }
        }
    }

    /// <summary>
    /// Union counterpart of SplitIntersectionNew: NewIsSubtype is false, nested unions or
    /// intersections are not screened out, and explicit candidates are preferred when mostGeneral
    /// is false rather than true.
    /// </summary>
    internal class SplitUnionNew: SplitUnionIntersectionNewBase
    {
        internal SplitUnionNew(MathInfo setting, bool mostGeneral, Dictionary<MathInfo, MathInfo> settings, TypeConditionList conditionList, ITypeComparer typeComparer)
          : base(false, settings, conditionList)
        {       
            this.mostGeneral = mostGeneral;
            foreach (MathInfo expr in setting)
                TypeVariables.Add(expr);
            ProcessExpr = setting;
            GetRemainingExpr(typeComparer, NamesCore.TypeUnion);
        }

        /// <summary>
        /// Same steps as SplitIntersectionNew.GetRemainingExpr apart from the mostGeneral test
        /// below.
        /// </summary>
        private void GetRemainingExpr(ITypeComparer typeComparer, int exprNameId)
        {
            HashSet<MathInfo> remaining = [];
            HashSet<MathInfo>? remainingExp = null;
            foreach (MathInfo variable in TypeVariables)
            {
                if (CanBeRemaining(variable, typeComparer))
                {
                    if (SplitUnionIntersectionNewBase.IsExplicitType(variable))
                    {
                        remainingExp ??= [];
                        remainingExp.Add(variable);
                    }
                    else
                    {
                        remaining.Add(variable);
                    }
                }
            }
            if (remaining.Count > 0)
            {
                HashSet<MathInfo> remainingExpr;
                // The preference is the reverse of the intersection case: mostGeneral always takes
                // the first non-explicit candidate, and only without mostGeneral are all explicit
                // candidates taken when any exist.
                if (mostGeneral)
                {
                    remainingExpr = [];
                }
                else
                {
                    if (remainingExp != null)
                    {
                        remainingExpr = remainingExp;
                    }
                    else remainingExpr = [];
                }
                if (remainingExpr.Count == 0)
                {
                    MathInfo expr = remaining.First();
                    remainingExpr.Add(expr);
                }
                TypeVariables.RemoveWhere(variable => remainingExpr.Contains(variable));
                if (remainingExpr.Count > 0 && TypeVariables.Count > 0)
                {
                    if (remainingExpr.Count == 1)
                        NewSettingExpr = remainingExpr.First();
                    else NewSettingExpr = new MathInfo(exprNameId, remainingExpr, null, Predefined.TypeType, typeComparer);
                    return;
                }
                // Reached when all of TypeVariables was chosen; the union is left unsplit.
                ProcessExpr = null;
                TypeVariables.Clear();
            }
        }
    }

    /// <summary>
    /// Shared state for the splitters that search a setting for a union or intersection node and
    /// split off some of its free type variables; mostGeneral decides the operand order in
    /// MakePair.
    /// </summary>
    internal abstract class SplitUnionIntersectionBase
    {
        protected readonly Dictionary<MathInfo, MathInfo> settings;
        protected readonly bool mostGeneral;
        internal MathInfo ProcessExpr;
        internal MathInfo NewSettingExpr;
        internal HashSet<MathInfo> TypeVariables = [];

        internal SplitUnionIntersectionBase(bool mostGeneral, Dictionary<MathInfo, MathInfo> settings)
        {
            this.settings = settings;
            this.mostGeneral = mostGeneral;
        }

        /// <summary>
        /// True when no member of TypeVariables is a DotU or DotV variable, which includes an empty
        /// set.
        /// </summary>
        protected bool AllRAndGVariables()
        {
            foreach (MathInfo expr in TypeVariables)
            {
                if (TypeVariableProvider.IsDotUVariable(expr))
                    return false;
                if (TypeVariableProvider.IsDotVVariable(expr))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Collects the direct parameters of expr that are type variables, have no parameters of
        /// their own and are not keys in settings, replacing whatever TypeVariables held before.
        /// Overrides narrow this further by variable category.
        /// </summary>
        protected virtual void GetRemainingTypeVariables(MathInfo expr)
        {
            TypeVariables.Clear();
            foreach (MathInfo parameter in expr.Parameters)
            {
                if (!settings.ContainsKey(parameter) && parameter.ParameterCount == 0 && parameter.IsTypeVariable)
                    TypeVariables.Add(parameter);
            }
        }

        /// <summary>
        /// Picks NewSettingExpr's members in order of preference: every variable that passes
        /// TypeVariableProvider.IsExplicitType or is DotG, else the first variable named To, else
        /// the first DotV or DotU variable. The split is kept only when both the chosen set and
        /// what is left of TypeVariables are non-empty; otherwise ProcessExpr is nulled and
        /// TypeVariables cleared.
        /// </summary>
        protected void GetRemainingExpr(ITypeComparer typeComparer, int exprNameId)
        {
            HashSet<MathInfo> remaining = new(TypeVariables.Where(variable => TypeVariableProvider.IsExplicitType(variable) || TypeVariableProvider.IsDotGVariable(variable)));
            if (remaining.Count == 0)
            {
                MathInfo? to = TypeVariables.Where(variable => variable.NameID == NamesTypes.To).FirstOrDefault();
                if (to != null)
                    remaining.Add(to);
            }
            if (remaining.Count == 0)
            {
                MathInfo? to = TypeVariables.Where(variable => TypeVariableProvider.IsDotVVariable(variable) || TypeVariableProvider.IsDotUVariable(variable)).FirstOrDefault();
                if (to != null)
                    remaining.Add(to);
            }
            TypeVariables.RemoveWhere(variable => remaining.Contains(variable));
            if (remaining.Count > 0 && TypeVariables.Count > 0)
            {
                if (remaining.Count == 1)
                    NewSettingExpr = remaining.First();
                else NewSettingExpr = new MathInfo(exprNameId, remaining, null, Predefined.TypeType, typeComparer);
                return;
            }
            ProcessExpr = null;
            TypeVariables.Clear();
        }

        /// <summary>
        /// ProcessExpr must be set, since its name id is read. For an intersection, mostGeneral
        /// false puts nxtVariable first and NewSettingExpr second and true swaps them; any other
        /// name id, a union included, uses the opposite order.
        /// </summary>
        public TermPair MakePair(MathInfo nxtVariable, ITypeComparer typeComparer)
        {
            if (ProcessExpr.NameID == NamesCore.TypeIntersection)
            {
                if(!mostGeneral)
                    return new TermPair(nxtVariable, NewSettingExpr, typeComparer);
                return new TermPair(NewSettingExpr, nxtVariable, typeComparer);
            }
            else
            {
                if (!mostGeneral)
                    return new TermPair(NewSettingExpr, nxtVariable, typeComparer);
                return new TermPair(nxtVariable, NewSettingExpr, typeComparer);
            }
        }
    }

    /// <summary>
    /// Splits the first intersection found in setting whose free variables include a DotU or DotV
    /// variable.
    /// </summary>
    internal class SplitIntersection: SplitUnionIntersectionBase
    {
        internal SplitIntersection(MathInfo setting, bool mostGeneral, Dictionary<MathInfo, MathInfo> settings, ITypeComparer typeComparer)
          : base(mostGeneral, settings)
        {
            // The search sets ProcessExpr and leaves TypeVariables filled only together, so a
            // non-empty TypeVariables means an intersection was accepted.
            GetTypeIntersectionExpression(setting);
            if (TypeVariables.Count > 0)
            {
                GetRemainingExpr(typeComparer);
            }
        }

        /// <summary>
        /// Visits children before the node itself and stops at the first intersection accepted, so
        /// a nested intersection is taken before one that encloses it. GetRemainingTypeVariables
        /// replaces TypeVariables at each intersection and a rejected one is cleared, so only the
        /// accepted node's variables survive.
        /// </summary>
        private void GetTypeIntersectionExpression(MathInfo expr)
        {
            foreach (MathInfo term in expr)
            {
                GetTypeIntersectionExpression(term);
                if (ProcessExpr != null)
                    return;
            }

            if (expr.NameID == NamesCore.TypeIntersection)
            {
                GetRemainingTypeVariables(expr);
                if (TypeVariables.Count > 0)
                {
                    // An intersection whose free variables hold no DotU or DotV variable is
                    // skipped, and the search goes on in the parent.
                    if (AllRAndGVariables())
                    {
                        TypeVariables.Clear(); return;
                    }
                    ProcessExpr = expr;
                }
            }
        }

        /// <summary>
        /// Drops variables found nested inside a map within ProcessExpr; if none are left the split
        /// is abandoned. Otherwise all DotR and DotG variables, or failing that the last variable
        /// the set enumerates, become NewSettingExpr and leave TypeVariables. TypeVariables may end
        /// empty, for example when every kept variable was DotR, and ProcessExpr stays set in that
        /// case.
        /// </summary>
        private void GetRemainingExpr(ITypeComparer typeComparer)
        {
            foreach (MathInfo typeVariable in TypeVariables.ToList())
            {
                if (MapContains(typeVariable, ProcessExpr, typeComparer))
                {
                    TypeVariables.Remove(typeVariable);
                }
            }
            if (TypeVariables.Count == 0)
            {
                ProcessExpr = null;
                return;
            }
            HashSet<MathInfo> remaining = new(TypeVariables.Where(variable => TypeVariableProvider.IsDotRVariable(variable) || TypeVariableProvider.IsDotGVariable(variable)));
            if (remaining.Count == 0)
                remaining.Add(TypeVariables.Last());
            TypeVariables.RemoveWhere(variable => remaining.Contains(variable));
            if (remaining.Count == 1)
                NewSettingExpr = remaining.First();
            else NewSettingExpr = new MathInfo(NamesCore.TypeIntersection, remaining, null, Predefined.TypeType, typeComparer);
        }

        /// <summary>
        /// When the comparer says expr is definitely a map, true if some parameter other than
        /// typeVar itself contains typeVar; otherwise the search recurses into the parameters, so
        /// maps at any depth are found. Example: a map whose parameter wraps T reports T, while a
        /// map whose parameter is T alone does not.
        /// </summary>
        private static bool MapContains(MathInfo typeVar, MathInfo expr, ITypeComparer typeComparer)
        {
            if (typeComparer.IsMapTri(expr) == TriState.Yes)
            {
                foreach (MathInfo parameter in expr.Parameters)
                {
                    if (parameter != typeVar && parameter.Contains(typeVar))
                        return true;
                }
            }
            else
            {
                foreach (MathInfo parameter in expr.Parameters)
                {
                    if (MapContains(typeVar, parameter, typeComparer))
                        return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Union counterpart of SplitIntersection, with the same search, filter and choice but union
    /// name ids.
    /// </summary>
    internal class SplitUnion : SplitUnionIntersectionBase
    {    
        internal SplitUnion(MathInfo setting, bool mostGeneral, Dictionary<MathInfo, MathInfo> settings, ITypeComparer typeComparer)
          : base(mostGeneral, settings)
        {
            GetTypeUnionExpression(setting);
            if (TypeVariables.Count > 0)
            {
                GetRemainingExpr(typeComparer);
            }
        }

        /// <summary>
        /// Children-first search that stops at the first union whose free variables include a DotU
        /// or DotV variable; a rejected union clears TypeVariables and the search continues in its
        /// parent.
        /// </summary>
        private void GetTypeUnionExpression(MathInfo expr)
        {
            foreach (MathInfo term in expr)
            {
                GetTypeUnionExpression(term);
                if (ProcessExpr != null)
                    return;
            }

            if (expr.NameID == NamesCore.TypeUnion)
            {
                GetRemainingTypeVariables(expr);
                if (TypeVariables.Count > 0)
                {
                    if (AllRAndGVariables())
                    {
                        TypeVariables.Clear();
                        return;
                    }
                    ProcessExpr = expr;
                }
            }
        }

        /// <summary>
        /// Same steps as SplitIntersection.GetRemainingExpr, joining several chosen variables under
        /// a union.
        /// </summary>
        private void GetRemainingExpr(ITypeComparer typeComparer)
        {
            foreach (MathInfo typeVariable in TypeVariables.ToList())
            {
                if (MapContains(typeVariable, ProcessExpr, typeComparer))
                {
                    TypeVariables.Remove(typeVariable);
                }
            }
            if (TypeVariables.Count == 0)
            {
                ProcessExpr = null;
                return;
            }
            HashSet<MathInfo> remaining = new(TypeVariables.Where(variable => TypeVariableProvider.IsDotRVariable(variable) || TypeVariableProvider.IsDotGVariable(variable)));
            if (remaining.Count == 0)
                remaining.Add(TypeVariables.Last());
            TypeVariables.RemoveWhere(variable => remaining.Contains(variable));
            if (remaining.Count == 1)
                NewSettingExpr = remaining.First();
            else NewSettingExpr = new MathInfo(NamesCore.TypeUnion, remaining, null, Predefined.TypeType, typeComparer);
        }

        /// <summary>
        /// Same map search as in SplitIntersection.
        /// </summary>
        private static bool MapContains(MathInfo typeVar, MathInfo expr, ITypeComparer typeComparer)
        {
            if (typeComparer.IsMapTri(expr) == TriState.Yes)
            {
                foreach (MathInfo parameter in expr.Parameters)
                {
                    if (parameter != typeVar && parameter.Contains(typeVar))
                        return true;
                }
            }
            else
            {
                foreach (MathInfo parameter in expr.Parameters)
                {
                    if (MapContains(typeVar, parameter, typeComparer))
                        return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Splits the first union or intersection in setting that has free variables of the ResultType
    /// category; mostGeneral is fixed to true, which sets the order MakePair uses.
    /// </summary>
    internal class SplitResultType : SplitUnionIntersectionBase
    {
        internal SplitResultType(MathInfo setting, Dictionary<MathInfo, MathInfo> settings, ITypeComparer typeComparer)
            : base(true, settings)
        {
            GetTypeIntersectionUnionExpression(setting);
            if (TypeVariables.Count > 0)
            {
                GetSplitRHS1(ProcessExpr, typeComparer);
            }                 
        }

        /// <summary>
        /// Children-first search like the others, but any union or intersection with at least one
        /// qualifying variable is accepted, with no DotU or DotV test.
        /// </summary>
        private void GetTypeIntersectionUnionExpression(MathInfo expr)
        {
            foreach (MathInfo term in expr)
            {
                GetTypeIntersectionUnionExpression(term);
                if (ProcessExpr != null)
                    return;
            }
            if (expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion)
            {
                GetRemainingTypeVariables(expr);
                if (TypeVariables.Count > 0)
                {
                    ProcessExpr = expr;
                }
            }
        }

        /// <summary>
        /// Same filter as the base, plus the category DefinedType reports for the variable must be
        /// ResultType.
        /// </summary>
        protected override void GetRemainingTypeVariables(MathInfo expr)
        {
            HashSet<TypeCategory> resultCategory = [TypeCategory.ResultType];
            TypeVariables.Clear();
            foreach (MathInfo parameter in expr.Parameters)
            {
                if (!settings.ContainsKey(parameter) && parameter.ParameterCount == 0 && parameter.IsTypeVariable)
                {
                    TypeCategory category = DefinedType.GetVariableCategory(parameter);
                    if (resultCategory.Contains(category))
                        TypeVariables.Add(parameter);
                }
            }
        }

        /// <summary>
        /// NewSettingExpr is built from the whole node: every parameter of expr except the
        /// variables still in TypeVariables after those inside maps are dropped, keeping expr's
        /// name id and expression type. Example: for A ∪ R1 ∪ R2 with result-type variables R1 and
        /// R2, TypeVariables stays {R1, R2} and NewSettingExpr is A; if R2 also sits inside a map
        /// in the node, TypeVariables becomes {R1} and NewSettingExpr is the union of A and R2.
        /// ProcessExpr is not reset here, and NewSettingExpr stays unset when no parameter is left.
        /// </summary>
        private void GetSplitRHS1(MathInfo expr, ITypeComparer typeComparer)
        {
            if (TypeVariables.Count > 0)
            {
                foreach (MathInfo typeVariable in TypeVariables.ToList())
                {
                    if (MapContains(typeVariable, expr, typeComparer))
                    {
                        TypeVariables.Remove(typeVariable);
                    }
                }
                HashSet<MathInfo> remaining = [.. expr.Parameters];
                foreach (MathInfo typeVariable in TypeVariables)
                    remaining.Remove(typeVariable);
                if (remaining.Count > 0)
                {
                    if (remaining.Count == 1)
                        NewSettingExpr = remaining.First();
                    else NewSettingExpr = new MathInfo(expr.NameID, remaining, null, expr.ExpressionType, typeComparer);
                }
            }
        }

        /// <summary>
        /// Same map search as in SplitIntersection.
        /// </summary>
        private static bool MapContains(MathInfo typeVar, MathInfo expr, ITypeComparer typeComparer)
        {
            if (typeComparer.IsMapTri(expr) == TriState.Yes)
            {
                foreach (MathInfo parameter in expr.Parameters)
                {
                    if (parameter != typeVar && parameter.Contains(typeVar))
                        return true;
                }
            }
            else
            {
                foreach (MathInfo parameter in expr.Parameters)
                {
                    if (MapContains(typeVar, parameter, typeComparer))
                        return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Like SplitResultType, but the variable categories that may be split off come from the
    /// caller.
    /// </summary>
    internal class SplitUnionIntersection: SplitUnionIntersectionBase
    {
        /// <summary>
        /// Categories a free variable must belong to in order to be collected into TypeVariables.
        /// </summary>
        private readonly HashSet<TypeCategory> categories;
        internal SplitUnionIntersection(MathInfo setting, HashSet<TypeCategory> categories, Dictionary<MathInfo, MathInfo> settings, ITypeComparer typeComparer)
            :base(true, settings)
        {
            this.categories = categories;
            GetTypeIntersectionUnionExpression(setting);
            if (TypeVariables.Count > 0)
            {
                GetSplitRHS1(ProcessExpr, typeComparer);
            }
        }

        private void GetTypeIntersectionUnionExpression(MathInfo expr)
        {
            foreach (MathInfo term in expr)
            {
                GetTypeIntersectionUnionExpression(term);
                if (ProcessExpr != null)
                    return;
            }
            if (expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion)
            {
                GetRemainingTypeVariables(expr);
                if (TypeVariables.Count > 0)
                {
                    ProcessExpr = expr;
                }
            }
        }

        /// <summary>
        /// Same filter as the base, plus the variable's category must be in categories; an empty
        /// set accepts nothing, so no node is chosen.
        /// </summary>
        protected override void GetRemainingTypeVariables(MathInfo expr)
        {
            TypeVariables.Clear();
            foreach (MathInfo parameter in expr.Parameters)
            {
                if (!settings.ContainsKey(parameter) && parameter.ParameterCount == 0 && parameter.IsTypeVariable)
                {
                    TypeCategory category = DefinedType.GetVariableCategory(parameter);
                    if(categories.Contains(category))
                        TypeVariables.Add(parameter);
                }
            }
        }

        /// <summary>
        /// Builds NewSettingExpr from all parameters of the node except the variables left in
        /// TypeVariables after those inside maps are dropped, keeping the node's name id and
        /// expression type, as SplitResultType does.
        /// </summary>
        private void GetSplitRHS1(MathInfo expr, ITypeComparer typeComparer)
        {
            if (TypeVariables.Count > 0)
            {
                foreach (MathInfo typeVariable in TypeVariables.ToList())
                {
                    if (MapContains(typeVariable, expr, typeComparer))
                    {
                        TypeVariables.Remove(typeVariable);
                    }
                }
                HashSet<MathInfo> remaining = [.. expr.Parameters];
                foreach (MathInfo typeVariable in TypeVariables)
                    remaining.Remove(typeVariable);
                if (remaining.Count > 0)
                {
                    if (remaining.Count == 1)
                        NewSettingExpr = remaining.First();
                    else NewSettingExpr = new MathInfo(expr.NameID, remaining, null, expr.ExpressionType, typeComparer);
                }
            }
        }

        /// <summary>
        /// Same map search as in SplitIntersection.
        /// </summary>
        private static bool MapContains(MathInfo typeVar, MathInfo expr, ITypeComparer typeComparer)
        {
            if (typeComparer.IsMapTri(expr) == TriState.Yes)
            {
                foreach (MathInfo parameter in expr.Parameters)
                {
                    if (parameter != typeVar && parameter.Contains(typeVar))
                        return true;
                }
            }
            else
            {
                foreach (MathInfo parameter in expr.Parameters)
                {
                    if (MapContains(typeVar, parameter, typeComparer))
                        return true;
                }
            }
            return false;
        }
    }
}
