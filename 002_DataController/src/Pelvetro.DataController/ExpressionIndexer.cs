/*
 * Keeps a flat list of math expressions, each tagged with the ID of the member container it came
 * from, so they can be listed in container order or dropped per container. Add walks a container's
 * content by member type and feeds each expression to AddExpression. AddObjectModuleItem and
 * DeleteObjectModuleItem walk one object item's type definition, function clauses, rendering
 * groups and properties in the same order. Removal happens one expression at a time or by
 * container ID.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.DataController
{
    public class ExpressionIndexer
    {
        /// <summary>
        /// Sorted by container ID on every enumeration rather than stored sorted; OrderBy is
        /// stable, so a container's expressions keep the order they were added in.
        /// </summary>
        public IEnumerable<ExprIndexerItem> ExpressionList {
            get { return exprList.OrderBy(item => item.ContainerId); }
        }
        /// <summary>
        /// Entries stay in insertion order, and an expression added twice appears twice.
        /// </summary>
        private readonly List<ExprIndexerItem> exprList = new List<ExprIndexerItem>();

        internal ExpressionIndexer() { }

        /// <summary>
        /// Returns the expressions alone, in insertion order rather than the container order of
        /// ExpressionList.
        /// </summary>
        internal List<MathOnlyObj> ToList()
        {
            return exprList.Select(e => e.MathOnly).ToList();
        }

        /// <summary>
        /// Only document, unit-test and object modules contribute expressions. A root contributes
        /// only when its member is a DocumentModule, and folders, rendering definitions and any
        /// other member type add nothing.
        /// </summary>
        internal void Add(MemberContainer container)
        {
            switch (container.MemberType) {
                case MemberType.DocumentModule:
                    ProcessDocumentSection(container.Member as DocumentModule, container.ID);
                    break;
                case MemberType.UnitTest:
                    ProcessUnitTestDoc(container.Member as UnitTest, container.ID);
                    break;
                case MemberType.ObjectModule:
                    ProcessObjectModule(container.Member as ObjectModule, container.ID);
                    break;
                case MemberType.Root:
                    if (container.Member is DocumentModule) {
                        ProcessDocumentSection(container.Member as DocumentModule, container.ID);
                    }
                    break;
                case MemberType.Folder:
                case MemberType.RendDef:
                    break;
            }
        }

        internal void AddExpression(MathOnlyObj expr,
            Guid id)
        {
            ExprIndexerItem exprIndexerItem = new ExprIndexerItem(expr, id);
            exprList.Add(exprIndexerItem);
        }

        /// <summary>
        /// Removes only the first matching entry, so an expression added twice leaves one entry
        /// behind; an absent expression is ignored.
        /// </summary>
        internal void Delete(MathOnlyObj expression)
        {
            ExprIndexerItem matchindIndexItem = 
                exprList.FirstOrDefault(e => e.MathOnly == expression);

            if (matchindIndexItem != null) {
                exprList.Remove(matchindIndexItem);
            }
        }

        /// <summary>
        /// Drops every entry tagged with this container's ID, including the namespace wrappers
        /// built in ProcessObjectModule, which no caller holds a reference to.
        /// </summary>
        internal void Delete(MemberContainer container)
        {
            exprList.RemoveAll(e => e.ContainerId == container.ID);
        }

        /// <summary>
        /// Mirrors AddObjectModuleItem step for step, so each expression added there is removed
        /// once; Function may be null, while Groups and Properties are walked without a check.
        /// </summary>
        public void DeleteObjectModuleItem(ObjectModuleItem item)
        {
            Delete(item.Item.TypeDefinition.TypeDefinition);
            if (item.Item.Function != null) {
                foreach (ObjectClause clause in item.Item.Function) {
                    Delete(clause.Clause);
                }
            }
            foreach (RenderingGroupDefinition group in item.Groups) {
                Delete(group.RenderingDefinitionExpr);
                foreach (ObjectRendering objRendering in group.Items) {
                    Delete(objRendering.RenderingGeneratorExpression);
                }
            }
            foreach (ObjectProperty property in item.Item.Properties) {
                Delete(property.Expression);
            }
        }

        /// <summary>
        /// Every expression of the item gets the same id, so a later Delete(MemberContainer) with
        /// that ID removes them together.
        /// </summary>
        public void AddObjectModuleItem(ObjectModuleItem item, Guid id)
        {
            AddExpression(item.Item.TypeDefinition.TypeDefinition, id);
            if (item.Item.Function != null) {
                foreach (ObjectClause clause in item.Item.Function) {
                    AddExpression(clause.Clause, id);
                }
            }
            foreach (RenderingGroupDefinition group in item.Groups) {
                AddExpression(group.RenderingDefinitionExpr, id);
                foreach (ObjectRendering objRendering in group.Items) {
                    AddExpression(objRendering.RenderingGeneratorExpression, id);
                }
            }
            foreach (ObjectProperty property in item.Item.Properties) {
                AddExpression(property.Expression, id);
            }
        }

        private void ProcessDocumentSection(DocumentModule documentSection,
            Guid id)
        {
            foreach (SymExpression expr in documentSection.Expressions) {
                AddExpression(expr.MathExpr, id);
            }
        }

        private void ProcessUnitTestDoc(UnitTest unitTest,
            Guid id)
        {
            foreach (UnitTestInfo unitTestInfo in unitTest.UnitTests) {
                AddExpression(unitTestInfo.UnitTestExpression, id);
            }
        }

        /// <summary>
        /// Before the items of each namespace, a new expression named NamespaceDefinition that
        /// holds the namespace expression is indexed.
        /// </summary>
        private void ProcessObjectModule(ObjectModule objectModule,
            Guid id)
        {
            foreach (ObjectModuleNamespace moduleNamespace in objectModule.Items) {
                MathOnlyObj namespaceExpr =
                    new MathOnlyObj(NamesCode.NamespaceDefinition) {
                        new MathOnlyObj(moduleNamespace.NamespaceExpr)
                    };

                AddExpression(namespaceExpr, id);
                foreach (ObjectModuleItem item in moduleNamespace) {
                    AddObjectModuleItem(item, id);
                }
            }
        }

        private static void RenameMath(MathOnlyObj expr,
            int oldNameId,
            int newNameId)
        {
            if (expr.NameID == oldNameId) {
                expr.Rename(newNameId);
            }
            foreach (MathOnlyObj subExpr in expr) {
                RenameMath(subExpr, oldNameId, newNameId);
            }
        }
    }
}
