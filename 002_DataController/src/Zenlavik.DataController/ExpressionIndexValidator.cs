/*
 * Cross-checks the expressions held by an ExpressionIndexer against the expressions found in the
 * linked document members, and reports mismatches in both directions. Validate takes a list from
 * the indexer and walks every link, sending each member, by its type, to a helper. Each helper
 * removes every expression it finds from that shared list and yields an error for each one that is
 * not there. Whatever is left after all links were seen was indexed but never found in a document.
 * Since results are yielded lazily, the checks run only as the caller enumerates them.
 */
using System.Collections.Generic;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.DataController {
	public class ExpressionIndexValidator : IBuildValidator {
		private readonly IDataProvider dataProvider;
        private ExpressionIndexer indexerList;
        private readonly List<MemberLink> linkList;

        public ExpressionIndexValidator( ExpressionIndexer indexerList, List<MemberLink> linkList, IDataProvider dataProvider ) {
			this.indexerList = indexerList;
			this.linkList = linkList;
			this.dataProvider = dataProvider;
		}

		public IEnumerable<IErrorMessage> Validate() {
			// This list is shared mutable state: each helper consumes its matches from it.
			// List.Remove drops only the first equal entry, so an expression that occurs twice in
			// the documents must also occur twice in the indexer.
			var exprList = indexerList.ToList();
			foreach (var memberLink in linkList ) {
				// Assembly and reference-list members carry nothing to check, and a Glossary
				// member is checked only when its Member is a DocumentModule.
				switch (memberLink.Child.MemberType) {
					case MemberType.DocumentModule:
						foreach (var m in ProcessDocumentSection(exprList, memberLink.Child.Member as DocumentModule)) {
							yield return m;
						}
						break;
					case MemberType.DocumentUnitTests:
						foreach (var m in ProcessUnitTests(exprList, memberLink.Child.Member as UnitTest)) {
							yield return m;
						}
						break;
					case MemberType.MathLibrary:
						foreach (var m in ProcessObjectModule(exprList, memberLink.Child.Member as ObjectModule)) {
							yield return m;
						}
						break;
					case MemberType.Assembly:
						break;
					case MemberType.AssemblyReferenceList:
						break;
					case MemberType.Glossary:
						if( memberLink.Child.Member is DocumentModule ) {
							foreach (var m in ProcessDocumentSection(exprList, memberLink.Child.Member as DocumentModule)) {
								yield return m;
							}
						}
						break;
				}
			}

			// This runs only after every link has been processed, so each entry still here matched
			// no document expression.
			foreach (var e in exprList) {
				var str = string.Format("The expression {0} was in the indexer, but was not in the document", e.ToString());
				yield return new ApplicationError("Expression validator", str);
			}
		}

		/// <summary>
		/// For each namespace this checks the namespace expression and then, per object, its type
		/// definition, any function clauses and each group's rendering definition, with one error
		/// per missing entry.
		/// </summary>
		private static IEnumerable<IErrorMessage> ProcessObjectModule(List<MathOnlyObj> exprList, ObjectModule objectModule) {
			foreach (var ns in objectModule.Items ) {
				if (!exprList.Remove(ns.NamespaceExpr)) {
					var err = string.Format("The namespace definition {0} in module {1} was not found in the indexer", ns.NamespaceExpr.ToString(), objectModule.Name);
					yield return new ApplicationError( "Expression validator", err);
				}
				foreach( var item in ns ) {
					var objItem = item.Item;
					var td = objItem.TypeDefinition.TypeDefinition;
					if (!exprList.Remove(td)) {
						var err = string.Format("The type definition {0} in the object {1} in module {2} was not found in the indexer", td.ToString(), objItem.Name, objectModule.Name);
						yield return new ApplicationError("Expression validator", err);
					}
					if (objItem.Function != null) {
						foreach (var cl in objItem.Function) {
							if (!exprList.Remove(cl.Clause)) {
								var err = string.Format("The clause {0} in the object {1} in module {2} was not found in the indexer", cl.ToString(), objItem.Name, objectModule.Name);
								yield return new ApplicationError("Expression validator", err);
							}
						}
					}
					foreach (var gp in item.Groups) {
						if (!exprList.Remove(gp.RenderingDefinitionExpr)) {
							var err = string.Format("The rendering definition expression {0} in the object {1} in module {2} was not found in the indexer", gp.RenderingDefinitionExpr.ToString(), objItem.Name, objectModule.Name);
							yield return new ApplicationError("Expression validator", err);
						}
					}
					foreach (var prop in objItem.Properties) {
						if (prop is MathProperty mp) {
							// Math property expressions are consumed when present but raise no
							// error when absent, so they need not be indexed.
							exprList.Remove(mp.Expression);
						}
					}
				}
			}
		}

		private static IEnumerable<IErrorMessage> ProcessUnitTests(List<MathOnlyObj> exprList, UnitTest unitTest) {
			foreach (var u in unitTest.UnitTests) {
				if (!exprList.Remove(u.UnitTestExpression)) {
					var err = string.Format("The expression {0} in unit test document {1} was not found in the indexer", u.UnitTestExpression.ToString(), unitTest.Name);
					yield return new ApplicationError("Expression validator", err);
				}
			}
		}

		private static IEnumerable<IErrorMessage> ProcessDocumentSection(List<MathOnlyObj> exprList, DocumentModule section) {
			foreach (var symExpr in section.Expressions) {
				if (!exprList.Remove(symExpr.MathExpr)) {
					var err = string.Format("The expression {0} in section {1} was not found in the indexer", symExpr.ToString(), section.Name);
					yield return new ApplicationError("Expression validator", err);
				}
			}
		}
	}
}
