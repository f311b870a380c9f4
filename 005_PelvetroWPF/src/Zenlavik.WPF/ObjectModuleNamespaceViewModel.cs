/*
 * Exposes an ObjectModuleNamespaceContent to WPF bindings: the namespace expression's view model,
 * the item collection and the background brush are read from the content on each get, and none of
 * them is stored here. Connect and Disconnect attach and detach the same three mouse handlers, so
 * each element should be connected and disconnected in pairs.
 */
using Pelvetro.WPF;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Zenlavik.WPF
{
	public class ObjectModuleNamespaceViewModel : ViewModelBase
	{
		readonly ObjectModuleNamespaceContent content;
		public override ContentBase Content
		{
			get
			{
				return content;
			}
		}
		public ViewModelBase NamespaceExpression
		{
			get
			{
				return content.NamespaceExpression.ViewModel;
			}
		}
		public ObservableCollection<ObjectModuleItemViewModel> ItemList
		{
			get
			{
				return content.Items;
			}
		}
		public Brush Background
		{
			get
			{
				return content.Background;
			}
		}
		public ObjectModuleNamespaceViewModel(ObjectModuleNamespaceContent content)
		{
			this.content = content;
			// Every instance starts with the shared namespace context menu.
			CurrentMenu = ObjectModuleNamespaceContextMenu.Menu;
		}
		public override void Connect(FrameworkElement frameworkElement)
		{
			base.Connect(frameworkElement);
			frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
			frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
			frameworkElement.MouseRightButtonDown += MouseRightButtonDown;
		}
		public override void Disconnect(FrameworkElement frameworkElement)
		{
			base.Disconnect(frameworkElement);
			// Unsubscribing stops the element's events from keeping this view model reachable.
			frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
			frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
			frameworkElement.MouseRightButtonDown -= MouseRightButtonDown;
		}
	}
}
