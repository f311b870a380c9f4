/*
 * Gives WPF bindings a read-only view of an ObjDefPropertiesContent: name, namespace, type
 * expression view model, defined property expressions and a caption line. Each getter reads the
 * content live, so updates appear once the content raises change notifications.
 */
using System.Collections.ObjectModel;

namespace Pelvetro.WPF;

public class ObjectDefPropertiesViewModel : ViewModelBase
{
    private readonly ObjDefPropertiesContent objDefContent;

    public override ContentBase Content
    {
        get { return objDefContent; }
    }

    public string Name
    {
        get { return objDefContent.Name; }
    }

    public string Namespace
    {
        get { return objDefContent.Namespace; }
    }

    public ViewModelBase TypeExpression
    {
        // Null until the content has built a type expression, because the content's field starts
        // out null.
        get { return objDefContent.TypeExpression?.ViewModel; }
    }

    public string UndefinedDefinition
    {
        // The caption depends on whether the content had to build an inferred definition because
        // no registered one was found for the name.
        get { return objDefContent.InferredDef ? "Undefined - inferred definition:" : "Object definition:"; }
    }

    public string ImageSource
    {
        get { return UICommon.GetImageString(ImageType.ObjectDefinition); }
    }

    public ObservableCollection<MathExpressionViewModel> DefinedPropertyExpressions
    {
        get { return objDefContent.DefinedPropertyExpressions; }
    }

    public ObjectDefPropertiesViewModel(ObjDefPropertiesContent objDefContent)
    {
        this.objDefContent = objDefContent;
    }
}
