using System.Collections.ObjectModel;
using static Pelvetro.WPF.ViewModelBase;
using System.Windows;

namespace Pelvetro.WPF;

/// <summary>
/// Binds the type-relations section to WPF, exposing three of TypePropertiesContent's collections
/// and a Visibility for each. The visibilities are recomputed on every read and are refreshed when
/// the content raises their change notifications after an update.
/// </summary>
public class TypePropertiesViewModel : ViewModelBase
{
    private readonly TypePropertiesContent typeContent;

    public override ContentBase Content
    {
        get { return typeContent; }
    }

    public ObservableCollection<MathExpressionViewModel> Subtypes
    {
        get { return typeContent.Subtypes; }
    }

    public ObservableCollection<MathExpressionViewModel> ParentTypes
    {
        get { return typeContent.ParentTypes; }
    }

    public ObservableCollection<MathExpressionViewModel> InstanceTypes
    {
        get { return typeContent.InstanceTypes; }
    }

    public Visibility SubtypesVisibility
    {
        // Collapsed when the list is empty, so an empty subtype group takes no space in the panel.
        get { return Subtypes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;  }
    }

    public Visibility ParentTypesVisibility
    {
        get { return ParentTypes.Count > 0 ? Visibility.Visible : Visibility.Collapsed; }
    }

    public Visibility InstanceTypesVisibility
    {
        get { return InstanceTypes.Count > 0 ? Visibility.Visible : Visibility.Collapsed; }
    }

    public TypePropertiesViewModel(TypePropertiesContent typeContent)
    {
        this.typeContent = typeContent;
    }
}
