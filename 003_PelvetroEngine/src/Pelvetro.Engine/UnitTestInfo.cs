/*
 * Holds one unit test expression with its run state, and derives the declarations and type
 * comparer the test is type-checked against. GetDeclarations looks in the second parameter of a
 * UnitTest expression for the first sub-expression typed as a declaration. It builds that through
 * the provider's version 5 expression builder, or falls back to the provider's default
 * declarations, then validates the result and keeps only declarations without validation markers.
 * UpdateTypeInferencing passes those declarations to the provider to get a comparer and counts the
 * type errors in the test. The Disabled flag and the expression are saved to and loaded from XML.
 */
using System.Xml.Linq;

namespace Pelvetro.Engine
{
    /// <summary>
    /// Holds results of a software framework style unit test.
    /// </summary>
    public class UnitTestInfo : XMLRegistered
    {
        private ITypeComparer typeComparer;

        /// <summary>
        /// Null until UpdateTypeInferencing runs.
        /// </summary>
        public ITypeComparer TypeComparer { get { return typeComparer; } }

        public MathOnlyObj UnitTestExpression;
        public MathOnlyObj ActualResult;
        public UnitTestStatus TestStatus;
        public IErrorMessage ErrorMessage;
        public bool Disabled;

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

        public static bool ValidUnitTest(MathInfo testExpr)
        {
            // Both the UnitTest and Assert forms need exactly two parameters; anything else is
            // rejected.
            if (testExpr.NameID == NamesCode.UnitTest && testExpr.ParameterCount == 2)
            {
                return true;
            }
            else if (testExpr.NameID == NamesCode.Assert && testExpr.ParameterCount == 2)
            {
                return true;
            }

            return false;
        }

        public int UpdateTypeInferencing(IObjectDataProvider dataProvider, MathBindingList bindingList, MathOnlyObj moduleSettings = null)
        {
            //We need to reset our type comparer, otherwise we end up with a loop by trying to compare types we haven't gotten the typecomparer for yet.
            this.typeComparer = dataProvider.TypeComparer;

            var declaration = GetDeclarations(dataProvider, bindingList, moduleSettings);
            // The comparer built for these declarations replaces the provider default for the
            // inference below.
            this.typeComparer = dataProvider.GetTypeComparer(declaration);

            var typeInfo = TypeInferencer.Inference(this.UnitTestExpression, this.typeComparer);
            // Returns the number of type errors; zero means the test type-checks.
            return typeInfo.CountTypeErrors();
        }

        public MathOnlyObj GetDeclarations(IObjectDataProvider dataProvider, MathBindingList bindingList, MathOnlyObj moduleSettings = null)
        {
            MathInfo decls = GetDeclarationsFromUnitTest(dataProvider);
            MathInfo? built = null;

            if (decls is not null)
            {
                var context = new MathContext(dataProvider, dataProvider.TypeComparer);
                var builder = dataProvider.GetExprBuilder(ExprBuilderVersion.Version5);

                // The declarations are wrapped in executable frames first, then built against the
                // binding list in a context that uses the provider's default comparer.
                var exprWithFrames = ExprBuilder.BuildExecutableExpr(decls, context);
                built = builder.Build(exprWithFrames, bindingList, context);
            }
            else
            {
                // Used when the test holds no declaration expression or is not a two-parameter
                // UnitTest.
                decls = dataProvider.GetDefaultDeclarations();
            }

            if (built is not null)
            {
                decls = built;
            }

            var newDecls = new MathOnlyObj(decls);
            newDecls.ClearSettingProperties();
            newDecls.ClearHighlight();

            var validatedDeclarations = dataProvider.ValidateExpression(newDecls, moduleSettings);
            // When validation returns null, the unvalidated declarations are returned as they are.
            if(validatedDeclarations is not null)
            {
                newDecls = RemoveInvalidDeclarations(validatedDeclarations);
            }

            return newDecls;
        }

        private static MathOnlyObj RemoveInvalidDeclarations(MathOnlyObj validatedDeclarations)
        {
            if(validatedDeclarations.NameID == NamesCore.Declarations)
            {
                var declarations = new List<MathOnlyObj>();
                foreach (var child in validatedDeclarations)
                {
                    if (!UnitTestInfo.HasValidationError(child))
                    {
                        declarations.Add(child);
                    }
                }

                // For a Declarations node with three children where one has a validation marker, a
                // new Declarations node of two is returned; with two flagged, the single remaining
                // child comes back alone; with all three flagged, None is returned.
                if (declarations.Count == 1)
                {
                    return declarations[0];
                }
                else if (declarations.Count > 0)
                {
                    return new MathOnlyObj(NamesCore.Declarations, declarations);
                }
            }
            else if (!UnitTestInfo.HasValidationError(validatedDeclarations))
            {
                return validatedDeclarations;
            }

            // None is returned when nothing valid remains.
            return new MathOnlyObj(NamesCore.None);
        }

        private static bool HasValidationError(MathOnlyObj expr)
        {
            // Any SettingProperty on the node counts as a validation error.
            return expr.Properties.Items.Any((property) => property is SettingProperty);
        }


        /// <summary>
        /// Finds the declarations within the second parameter of a UnitTest expression
        /// and returns them
        /// </summary>
        private MathInfo GetDeclarationsFromUnitTest(IObjectDataProvider dataProvider)
        {
            // Only the two-parameter UnitTest form carries declarations; Assert and all other
            // forms yield null.
            if (this.UnitTestExpression.NameID == NamesCode.UnitTest && this.UnitTestExpression.ParameterCount == 2)
            {
                var typedMath = TypeInferencer.Inference(this.UnitTestExpression, dataProvider.TypeComparer);
                // Parameter 1 is the second argument, searched after type inference so that
                // IsDeclaration can read expression types.
                var declarations = typedMath.Parameter(1);

                return GetDeclarationExpression(declarations, dataProvider);
            }

            return null;
        }

        private static MathInfo GetDeclarationExpression(MathInfo expr, IObjectDataProvider dataProvider)
        {
            if (IsDeclaration(expr, dataProvider))
            {
                return expr;
            }

            // Searches depth first in pre-order, so the first declaration found, the leftmost and
            // highest one, is returned.
            foreach (var parameter in expr)
            {
                var declarationExpr = GetDeclarationExpression(parameter, dataProvider);
                if(declarationExpr != null)
                {
                    return declarationExpr;
                }
            }

            return null;
        }

        private static bool IsDeclaration(MathInfo expr, IObjectDataProvider dataProvider)
        {
            // Data nodes are never declarations.
            if (!expr.IsData)
            {
                var type = expr.ExpressionType;
                if (type.NameID == NamesTypes.Declaration)
                {
                    return true;
                }
                else
                {
                    // A name also counts as a declaration when any object definition for it has a
                    // Declaration result type.
                    var objs = dataProvider.GetObjectDefinitionList(expr.NameID);
                    if (objs != null)
                    {
                        foreach (var o in objs.Items)
                        {
                            if (o.TypeDefinition.ResultType.NameID == NamesTypes.Declaration)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        #region XMLRegistered Overrides

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            var attr = xml.Attribute(XName.Get(@"Status"));
            // Only the exact value "Disabled" sets the flag; a missing attribute leaves it
            // unchanged.
            if(attr is not null && attr.Value == "Disabled")
            {
                Disabled = true;
            }

            // The test expression is the first child element; ElementAt throws when there is none.
            this.UnitTestExpression = XMLHelper.BuildObject<MathOnlyObj>(xml.Elements().ElementAt(0));
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();

            if (Disabled)
            {
                // The Status attribute is written only for disabled tests, so enabled tests load
                // back with Disabled false.
                xml.Add(new XAttribute(XName.Get(@"Status"), "Disabled"));
            }

            xml.Add(this.UnitTestExpression.ToXml());

            return xml;
        }

        #endregion
    }
}
