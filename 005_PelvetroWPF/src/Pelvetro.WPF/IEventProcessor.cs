using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// A view model that takes the input events of the views it is connected to.
    /// </summary>
    public interface IEventProcessor
    {
        void Connect(FrameworkElement frameworkElement);
        void Disconnect(FrameworkElement frameworkElement);
    }
}
