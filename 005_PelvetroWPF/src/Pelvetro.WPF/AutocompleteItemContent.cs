/*
 * Represents one autocomplete row: the expression to insert, a name expression shown beside it, an
 * optional keyboard shortcut, child rows shown when expanded, and a highlight flag. Setting the
 * highlight notifies the row's view model. UpdateRendering queues a background
 * GenerateRenderingTask when the expression reports a change. GenerateDisplay regenerates and
 * renders at once. Both regenerate the expression with the module settings and requiredType, and
 * the name with default settings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Windows.Threading;

namespace Pelvetro.WPF
{
    public class AutocompleteItemContent : ContentBase
    {
        public Visibility FirstColumnVisibility { get; set; }
        public string ColumnWidth { get; private set; }

        public string Name { get; set; }
        public MathExpressionContent NameExpression { get; private set; }
        public bool ShowNameExpression { get; set; } = true;

        // Note: expression considers the input name, not the result name. However,
        // the expression may be used to get the name
        public string ExprName
        {
            get
            {
                return Expression.MathExpr.MemberNamespace + "." + Expression.MathExpr.Name;
            }
        }
        public SymExpression Expression { get; }
        public MathOnlyObj MathExpr { get; }

        private readonly string description;

        private bool highlight;
        /// <summary>
        /// The setter always notifies Background and TextForeground, even if the value is
        /// unchanged, and needs ViewModel to be set already.
        /// </summary>
        public bool Highlight
        {
            get
            {
                return this.highlight;
            }
            set
            {
                this.highlight = value;
                ViewModel.OnPropertyChanged(nameof(AutocompleteItemViewModel.Background));
                ViewModel.OnPropertyChanged(nameof(AutocompleteItemViewModel.TextForeground));
            }
        }
        /// <summary>
        /// Null unless the expression is a shortcut wrapper, in which case TextInput and KeyDown in
        /// AutocompleteContent match against it.
        /// </summary>
        public PelvetroGesture Keystroke { get;  }

        /// <summary>
        /// Reflects only Expression, because SetRenderingChanged is forwarded there and the name
        /// expression has no flag of its own.
        /// </summary>
        public override bool RenderingChanged
        {
            get
            { 
                return this.Expression.RenderingChanged; 
            }
        }

        /// <summary>
        /// Set by AutocompleteContent's ExpandItem and CollapseItem to record whether the children
        /// are currently in its NameList.
        /// </summary>
        public bool Expanded;

        readonly ViewModelList<AutocompleteItemViewModel, AutocompleteItemContent> childList = new ViewModelList<AutocompleteItemViewModel, AutocompleteItemContent>();
        MathInfo requiredType;
        public ObservableCollection<AutocompleteItemViewModel> Items
        {
            get
            {
                return childList.Items;
            }
        }

        /// <summary>
        /// Name is taken from the expression as passed, so for a shortcut wrapper it is the
        /// wrapper's name. ViewModel is created last, after every field the view model reads has
        /// been set.
        /// </summary>
        public AutocompleteItemContent(MathOnlyObj nameExpr, SymExpression expr, MathInfo requiredType, string columnwidth, Visibility visibility, string description, ContentBase parentContent)
            : base(parentContent)
        {
            this.Name = expr.MathExpr.Name;
            this.NameExpression = new MathExpressionContent(nameExpr, null, this);
            this.Expression = expr;

            // Setup shortcut info

            MathOnlyObj obj = expr.MathExpr;
            // A shortcut wrapper has exactly two parameters, numbered from 1. The first is the
            // expression the row stands for, and the second builds the gesture. Any other shape
            // uses the expression as is.
            if (obj.NameID == NamesActiveDotCommands.AutocompleteShortcut && obj.ParameterCount == 2)
            { 
                MathExpr = obj.Parameter(1); 
                Keystroke = PelvetroGesture.BuildGesture(obj.Parameter(2));
            }
            else
            { 
                MathExpr = obj; 
            }

            this.requiredType = requiredType;
            this.ColumnWidth = columnwidth;
            this.FirstColumnVisibility = visibility;
            this.description = description;

            UpdateReqiredType();

            // Setup ViewModel here
            ViewModel = new AutocompleteItemViewModel(this);
        }

        public void UpdateNameExpression(MathOnlyObj nameExpr)
        {
            this.NameExpression = new MathExpressionContent(nameExpr, null, this);
        }

        /// <summary>
        /// Replaces a TypeN requirement with the first element of its instance list, but only when
        /// that list is a non-empty Set. Otherwise requiredType is kept.
        /// </summary>
        private void UpdateReqiredType()
        {
            if (requiredType != null && TypeFunctions.IsTypeN(requiredType))
            {
                MathInfo obj = TypeFunctions.GetTypeNInstanceList(requiredType);
                if (obj != null && obj.NameID == NamesCore.Set)
                {
                    if (obj.ParameterCount > 0)
                    {
                        requiredType = obj.Parameter(1);
                    }
                }
            }
        }
        /// <summary>
        /// The flag is cleared right after queuing, so repeated calls before the task runs do not
        /// queue duplicates.
        /// </summary>
        public override void UpdateRendering()
        {
            if (RenderingChanged)
            {
                GenerateRenderingTask task = new GenerateRenderingTask(this, null, DispatcherPriority.Normal);
                task.QueueTask(ThreadedTaskProcessorQueue.Standard);

                SetRenderingChanged(false);
            }
        }

        /// <summary>
        /// Flattens and regenerates both expressions, then rebuilds and renders their visuals
        /// immediately.
        /// </summary>
        internal override void GenerateDisplay(bool normalPriority = true)
        {
            Expression.MathExpr.Flatten(TypeComparer, false);

            DocumentSettingInfo info = new DocumentSettingInfo(BuildModuleSettings(), requiredType);
            Generator.Update(Expression, info, TypeComparer);

            // Generate the name as well
            info = new DocumentSettingInfo();
            Generator.Update(NameExpression.HighlightExpression, info, TypeComparer);

            VisualsChanged();
            RenderVisuals(RenderType.Immediate);
        }

        public override void SetRenderingChanged(bool changed)
        {
            Expression.SetRenderingChanged(changed);
        }

        internal override void SetHighlight()
        {
            Highlight = true;
        }

        internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
        {
            if (excludedItems == null || !excludedItems.Contains(this))
            {
                this.Highlight = false;
            }
        }

        internal void ClearChildren()
        {
            childList.Clear();
        }

        internal void AddChild(AutocompleteItemContent line)
        {
            childList.Add(line);
        }

        /// <summary>
        /// An empty description falls back to namespace, name and parameter count, for example
        /// "Ns.f(2)" for a two-parameter f.
        /// </summary>
        internal string GetToolTip()
        {
            if (description.Length > 0)
                return description;
            else
                return Expression.MathExpr.MemberNamespace + "." + Expression.MathExpr.Name + "(" + Expression.MathExpr.ParameterCount.ToString() + ")";
        }

        internal override void UpdateSize()
        {
            Expression.UpdateSize();
            NameExpression.UpdateSize();
        }

        /// <summary>
        /// Does the same regeneration as GenerateDisplay but leaves out building and rendering the
        /// visuals.
        /// </summary>
        internal override void GenerateDisplayInTask(DispatcherPriority priority)
        {
            Expression.MathExpr.Flatten(TypeComparer, false);

            DocumentSettingInfo info = new DocumentSettingInfo(BuildModuleSettings(), requiredType);
            Generator.Update(Expression, info, TypeComparer);
            info = new DocumentSettingInfo();

            Generator.Update(NameExpression.HighlightExpression, info, TypeComparer);
        }
        public override bool BuildVisuals()
        {
            UpdateSize();
            VisualsChanged();
            RenderVisuals(RenderType.Immediate);
            return true;
        }

        internal override void RenderVisuals(RenderType whichRender)
        {
            Expression.RenderVisuals(whichRender);
            NameExpression.RenderVisuals(whichRender);
        }

        /// <summary>
        /// Each part is rebuilt only when its view model is a VisualViewModel, and the view model
        /// is notified after its display visuals are rebuilt.
        /// </summary>
        private void VisualsChanged()
        {
            if (ViewModel is VisualViewModel vvm)
            {
                Expression.DisplayExpr.BuildVisuals();
                vvm.VisualsChanged();
            }

            if (NameExpression.ViewModel is VisualViewModel nvm)
            {
                NameExpression.HighlightExpression.DisplayExpr.BuildVisuals();
                nvm.VisualsChanged();
            }
        }

        internal override Rect GetDispRect()
        {
            return Expression.GetDispRect();
        }
    }
}
