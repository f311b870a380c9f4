// Stand-in for Xceed.Wpf.Toolkit's PropertyGrid (Extended WPF Toolkit, not served here): lists the browsable
// properties of SelectedObject by category, in PropertyOrder, each with an editor (text, check box, a choice
// from its ItemsSource or enum values, or the editor its EditorAttribute names).
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Rebuilds a two-column grid in a scroll viewer each time SelectedObject changes, and leaves
    /// it empty for null. A bold row spanning both columns heads each category. Every browsable
    /// property then gets a label and an editor, bound two-way unless the property is read-only.
    /// Within a category, properties without PropertyOrder come after ordered ones, and ties sort
    /// by display name.
    /// </summary>
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).BuildRows()));

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        private void BuildRows()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Content = new ScrollViewer { Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            var instance = SelectedObject;
            if (instance == null)
                return;

            var properties = TypeDescriptor.GetProperties(instance).Cast<PropertyDescriptor>()
                .Where(p => p.IsBrowsable)
                .OrderBy(p => p.Category)
                .ThenBy(p => (p.Attributes[typeof(PropertyOrderAttribute)] as PropertyOrderAttribute)?.Order ?? int.MaxValue)
                .ThenBy(p => p.DisplayName);
            string category = null;
            foreach (var property in properties)
            {
                if (property.Category != category)
                {
                    category = property.Category;
                    AddRow(grid, new TextBlock { Text = category, FontWeight = FontWeights.Bold, Margin = new Thickness(2, 6, 2, 2) }, null);
                }
                var label = new TextBlock { Text = property.DisplayName, ToolTip = property.Description, Margin = new Thickness(2) };
                var editor = BuildEditor(instance, property);
                editor.Margin = new Thickness(2);
                editor.ToolTip = property.Description;
                AddRow(grid, label, editor);
            }
        }

        private static void AddRow(Grid grid, FrameworkElement label, FrameworkElement editor)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var row = grid.RowDefinitions.Count - 1;
            Grid.SetRow(label, row);
            grid.Children.Add(label);
            if (editor == null)
            {
                Grid.SetColumnSpan(label, 2);
                return;
            }
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            grid.Children.Add(editor);
        }

        private static FrameworkElement BuildEditor(object instance, PropertyDescriptor property)
        {
            // Only an EditorAttribute that names ColorEditor is honoured here, and any other named
            // editor falls to the default editors below, whereas the Extended WPF Toolkit builds
            // the named editor type.
            if (property.Attributes[typeof(EditorAttribute)] is EditorAttribute editorAttribute
                && editorAttribute.EditorTypeName == typeof(ColorEditor).AssemblyQualifiedName)
                return new ColorEditor().ResolveEditor(instance, property);

            var binding = new Binding(property.Name)
            {
                Source = instance,
                Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            if (property.Attributes[typeof(ItemsSourceAttribute)] is ItemsSourceAttribute itemsSource)
            {
                var source = (IItemsSource)Activator.CreateInstance(itemsSource.Type);
                var comboBox = new ComboBox
                {
                    ItemsSource = source.GetValues(),
                    DisplayMemberPath = nameof(Item.DisplayName),
                    SelectedValuePath = nameof(Item.Value),
                    IsEnabled = !property.IsReadOnly
                };
                comboBox.SetBinding(Selector.SelectedValueProperty, binding);
                return comboBox;
            }
            if (property.PropertyType.IsEnum)
            {
                var comboBox = new ComboBox { ItemsSource = Enum.GetValues(property.PropertyType), IsEnabled = !property.IsReadOnly };
                comboBox.SetBinding(Selector.SelectedItemProperty, binding);
                return comboBox;
            }
            if (property.PropertyType == typeof(bool))
            {
                var checkBox = new CheckBox { IsEnabled = !property.IsReadOnly, VerticalAlignment = VerticalAlignment.Center };
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, binding);
                return checkBox;
            }
            var textBox = new TextBox { IsReadOnly = property.IsReadOnly };
            textBox.SetBinding(TextBox.TextProperty, binding);
            return textBox;
        }
    }
}
