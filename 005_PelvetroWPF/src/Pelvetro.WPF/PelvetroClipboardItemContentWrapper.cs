using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary> 
    /// The Math Expression Clipboard item Math Only Content. 
    /// </summary> 
    public class PelvetroClipboardItemContent : ContentBase
    {
        /// <summary>
        /// The clipboard item shown by this content.
        /// </summary>
        public SymExpressionClipboardItem Item;

        /// <summary> 
        /// The ImageSource for the copy button (UI Element).
        /// </summary> 
        public string ImageSource
        {
            get { return UICommon.GetImageString(ImageType.ObjectDefinition); }
        }

        /// <summary> 
        /// The border color of the element.
        /// </summary> 
        public Brush LeadingBox
        {
            get { return ResourceManager.PropertyLeadBox; }
        }

        public PelvetroClipboardExpressionContent Expression { get; set; }

        /// <summary>
        /// Math Clipboard Item Content Constructor
        /// </summary>
        /// <param name="item">The mathematic expression stored in the clipboard.</param> 
        /// <param name="parentContent">The content which contains the Math Clipboard Item Content.</param> 
        public PelvetroClipboardItemContent(SymExpressionClipboardItem item, ContentBase parentContent) : base(parentContent)
        {
            Item = item;

            // The expression content builds its own object from the item's expression and clears
            // its highlight.
            Expression = new PelvetroClipboardExpressionContent(item.Expression, this); 
            
            // The view model constructor also assigns itself to ViewModel.
            ViewModel = new PelvetroClipboardItemViewModel(this);
        }

        /// <summary>
        /// Generates display for the Math Clipboard Item Content.
        /// </summary>
        internal override void GenerateDisplay(bool normalPriority = true)
        {
            Expression.GenerateDisplay(normalPriority);
        }

        /// <summary>
        /// Defines the default copy function for the Math Clipboard Item Content.
        /// </summary>
        /// <returns>True if it successfully copies (to the Windows Clipboard) the expression stored in the element, otherwise false.</returns>
        internal override bool CopyDefault()
        { 
            // Copies only when the whole expression is highlighted, that is, when the highlight is
            // the top expression. Any other highlight returns false.
            if (Expression.HighlightExpression == Expression.SubExpr)
            {
                Expression.CopyDefault();           
                return true;
            }

            return false;
        }

        internal override bool Delete()
        {
            // Same whole-expression rule as CopyDefault. The parent's Delete is reached only when
            // it holds.
            return Expression.HighlightExpression == Expression.SubExpr && ParentContent.Delete();
        }
    }

    /// <summary>
    /// Math Clipboard Item View Model (ClipboardItemContent).
    /// </summary>
    public class PelvetroClipboardItemViewModel : ViewModelBase
    {
        private readonly PelvetroClipboardItemContent itemContent;

        /// <summary>
        /// Binding property to get the image to display on the copy button.
        /// </summary>
        public string ImageSource
        {
            get => itemContent.ImageSource;
        }

        /// <summary>
        /// Binding property to give the border color for the item.
        /// </summary>
        public Brush LeadingBox
        {
            get => itemContent.LeadingBox;
        }

        /// <summary>
        /// Binding property to get the color of the element.
        /// </summary>
        public Brush Background => 
            itemContent.Item.Selected ? Brushes.Beige : Brushes.Transparent;

        public MathExpressionViewModel Expression
        {
            // The expression content always gets a PelvetroClipboardExpressionViewModel, which
            // derives from MathExpressionViewModel, so this cast holds.
            get => (MathExpressionViewModel)itemContent.Expression.ViewModel;
        }

        public override ContentBase Content
        {
            get { return itemContent; }
        }

        /// <summary>
        /// Constructor for the Math Clipboard Item View Model.
        /// </summary>
        /// <param name="content">The Math Clipboard Item Content.</param>
        public PelvetroClipboardItemViewModel(PelvetroClipboardItemContent content)
        {
            itemContent = content;
            // Repeats the assignment made in the content constructor. It is harmless because it
            // assigns the same instance.
            itemContent.ViewModel = this;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            base.Connect(frameworkElement);
            // These are the ViewModelBase handlers. The expression's own view model overrides its
            // copies to do nothing.
            frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
        }

        /// <summary>
        /// Disconnects the View Model from the UI Element.
        /// </summary>
        /// <param name="frameworkElement">The UI Element to disconnect from the View Model.</param>
        public override void Disconnect(FrameworkElement frameworkElement)
        {
            base.Disconnect(frameworkElement);
            // Unsubscribing stops the element's events from reaching this view model.
            frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
        }
    }
}
