/*
 * Base for objects that report property changes to bindings. The string overload wraps the name in
 * event arguments, and raising the event does nothing when no handler is attached.
 */
using System.ComponentModel;

namespace Zenlavik.WPF
{

    public class MathNotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
