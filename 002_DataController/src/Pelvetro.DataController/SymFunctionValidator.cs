/*
 * Requires that clauses of functions in the Sym namespace call only functions from the Sym,
 * Internal or Code namespaces. Validate selects the Sym function lists from the build data, and
 * GetSymFunctionErrors visits each enabled clause of their definitions. GetSymClauseErrors walks
 * each clause tree, using IsFunction to decide which nodes are calls and AllowedFunctionCall to
 * test their namespace.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    internal class SymFunctionValidator : IBuildValidator
    {
        private readonly static string validatorName = "Sym Function Validator";
        private readonly SymBuildData buildData;
        public SymFunctionValidator(SymBuildData buildData)
        {
            this.buildData = buildData;
        }
        public IEnumerable<IErrorMessage> Validate()
        {
            foreach (PelvetroObjectTypeList nxtObjDefList in buildData.ObjectList)
            {
                if (IsSymFunction(nxtObjDefList))
                {
                    foreach (IObjectDefinition nxtDefinition in nxtObjDefList.Items)
                    {
                        foreach (IErrorMessage error in GetSymFunctionErrors(nxtDefinition))
                        {
                            yield return error;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Definitions that are not PelvetroObjectDefinition yield nothing. For the rest, every
        /// enabled clause of every function module item is checked, and the error text names the
        /// function as namespace.name.
        /// </summary>
        private IEnumerable<IErrorMessage> GetSymFunctionErrors(IObjectDefinition objDefItem)
        {
            PelvetroObjectDefinition objDef = objDefItem as PelvetroObjectDefinition;
            if (objDef != null)
            {
                foreach (ModuleItemContainer nxtModuleItem in objDef.ModuleItems)
                {
                    if (nxtModuleItem.Item.Function != null)
                    {
                        foreach (ObjectClause nxtClause in nxtModuleItem.Item.Function)
                        {
                            if (nxtClause.Enabled == true)
                            {
                                string objectName = $"{MathCommon.NameList.GetNamespaceName(objDef.NameID)}.{MathCommon.NameList.GetName(objDef.NameID)}";

                                foreach (IErrorMessage nextError in GetSymClauseErrors(nxtClause.Clause, objectName))
                                {
                                    yield return nextError;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Checks the node itself, then recurses into every parameter whatever the result. One
        /// clause can therefore yield several errors, one per disallowed call.
        /// </summary>
        private IEnumerable<IErrorMessage> GetSymClauseErrors(MathOnlyObj expr, string functionName)
        {
            if (IsFunction(expr))
            { 
                if (!AllowedFunctionCall(expr))
                {
                    string message = $"For functions in the Sym namespace, all function calls in clauses must also be in the Sym, Code, or Internal " +
                        $"namespaces. A clause in the function {functionName} calls {expr.MemberNamespace}.{expr.Name}";
                    yield return new ErrorMessage(validatorName, message);
                }
            }
            foreach (MathOnlyObj nextPara in expr)
            {
                foreach (IErrorMessage error in GetSymClauseErrors(nextPara, functionName))
                {
                    yield return error;
                }
            }
        }
        /// <summary>
        /// Exact, case-sensitive comparison against the three allowed namespace names.
        /// </summary>
        private bool AllowedFunctionCall(MathOnlyObj expr)
        {
            if (expr.MemberNamespace == "Sym")
            {
                 return true;
            }
            if (expr.MemberNamespace == "Internal")
            {
                return true;
            }
            if (expr.MemberNamespace == "Code")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A node counts as a call only when the build data has an object type list with the same
        /// NameID and that list is a function. Names missing from the build data are never checked.
        /// </summary>
        private bool IsFunction(MathOnlyObj clauseExpr)
        {
            PelvetroObjectTypeList query = buildData.ObjectList.Where(item => item.NameID == clauseExpr.NameID).FirstOrDefault();
            if (query != null)
            {
                return query.IsFunction;
            }
            return false;
        }
        /// <summary>
        /// Only lists that are functions and whose namespace name is exactly Sym are validated.
        /// </summary>
        private bool IsSymFunction(PelvetroObjectTypeList nxtObjDefList)
        {
            return (MathCommon.NameList.GetNamespaceName(nxtObjDefList.NameID) == "Sym") && nxtObjDefList.IsFunction;
        }
    }
}
