/*
 * Abstract view model that requires each subclass to expose its keyboard-focused element.
 */
using System.Windows;

namespace Zenlavik.WPF
{
    public abstract class KeyViewModelBase : ViewModelBase
    {

        protected KeyViewModelBase() {}

        public abstract FrameworkElement KeyboardFocusedControl { get; }
    }
}
