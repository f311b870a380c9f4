/*
 * Checks how the positioner's document content fits together and produces a readable report.
 * Containers and expressions are gathered from the positioned content list. Each expression is
 * then checked against document containers and margin containers, and each container is checked
 * for emptiness, duplicates and parent links. The constructor runs the check before it creates the
 * view model, and the view model reads the finished text through ValidationNotes.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Collections.Generic;
using System.Text;

namespace Zenlavik.WPF
{
    public class PositionerValidationContent : ContentBase
    {
        private string validationNotes;

        public string ValidationNotes
        {
            get => validationNotes;
            // Only an actual change raises ValidationNotes on the view model.
            set
            {
                if (validationNotes != value)
                {
                    validationNotes = value;
                    ViewModel.OnPropertyChanged("ValidationNotes");
                }
            }
        }

        public PositionerValidationContent(IEnumerable<PositionedContent> contentList, ModuleSettings moduleSettings)
            : base(null)
        {
            // Validate writes the backing field directly, because ViewModel is not assigned until
            // after it returns.
            Validate(contentList, moduleSettings);
            ViewModel = new PositionerValidationViewModel(this);
        }

        private void Validate(IEnumerable<PositionedContent> contentList, ModuleSettings moduleSettings)
        {
            var validationMessages = new List<ErrorMessage>();

            var containers = new List<ExpressionContainer>();
            var allExpressions = new List<SymExpression>();

            // Only container and math-expression items take part; every other kind of positioned
            // content is skipped.
            foreach (var content in contentList)
            {
                if (content is ExpressionContainerContent cc)
                {
                    containers.Add(cc.ExprContainer);
                }
                else if (content is MathExpressionContent em)
                {
                    allExpressions.Add(em.HighlightExpression);
                }
            }

            int expressionsInContainers = 0;
            int expressionsInMargins = 0;
            foreach (var e in allExpressions)
            {
                // An expression whose parent is a container missing from the document is reported.
                // The count below still checks every document container.
                if (e.ParentObj is ExpressionContainer c && !containers.Contains(c))
                {
                    validationMessages.Add(new ErrorMessage($"The container in ParentObj for {e.MathExpr} is not in the document"));
                }

                int containerCount = 0;
                foreach (var container in containers)
                {
                    if (container.Contains(e))
                    {
                        containerCount++;
                    }
                }
                // Zero containers is not an error here; exactly one is counted as placed, and two
                // or more are reported along with the count.
                if (containerCount == 1)
                {
                    expressionsInContainers++;
                }
                else if (containerCount > 1)
                {
                    validationMessages.Add(new ErrorMessage($"Expression {e.MathExpr} is in {containerCount} containers"));
                }

                containerCount = 0;
                // The same count is repeated over the module's horizontal-position containers, and
                // is reported as margin containers.
                foreach (var container in moduleSettings.HorizontalPositionExpr)
                {
                    if (container.Contains(e))
                    {
                        containerCount++;
                    }
                }
                if (containerCount == 1)
                {
                    expressionsInMargins++;
                }
                else if (containerCount > 1)
                {
                    validationMessages.Add(new ErrorMessage($"Expression {e.MathExpr} is in {containerCount} margin containers"));
                }
            }

            var hashDuplicates = new HashSet<PositionedPaintObj>();
            foreach (var container in containers)
            {
                if (container.Count == 0)
                {
                    var name = MathCommon.NameList.GetName(container.ContainerExpr.NameID);
                    validationMessages.Add(new ErrorMessage($"A container for {name} is empty"));
                }
                // The set is reused and cleared for each container, so duplicates are found only
                // within one container, never across containers.
                hashDuplicates.Clear();
                foreach (var po in container)
                {
                    hashDuplicates.Add(po);
                    if (po is SymExpression e)
                    {
                        if (!allExpressions.Contains(e))
                        {
                            // This catches expressions that a container holds but that did not
                            // appear in the positioned content list.
                            validationMessages.Add(new ErrorMessage($"Expression {e.MathExpr} is in a container of {container.Count} items, but is not in the document."));
                        }
                        if (po.ParentObj != container)
                        {
                            validationMessages.Add(new ErrorMessage($"Expression {e.MathExpr} is in a container but its parent object is not the container"));
                        }
                    }
                }
                // For example, a container with 5 entries where one expression appears twice gives
                // a set of 4, and the message reports 1 duplicate in a container with 4 items.
                if (hashDuplicates.Count != container.Count)
                {
                    validationMessages.Add(new ErrorMessage($"There are {container.Count - hashDuplicates.Count} duplicates in the container with {hashDuplicates.Count} items."));
                }
            }

            // The report lists the total expressions, the expressions in exactly one document
            // container, the number of containers and the number of errors. The error texts follow
            // only when there is at least one.
            var sb = new StringBuilder();
            sb.AppendLine($"{allExpressions.Count} total expressions");
            sb.AppendLine();
            sb.AppendLine($"{expressionsInContainers} expressions in document containers");
            sb.AppendLine();
            sb.AppendLine($"{containers.Count} document containers");
            sb.AppendLine();
            sb.AppendLine($"{validationMessages.Count} validation errors");
            if (validationMessages.Count > 0)
            {
                sb.AppendLine();
                foreach (var e in validationMessages)
                {
                    sb.AppendLine(e.Text);

                }
            }
            validationNotes = sb.ToString();
        }
    }
}
