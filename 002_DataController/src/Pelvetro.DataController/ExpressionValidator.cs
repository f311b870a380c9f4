/*
 * Scans every expression the data provider lists and strips leading "Active" segments from the
 * namespaces of the expression and all its nested parameters. Each stripped name is renamed into
 * the shortened namespace. One message reports how many top-level expressions needed any change.
 */
using System.Collections.Generic;
using System.Linq;

using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    internal class ExpressionValidator : IBuildValidator
    {
        private static readonly string validatorName = "Expression Validator";
        private readonly IDataProvider dataProvider;

        public ExpressionValidator(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
        }

        public IEnumerable<IErrorMessage> Validate()
        {
            int movedCount = 0;
            foreach (ExprIndexerItem nextExpr in dataProvider.ExpressionList)
            {
                MathOnlyObj mathOnly = nextExpr.MathOnly;

                if (FixActiveNamespace(mathOnly))
                {
                    // Counts top-level expressions, not renamed nodes: an expression with three
                    // renamed parameters adds one.
                    movedCount++;
                }
            }

            if (movedCount > 0)
            {
                string message = $"Expressions found in Active namespace - namespace was moved. A total of {movedCount} expressions were moved.";
                yield return new ErrorMessage(ExpressionValidator.validatorName, message);

            }

        }

        /// <summary>
        /// This method fixes expressions that contain the Active namespace. This will stop and error where an attempt is made to register
        /// a name as Active.(NameOfExpr)
        /// </summary>

        private bool FixActiveNamespace(MathOnlyObj expr)
        {
            bool result = false;

            string ns = RemoveActiveNamespace(expr);

            if (ns != expr.MemberNamespace)
            {
                // Registering the same name in the shortened namespace gives the name ID used for
                // the rename.
                int nameID = MathCommon.NameList.RegisterName(expr.Name, ns);
                expr.Rename(nameID);
                result = true;
            }

            // Every parameter is visited even after a change, so all nested names are fixed in one
            // pass and the result is true if any of them changed.
            foreach (MathOnlyObj param in expr)
            {
                if (FixActiveNamespace(param))
                {
                    result = true;
                }
            }

            return result;
        }

        private string RemoveActiveNamespace(MathOnlyObj expr)
        {
            // Example: "Active.Active.Geometry" loses one segment per loop, becoming
            // "Active.Geometry" and then "Geometry". A namespace that is exactly "Active" is kept,
            // since the loop stops when the leading segment is the whole string.
            string result = expr.MemberNamespace;
            string leadingNS = result.Split('.').First();
            while (leadingNS != result && leadingNS == "Active")
            {
                result = result.Substring(leadingNS.Length + 1, result.Length - leadingNS.Length - 1);
                leadingNS = result.Split('.').First();
            }
            return result;
        }
    }
}
