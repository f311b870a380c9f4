/*
 * Shows a result line's Selected flag as a background brush (beige when selected, transparent
 * otherwise) and exposes its index label. It also attaches left-button mouse handlers when an
 * element connects and removes them on disconnect.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlavik.WPF
{
    public class ReferenceSearchExpressionViewModel : MathExpressionViewModel
    {
        ReferenceSearchExpressionContent ItemContent
        {
            get => Content as ReferenceSearchExpressionContent;
        }

        public Brush Background
        {
            get => ItemContent.Selected ? Brushes.Beige : Brushes.Transparent;
        }

        public string Index
        {
            get => ItemContent.Index;
        }

        public ReferenceSearchExpressionViewModel(ReferenceSearchExpressionContent content) : base(content)
        {
        }

		/// <summary>
		/// Connect and Disconnect must be called in pairs on the same element, or the mouse
		/// handlers are attached twice or left attached.
		/// </summary>
		public override void Connect(FrameworkElement frameworkElement)
		{
			base.Connect(frameworkElement);
			frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
			frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
		}

		public override void Disconnect(FrameworkElement frameworkElement)
		{
			base.Disconnect(frameworkElement);
			frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
			frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
		}
	}
}
