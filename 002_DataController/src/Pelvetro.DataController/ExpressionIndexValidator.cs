/*
 * Cross-checks an ExpressionIndexer against the expressions held by the members reached through
 * linkList. Validate copies the indexer into a list, and each Process method removes the
 * expressions its member holds, reporting any it can't find. Whatever is still in the list
 * afterwards is reported as indexed but absent from the document. All Process calls share the one
 * list, so an expression removed for one member is no longer available to later ones.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;


namespace Pelvetro.DataController
{
    public class ExpressionIndexValidator : IBuildValidator
    {
        private ExpressionIndexer indexerList;
        private readonly List<MemberLink> linkList;
        private readonly IDataProvider dataProvider;

        public ExpressionIndexValidator(ExpressionIndexer indexerList, List<MemberLink> linkList, IDataProvider dataProvider )
        {
            this.indexerList = indexerList;
            this.linkList = linkList;
            this.dataProvider = dataProvider;
        }

        public IEnumerable<IErrorMessage> Validate()
        {
            // Working copy that the Process methods shrink; the indexer itself is not modified.
            List<MathOnlyObj> exprList = indexerList.ToList();
            int exprCount = exprList.Count;

            foreach ( MemberLink nxtLink in linkList )
            {
                switch ( nxtLink.Child.MemberType )
                {
                    case MemberType.DocumentModule:
                        foreach ( IErrorMessage error in ProcessDocumentSection( exprList, nxtLink.Child.Member as DocumentModule ) )
                        {
                            yield return error;
                        }
                        break;

                    case MemberType.UnitTest:
                        foreach ( IErrorMessage error in ProcessUnitTests( exprList, nxtLink.Child.Member as UnitTest ) )
                        {
                            yield return error;
                        }
                        break;

                    case MemberType.ObjectModule:
                        foreach ( IErrorMessage error in ProcessObjectModule( exprList, nxtLink.Child.Member as ObjectModule ) )
                        {
                            yield return error;
                        }
                        break;

                    // Root members are checked only when they are DocumentModule instances.
                    case MemberType.Root:
                        if ( nxtLink.Child.Member is DocumentModule )
                        {
                            foreach ( IErrorMessage error in ProcessDocumentSection( exprList, nxtLink.Child.Member as DocumentModule ) )
                            {
                                yield return error;
                            }
                        }
                        break;

                    // Nothing is removed for component models, external file sections or other
                    // member kinds.
                    case MemberType.ComponentModel:
                        break;

                    case MemberType.ExternalFileNameSection:
                        break;

                    default:
                        break;
                }
            }

            // Example: if the indexer holds an expression twice and a section holds it once, the
            // section removes one copy and the other is reported here.
            foreach ( MathOnlyObj expr in exprList )
            {
                string message = $"The expression {expr.ToString()} was in the indexer, but was not in the document";
                yield return new ApplicationError( "Expression validator", message );
            }

        }

        private IEnumerable<IErrorMessage> ProcessObjectModule(List<MathOnlyObj>exprList, ObjectModule objectModule)
        {
            foreach ( ObjectModuleNamespace nextNamespaceItem in objectModule.Items )
            {
                // List.Remove deletes only the first equal entry, so each occurrence in the module
                // needs its own entry in the list or it is reported.
                if ( !exprList.Remove( nextNamespaceItem.NamespaceExpr ) )
                {
                    string message = $"The namespace definition {nextNamespaceItem.NamespaceExpr.ToString()} in module {objectModule.Name} was not found in the indexer";
                    yield return new ApplicationError( "Expression validator", message );
                }

                foreach ( ObjectModuleItem nxtObjectItem in nextNamespaceItem )
                {
                    ModuleItem nxtItem = nxtObjectItem.Item;
                    // Each item's type definition, clauses, rendering definitions and math
                    // properties are checked in that order; only the last are removed without
                    // reporting a miss.
                    MathOnlyObj typeDefExpr = nxtItem.TypeDefinition.TypeDefinition;
                    if ( !exprList.Remove( typeDefExpr ) )
                    {
                        string message = $"The type definition {typeDefExpr.ToString()} in the object {nxtItem.Name} in module {objectModule.Name} was not found in the indexer";
                        yield return new ApplicationError( "Expression validator", message );
                    }

                    if ( nxtItem.Function != null )
                    {
                        foreach ( ObjectClause nextClause in nxtItem.Function )
                        {
                            if ( !exprList.Remove( nextClause.Clause ) )
                            {
                                string message = $"The clause {nextClause.ToString()} in the object {nxtItem.Name} in module {objectModule.Name} was not found in the indexer";
                                yield return new ApplicationError( "Expression validator", message );
                            }
                        }
                    }

                    foreach ( RenderingGroupDefinition renderDef in nxtObjectItem.Groups )
                    {
                        if ( !exprList.Remove( renderDef.RenderingDefinitionExpr ) )
                        {
                             string message = $"The rendering definition expression {renderDef.RenderingDefinitionExpr.ToString()} in the object {nxtItem.Name} in module {objectModule.Name} was not found in the indexer";
                            yield return new ApplicationError( "Expression validator", message );
                        }
                    }

                    // Math property expressions are removed when present, but a missing one yields
                    // no error.
                    foreach ( ObjectProperty nxtProperty in nxtItem.Properties )
                    {
                        if ( (IProperty)nxtProperty is MathProperty mathProp )
                        {
                            exprList.Remove(mathProp.Expression);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Each unit test expression must be in the list; each missing one gives one
        /// ApplicationError naming the test document.
        /// </summary>
        private IEnumerable<IErrorMessage> ProcessUnitTests( List<MathOnlyObj> exprList, UnitTest unitTest )
        {
            foreach ( UnitTestInfo nextTestInfo in unitTest.UnitTests )
            {
                if ( !exprList.Remove( nextTestInfo.UnitTestExpression ) )
                {
                    string message = $"The expression {nextTestInfo.UnitTestExpression.ToString()} in unit test document {unitTest.Name} was not found in the indexer";
                    yield return new ApplicationError( "Expression validator", message );
                }
            }
        }

        /// <summary>
        /// Removes each section expression's MathExpr from the list; the message names the section
        /// and the expression.
        /// </summary>
        private IEnumerable<IErrorMessage> ProcessDocumentSection( List<MathOnlyObj> exprList, DocumentModule section )
        {
            foreach ( SymExpression nextExpr in section.Expressions )
            {
                if ( !exprList.Remove( nextExpr.MathExpr ) )
                {
                    string message = $"The expression {nextExpr.ToString()} in section {section.Name} was not found in the indexer";
                    yield return new ApplicationError( "Expression validator", message );
                }
            }
        }
    }
}
