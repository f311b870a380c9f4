/*
 * Collects the math expressions of documents, unit tests and object modules into a flat list,
 * tagging each with the ID of the container it came from. Add dispatches on the container's
 * MemberType to a Process method, and every expression ends in AddExpression. Removal works either
 * per expression through Delete(MathOnlyObj), which the object module item methods use in the same
 * order as they add, or per container through Delete(MemberContainer). ExpressionList gives a view
 * sorted by container, while ToList keeps insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.DataController
{
    public class ExpressionIndexer
    {
        /// <summary>
        /// Entries in insertion order; the same expression can appear more than once.
        /// </summary>
        private readonly List<ExprIndexerItem> exprList = new List<ExprIndexerItem>();

        internal ExpressionIndexer()
        {
        }


        /// <summary>
        /// A deferred query that re-sorts the current list on each enumeration; OrderBy is stable,
        /// so expressions of one container keep their insertion order.
        /// </summary>
        public IEnumerable<ExprIndexerItem> ExpressionList { get { return from item in exprList orderby item.ContainerId ascending select item; } }

        /// <summary>
        /// Unlike ExpressionList, this keeps insertion order and returns a new list of the bare
        /// expressions.
        /// </summary>
        internal List<MathOnlyObj> ToList()
        {
            return exprList.Select(e=>e.MathOnly).ToList();
        }
        
        internal int Count { get { return exprList.Count; } }
        
        #region Load Methods
        /// <summary>
        /// Container types not listed in the switch add nothing.
        /// </summary>
        internal void Add(MemberContainer container)
        {
            switch (container.MemberType)
            {
                case MemberType.Document:
                    ProcessDocumentSection(container.Member as DocumentModule, container.ID);
                    break;
                case MemberType.UnitTest:
                    ProcessUnitTestDoc(container.Member as UnitTest, container.ID);
                    break;
                case MemberType.ObjectModule:
                    ProcessObjectModule(container.Member as ObjectModule, container.ID);
                    break;
                case MemberType.LibListMember:
                    // Only a library member that holds a DocumentModule is indexed; any other
                    // member is ignored.
                    if (container.Member is DocumentModule quickDodge) // a library module container has a DocumentModule member, but MemberType.DocumentLibrary isn't the right container type
                    {
                        ProcessDocumentSection(quickDodge, container.ID);
                    }
                    break;
                // Folders and assembly members carry no expressions to index.
                case MemberType.LibListFolder:
                case MemberType.AssemblyMember:
                    break;
            }
        }

        #endregion Load Methods

        #region classes and This crap

        /// <summary>
        /// Only the first entry matching the expression is removed, so an expression added twice
        /// needs two deletes.
        /// </summary>
        internal void Delete(MathOnlyObj expression)
        {
            ExprIndexerItem item = exprList.FirstOrDefault(e => e.MathOnly == expression);
            if (item != null)
            {
                DeleteExpression(item);
            }
        }
        
        /// <summary>
        /// Removes everything indexed under this container, including namespace wrappers that
        /// cannot be deleted one by one.
        /// </summary>
        internal void Delete(MemberContainer container)
        {
            exprList.RemoveAll(e => e.ContainerId == container.ID);
        }
        
        #endregion


        #region Process Methods
        private void ProcessDocumentSection(DocumentModule documentSection, Guid id)
        {
            foreach (SymExpression se in documentSection.Expressions)
            {
                AddExpression(se.MathExpr, id);
            }
        }

        private void ProcessUnitTestDoc(UnitTest unitTest, Guid id)
        {
            foreach(UnitTestInfo utest in unitTest.UnitTests)
            {
                AddExpression(utest.UnitTestExpression, id);
            }
        }

        private void ProcessObjectModule(ObjectModule objectModule, Guid id)
        {
            foreach (ObjectModuleNamespace nspace in objectModule.Items)
            {
                // namespace definition
                MathOnlyObj namespaceObj = new MathOnlyObj(NamesCode.NamespaceDefinition);
                // The wrapper is created here and kept nowhere else, so Delete(MathOnlyObj) cannot
                // reach it, and only Delete(MemberContainer) removes it.
                namespaceObj.Add(new MathOnlyObj(nspace.NamespaceExpr));
                // One namespace definition entry is added before that namespace's items.
                AddExpression(namespaceObj, id);

                foreach (ObjectModuleItem omi in nspace)
                {
                    AddObjectModuleItem(omi, id);
                }
            }
        }

        /// <summary>
        /// Visits the same expressions that AddObjectModuleItem indexes, in the same order: type
        /// definition, function clauses, each rendering group and its renderings, then properties.
        /// The namespace wrapper is left in place.
        /// </summary>
        public void DeleteObjectModuleItem(ObjectModuleItem item)
        {
            Delete(item.Item.TypeDefinition.TypeDefinition);

            if (item.Item.Function != null)
            {
                foreach (ObjectClause oc in item.Item.Function)
                {
                    Delete(oc.Clause);
                }
            }

            foreach (RenderingGroupDefinition group in item.Groups)
            {
                Delete(group.RenderingDefinitionExpr);
                foreach (ObjectRendering rendering in group.Items)
                {
                    Delete(rendering.RenderingGeneratorExpression);
                }
            }

            foreach (ObjectProperty op in item.Item.Properties)
            {
                Delete(op.Expression);
            }
        }

        /// <summary>
        /// Function clauses are skipped when Function is null; groups and properties are iterated
        /// without a null check.
        /// </summary>
        public void AddObjectModuleItem(ObjectModuleItem item, Guid id)
        {
            // objdef
            AddExpression(item.Item.TypeDefinition.TypeDefinition, id);

            if (item.Item.Function != null)
            {
                foreach (ObjectClause oc in item.Item.Function)
                {
                    AddExpression(oc.Clause, id);
                }
            }

            foreach (RenderingGroupDefinition group in item.Groups)
            {
                AddExpression(group.RenderingDefinitionExpr, id);
                foreach (ObjectRendering rendering in group.Items)
                {
                    AddExpression(rendering.RenderingGeneratorExpression, id);
                }
            }

            foreach (ObjectProperty op in item.Item.Properties)
            {
                AddExpression(op.Expression, id);
            }
        }

        #endregion Process Methods


        #region Updating and Finding Methods
        /// <summary>
        /// No duplicate check is done, and isClause does not affect the stored entry.
        /// </summary>
        internal void AddExpression(MathOnlyObj expr, Guid id, bool isClause = false)
        {
            ExprIndexerItem item = new ExprIndexerItem(expr, id);
            exprList.Add(item);
        }

        private void DeleteExpression(ExprIndexerItem item)
        {
            exprList.Remove(item);
        }

        /// <summary>
        /// Walks the tree depth first, renaming every node whose NameID equals oldNameId. For
        /// example, renaming 5 to 7 on a root named 5 with a child named 5 changes both, because
        /// the children are still visited after their parent is renamed.
        /// </summary>
        private void RenameMath(MathOnlyObj expr, int oldNameId, int newNameId)
        {
            if (expr.NameID == oldNameId)
            {
                expr.Rename(newNameId);
            }
            foreach (MathOnlyObj child in expr)
            {
                RenameMath(child, oldNameId, newNameId);
            }
        }
        #endregion
    }
}
