/*
 * View model for one autocomplete row. Every property reads through to the wrapped
 * AutocompleteItemContent, which raises the change notifications, for instance Background when its
 * highlight changes.
 */
using System;
using System.Collections.Generic;

using Pelvetro.VisualDisplay;
using System.Windows;
using System.Windows.Media;
using System.Linq;

namespace Pelvetro.WPF
{
    public class AutocompleteItemViewModel : VisualViewModel
    {
        public string ColumnWidth
        {
            get
            {
                return ItemContent.ColumnWidth;
            }
        }
        public Visibility FirstColumnVisibility
        {
            get
            {
                return ItemContent.FirstColumnVisibility;
            }
        }

        public string Name
        {
            get
            {
                return ItemContent.Name;
            }
        }
        /// <summary>
        /// Returns null when the row hides its name expression, so the bound name view gets no
        /// data.
        /// </summary>
        public MathExpressionViewModel NameExpression
        {
            get
            {
                if (!ItemContent.ShowNameExpression)
                {
                    return null;
                }

                return (MathExpressionViewModel)ItemContent.NameExpression.ViewModel;
            }
        }

        public SymExpression Expression
        {
            get
            {
                return ItemContent.Expression;
            }
        }
        public bool Highlight
        {
            get
            {
                return ItemContent.Highlight;
            }
            set
            {
                ItemContent.Highlight = value;
            }
        }

        public string ImageSource
        {
            get
            {
                return UICommon.GetImageString(ImageType.DownArrow);
            }
        }

        /// <summary>
        /// The expand control appears only for rows that have child rows.
        /// </summary>
        public Visibility ExpandVisibility
        {
            get
            {
                if (ItemContent.Items.Count() > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Brush ExpandColor
        {
            get
            {
                if (this.ItemContent.Items.Count() > 0)
                {
                    return Brushes.AliceBlue;
                }

                return Brushes.Transparent;
            }
        }
        
        /// <summary>
        /// Always the current-text color, whether or not the row is highlighted. Only Background
        /// changes with the highlight.
        /// </summary>
        public Brush TextForeground
        {
            get
            {
                return ResourceManager.GetBrush(ResourceManager.GetDefaultColor(ColorLocation.CurrentText));
            }
        }
        public Brush Background
        {
            get
            {
                if (ItemContent.Highlight)
                {
                    return ResourceManager.GetBrush(ResourceManager.ExpressionHighlightBackground);
                }

                return ResourceManager.GetBrush(ResourceManager.GetDefaultColor(ColorLocation.CurrentBackground));
                
            }
        }

        public IEnumerable<AutocompleteItemViewModel> Items
        {
            get
            {
                return ItemContent.Items;
            }
        }

        /// <summary>
        /// Yields the rendered visuals of the row's main expression only, and nothing when the
        /// expression or its display is not yet built.
        /// </summary>
        public override IEnumerable<ViewModelVisual> Visuals
        {
            get
            {
                if (ItemContent.Expression != null && ItemContent.Expression.DisplayExpr != null)
                {
                    foreach (ViewModelVisual visual in ItemContent.Expression.DisplayExpr.Visuals)
                    {
                        yield return visual;
                    }
                }

                yield break;
            }
        }
        public string ToolTip 
        { 
            get 
            { 
                return ItemContent.GetToolTip(); 
            }
        }

        public override ContentBase Content
        {
            get
            {
                return ItemContent;
            }
        }
        public AutocompleteItemContent ItemContent { get; }

        /// <summary>
        /// The content object creates this view model in its own constructor and stores it as its
        /// ViewModel.
        /// </summary>
        public AutocompleteItemViewModel(AutocompleteItemContent contentItem)
        {
            ItemContent = contentItem;
        }
    }
}
