/*
 * Gathers the object definitions for a single name: definitions created from declarations, layered
 * over an optional existing list. Add creates declared entries as Pending, keyed by their
 * type-cleared expression, and Update resolves them. Declared entries are consulted before the
 * existing list, both in Items and in lookups. With no existing list, a lookup picks the closest
 * declared definition by parameter count rather than requiring an exact key match.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
	public class DeclaredObjectTypeList : IObjectTypeList
	{
        /// <summary>
        /// Since a declaration is the only point where they are mapped to types.
        /// </summary>
        private readonly Dictionary<MathInfo, DeclaredObjectDefinition> declaredObjectDefinitions = [];
        /// <summary>
        /// So that the expression name is returned.
        /// </summary>
		private readonly IObjectTypeList? originalDefinition;

		public DeclaredObjectTypeList(int nameId, IObjectTypeList originalDefinition)
		{
            NameID = nameId;
            this.originalDefinition = originalDefinition;
		}

        public int NameID { get; private set; }

        public bool IsFunction => false;

        /// <summary>
        /// True when at least one declared or existing item is valid, so an empty list is not
        /// valid.
        /// </summary>
        public bool IsValid => Items.FirstOrDefault(item => item.IsValid) != null;

        /// <summary>
        /// The existing list's count, or 0 when there is none, plus the number of declared entries.
        /// </summary>
        public int Count => (originalDefinition != null ? originalDefinition.Count : 0) + declaredObjectDefinitions.Count;

        public SymObjectStatus ClauseStatus { get; set; }

        public IEnumerable<IObjectDefinition> Items
		{
			get {
                // Declared definitions are yielded first, so callers iterating Items see them
                // ahead of the existing ones.
                foreach (var item in declaredObjectDefinitions.Values)
                {
                    yield return item;
                }
                if (originalDefinition != null)
                {
                    foreach (var item in originalDefinition.Items)
                    {
                        yield return item;
                    }
                }
            }
		}

		public void Add(MathInfo expr)
		{
			// Expressions for other names are ignored. Adding an expression equal to an earlier
			// one after clearing types keeps the first definition.
			if (expr.NameID == NameID)
			{
				expr = expr.ClearTypes(); // otherwise, we can get T(precedes(Integer, x)) and T(precedes(Integer, y)) if in an axiom or clause or whatever

                if (!declaredObjectDefinitions.ContainsKey(expr)) // this can happen if a function is invoked during update
                {
                    var declaredObjDef = new DeclaredObjectDefinition(expr);
                    declaredObjectDefinitions.Add(expr, declaredObjDef);
                }
			}
		}

		public void Update( IObjectDataProvider dataProvider, ITypeComparer typeComparer, MathInfo declarations)
		{
            foreach (var item in declaredObjectDefinitions.Values)
            {
                // Only Pending and InProgess entries are updated. Each one gets a fresh
                // MathContext, so every lookup reads its Result from its own context.
                if (item.Status == DeclaredObjDefStatus.Pending || item.Status == DeclaredObjDefStatus.InProgess)
                {
                    var context = new MathContext(dataProvider, typeComparer);
                    item.Update(context, declarations);
                }
            }
		}

        public IObjectDefinition? GetObjectDefinition(MathInfo expr) // NonZero(IsGroup(A)) - supplied as given, and IsGroup.HasValue == true, so we produce an error saying IsGroup is not a subset of NonZero(IsGroup).
        {
            var paramList = expr.ClearTypes();

            if (originalDefinition == null)
            {
                // Without an existing list, picks the valid declared definition whose type
                // parameter count exceeds the expression's by the smallest non-negative amount.
                // For a 1-parameter expression and definitions with 3 and 2 parameters, the
                // differences are 2 and 1, so the 2-parameter one wins; on a tie the first one
                // found is kept.
                int minParamDifference = int.MaxValue;
                IObjectDefinition? bestMatch = null;
                foreach (var item in declaredObjectDefinitions.Values.Where(item => item.Status != DeclaredObjDefStatus.Invalid && item.IsValid))
                {
                    var paramDifference = item.TypeDefinition.ParameterCount - expr.ParameterCount;
                    if (paramDifference >= 0 && paramDifference < minParamDifference) // not looking for better, since implied, just the smallest
                    {
                        minParamDifference = paramDifference;
                        bestMatch = item;
                    }
                }
                if (bestMatch != null)
                {
                    return bestMatch;
                }
            }
            else if(declaredObjectDefinitions.TryGetValue(paramList, out var def))
            {
                // With an existing list, only an exact match on the type-cleared expression
                // counts, and only once it has resolved to a valid state.
                if (def.Status != DeclaredObjDefStatus.Invalid && def.IsValid)
                {
                    return def;
                }
            }

            // Falls back to the existing list using the cleared expression. The result is null
            // when there is no existing list and no declared match.
            return originalDefinition?.GetObjectDefinition(paramList);
		}

        public IEnumerable<IObjectDefinition> ConsistentObjectDefinitions(MathInfo expr, bool includeDeprecated = false)
		{
            // A direct match yields that single definition. Otherwise enumeration is handed to the
            // existing list, if there is one.
            var objDef = GetObjectDefinition(expr);
            if (objDef!= null)
            {
                yield return objDef;
            }
            else if (originalDefinition != null)
            {
                foreach (var item in originalDefinition.ConsistentObjectDefinitions(expr, includeDeprecated))
                {
                    yield return item;
                }
            }
		}

		public void GetClauses(List<MathInfo> exprParamTypes, MathFunction function, List<int> documentOrder, ITypeComparer typeComparer)
		{
            originalDefinition?.GetClauses(exprParamTypes, function, documentOrder, typeComparer);
		}

		public void PrioritizeBuild()
		{
            originalDefinition?.PrioritizeBuild();
		}

        public MathInfo ToSym(ITypeComparer typeComparer)
        {
            // Each item, declared ones first, contributes its own ToSym form to a List expression
            // typed as an object.
            var args = Items.Select(objDef => objDef.ToSym(typeComparer));
            return new MathInfo(NamesCode.List, args, null, Predefined.TypeObject, typeComparer);
        }

        public override string ToString()
        {
            var name = MathCommon.NameList.GetName(NameID);
            return $"DeclaredObjectTypeList - {name}";
        }
    }
}
