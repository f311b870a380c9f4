/*
 * Holds one unit test expression with its run state, and derives the type comparer used to
 * type-check it. UpdateTypeInferencing gets the declarations the test carries from
 * GetDeclarations, or the provider's defaults when it has none. It then builds a comparer from
 * them and counts the type errors that inference finds. GetDeclarations searches the test
 * depth-first for a declaration expression, builds it, validates it and drops entries that
 * validation marked with a SettingProperty. Only the expression and the disabled flag are saved to
 * XML.
 */
using Zenlavik.Common;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    public class UnitTestInfo : XMLRegistered
    {
        public MathOnlyObj UnitTestExpression;

        public MathOnlyObj ActualResult;

        public UnitTestStatus TestStatus;

        public IErrorMessage ErrorMessage;

        public bool Disabled;

        private ITypeComparer typeComparer = null;

        public ITypeComparer TypeComparer => typeComparer;

        public UnitTestInfo()
        {
            TestStatus = UnitTestStatus.New;
            ErrorMessage = null;
        }

        public UnitTestInfo(MathOnlyObj unitTestExpression)
        {
            UnitTestExpression = unitTestExpression;
            TestStatus = UnitTestStatus.New;
            ErrorMessage = null;
        }

        /// <summary>
        /// Accepts only a UnitTest or Assert node with exactly two parameters.
        /// </summary>
        public bool ValidUnitTest(MathInfo testExpr)
        {
            if (testExpr.NameID == NamesCode.UnitTest && testExpr.ParameterCount == 2)
            {
                return true;
            }

            if (testExpr.NameID == NamesCode.Assert && testExpr.ParameterCount == 2)
            {
                return true;
            }

            return false;

        }

        public int UpdateTypeInferencing(IObjectDataProvider dataProvider, MathBindingList bindingList, MathOnlyObj moduleSettings = null)
        {
            // TypeComparer reports the provider's default until the comparer built from the
            // declarations replaces it.
            this.typeComparer = dataProvider.TypeComparer;
            MathOnlyObj declarations = GetDeclarations(dataProvider, bindingList, moduleSettings);
            this.typeComparer = dataProvider.GetTypeComparer(declarations);
            var inf = TypeInferencer.Inference(this.UnitTestExpression, this.typeComparer, null);
            return inf.CountTypeErrors();
        }

        public MathOnlyObj GetDeclarations(IObjectDataProvider dataProvider, MathBindingList bindingList, MathOnlyObj moduleSettings = null)
        {
            // Declarations found in the test are built into executable form with the given
            // bindings; the unbuilt expression is kept when Build returns null.
            MathInfo mathDeclarationsExpr = GetDeclarationsFromUnitTest(dataProvider);

            if (mathDeclarationsExpr != null)
            {
                MathContext context = new MathContext(dataProvider, dataProvider.TypeComparer);
                var builder = dataProvider.GetExprBuilder(ExprBuilderVersion.Version5);
                MathInfo exec = builder.BuildExecutableExpr(mathDeclarationsExpr, context);
                MathInfo build = builder.Build(exec, bindingList, context, null);
                if (build != null)
                {
                    mathDeclarationsExpr = build;
                }
            }
            else
            {
                mathDeclarationsExpr = dataProvider.GetDefaultDeclarations();
            }

            MathOnlyObj declarations = new MathOnlyObj(mathDeclarationsExpr);
            // Setting properties are cleared before validation, so that HasValidationError does
            // not read leftover ones as validation errors.
            declarations.ClearSettingProperties();
            declarations.ClearHighlight();
            MathOnlyObj validatedDeclarations = dataProvider.ValidateExpression(declarations, moduleSettings);
            // When validation returns null, the unvalidated declarations are used as they are.
            if (validatedDeclarations != null)
            {
                declarations = RemoveInvalidDeclarations(validatedDeclarations);
            }

            return declarations;
        }

        private MathOnlyObj RemoveInvalidDeclarations(MathOnlyObj validatedDeclarations)
        {
            // Keeps the children that have no validation error: one survivor is returned
            // unwrapped, several are wrapped in a new Declarations node, and none gives a None
            // node. For example, three children with one flagged yield a Declarations of two, and
            // with two flagged the remaining child is returned alone.
            if (validatedDeclarations.NameID == NamesCore.Declarations)
            {
                System.Collections.Generic.List<MathOnlyObj> valid = new System.Collections.Generic.List<MathOnlyObj>();
                foreach (MathOnlyObj setting in validatedDeclarations)
                {
                    if (!HasValidationError(setting))
                    {
                        valid.Add(setting);
                    }
                }

                if (valid.Count == 1)
                {
                    return valid[0];
                }

                if (valid.Count > 0)
                {
                    return new MathOnlyObj(NamesCore.Declarations, valid);
                }
            }
            else if (!HasValidationError(validatedDeclarations))
            {
                return validatedDeclarations;
            }

            // Reached when no declaration survives, or when a single flagged expression was
            // validated.
            return new MathOnlyObj(NamesCore.None);
        }

        private bool HasValidationError(MathOnlyObj expr)
        {
            // Any SettingProperty on the expression itself counts as a validation error.
            return expr.Properties.Items.Count(property => property is SettingProperty) > 0;
        }

        private MathInfo GetDeclarationsFromUnitTest(IObjectDataProvider dataProvider)
        {
            // Only a UnitTest node is searched, so an Assert test has no declarations here and
            // gets the provider defaults.
            if (this.UnitTestExpression.NameID == NamesCode.UnitTest && this.UnitTestExpression.ParameterCount == 2)
            {
                var inf = TypeInferencer.Inference(this.UnitTestExpression, dataProvider.TypeComparer, null);
                var declarationExpr = inf.Parameter(1);
                return GetDeclarationExpression(declarationExpr, dataProvider);
            }

            return null;
        }

        private MathInfo GetDeclarationExpression(MathInfo expr, IObjectDataProvider dataProvider)
        {
            // A pre-order, depth-first search: the node is checked before its children, and the
            // first match in child order wins.
            if (IsDeclaration(expr, dataProvider))
            {
                return expr;
            }

            foreach (MathInfo item in expr)
            {
                MathInfo result = GetDeclarationExpression(item, dataProvider);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        private bool IsDeclaration(MathInfo expr, IObjectDataProvider dataProvider)
        {
            // A node counts as a declaration when its own expression type is Declaration, or when
            // any object definition for its name has Declaration as its result type; data nodes
            // never count.
            if (!expr.IsData && expr.ExpressionType.NameID == NamesTypes.Declaration)
            {
                return true;
            }

            if (!expr.IsData)
            {
                var defList = dataProvider.GetObjectDefinitionList(expr.NameID);
                if (defList != null)
                {
                    foreach (IObjectDefinition objDef in defList.Items)
                    {
                        if (objDef.TypeDefinition.ResultType.NameID == NamesTypes.Declaration)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            // Only the value "Disabled" sets the flag; any other value, or no attribute, leaves
            // Disabled as it was.
            XAttribute status = xml.Attribute("Status");
            if (status != null)
            {
                if (status.Value == "Disabled")
                {
                    Disabled = true;
                }
            }

            // The first child element is the test expression; ElementAt throws
            // ArgumentOutOfRangeException when there is none.
            UnitTestExpression = XMLHelper.BuildObject<MathOnlyObj>(xml.Elements().ElementAt(0));
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();
            // TestStatus, ActualResult and ErrorMessage are not written, so they do not carry over
            // through a save and load.
            if (Disabled)
            {
                xml.Add(new XAttribute("Status", "Disabled"));
            }

            xml.Add(UnitTestExpression.ToXml());
            return xml;
        }

    }
}
