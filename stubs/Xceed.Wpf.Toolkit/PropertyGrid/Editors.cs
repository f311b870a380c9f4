// Stand-in for Xceed.Wpf.Toolkit's ColorEditor (Extended WPF Toolkit, not served here): edits a
// System.Windows.Media.Color property as text ("#AARRGGBB" or a colour name).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public class ColorEditor
    {
        public FrameworkElement ResolveEditor(object instance, PropertyDescriptor property)
        {
            // Xceed's ColorEditor shows a colour picker; this stub shows a text box instead, and
            // text that does not parse as a colour leaves the property unchanged.
            var textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, new Binding(property.Name)
            {
                Source = instance,
                Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                Converter = new ColorTextConverter()
            });
            return textBox;
        }

        private class ColorTextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value?.ToString();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return (Color)ColorConverter.ConvertFromString((string)value);
                }
                catch (FormatException)
                {
                    return Binding.DoNothing;
                }
            }
        }
    }
}
