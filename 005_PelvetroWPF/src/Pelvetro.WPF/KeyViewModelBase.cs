/*
 * Abstract view-model base requiring each subclass to supply one FrameworkElement for keyboard
 * focus.
 */
using System.Windows;

namespace Pelvetro.WPF;
public abstract class KeyViewModelBase:ViewModelBase
{
    public abstract FrameworkElement KeyboardFocusedControl { get; }
} 
