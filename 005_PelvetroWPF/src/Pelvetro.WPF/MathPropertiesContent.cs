using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

/// <summary>
/// The properties panel of a module view: what is known of the active content (its expression, its object
/// definition, its type, its image), each part shown when it applies.
/// </summary>
public class MathPropertiesContent : EditableContentBase
{
    private readonly CaretDisplayObj caret = new CaretDisplayObj();

    public ExprPropertiesContent ExprContent { get; }
    public ObjDefPropertiesContent ObjDefContent { get; }
    public TypePropertiesContent TypeContent { get; }
    public ImagePropertiesContent ImageContent { get; }

    public override CaretDisplayObj Caret => caret;

    public override ITypeComparer TypeComparer => DataProvider.TypeComparer;

    public MathPropertiesContent(IDataProvider dataProvider, ContentBase parentContent)
        : base(null, dataProvider, parentContent)
    {
        ExprContent = new ExprPropertiesContent(this);
        ObjDefContent = new ObjDefPropertiesContent(this);
        TypeContent = new TypePropertiesContent(this);
        ImageContent = new ImagePropertiesContent(this);
        ViewModel = new MathPropertiesViewModel(this);
    }

    /// <summary>
    /// Shows the properties of the content that is now active.
    /// </summary>
    internal void Update(ContentBase activeContent)
    {
        // A null active content gives a null info, so every part below hides or clears itself.
        IPropertiesInfo info = activeContent?.GetPropertiesInfo();
        ExprContent.Update(info);
        ObjDefContent.Update(info);
        TypeContent.Update(info);
        ImageContent.Update(info);
        // An empty property name tells bindings that every property of the view model has changed.
        ViewModel.OnPropertyChanged(string.Empty);
    }

    public override void Shutdown()
    {
        ExprContent.Shutdown();
        ObjDefContent.Shutdown();
        TypeContent.Shutdown();
        ImageContent.Shutdown();
        caret.Shutdown();
        // The parts and the caret are shut down before the base content.
        base.Shutdown();
    }
}

/// <summary>
/// The type information of the highlighted expression and of its highlighted sub-expression.
/// </summary>
public class ExprPropertiesContent : ContentBase
{
    public bool Visible { get; private set; }
    public MathInfo ExprInfo { get; private set; }
    public MathInfo SubExprInfo { get; private set; }

    public ExprPropertiesContent(ContentBase parentContent) : base(parentContent)
    {
        ViewModel = new ExprPropertiesViewModel(this);
    }

    internal void Update(IPropertiesInfo info)
    {
        var exprInfo = info as ExprPropertiesInfo;
        // Visibility depends only on the main expression; the sub-expression may still be null
        // while visible.
        Visible = exprInfo?.ExprInfo != null;
        ExprInfo = exprInfo?.ExprInfo;
        SubExprInfo = exprInfo?.SubExprInfo;
        ViewModel.OnPropertyChanged(string.Empty);
    }
}

public class ExprPropertiesViewModel : ViewModelBase
{
    private readonly ExprPropertiesContent content;
    public override ContentBase Content => content;
    /// <summary>
    /// An empty string rather than null is shown when nothing is highlighted.
    /// </summary>
    public string Expression => content.ExprInfo?.ToString() ?? string.Empty;
    public string SubExpression => content.SubExprInfo?.ToString() ?? string.Empty;

    public ExprPropertiesViewModel(ExprPropertiesContent content)
    {
        this.content = content;
    }
}

/// <summary>
/// Shown when the highlighted sub-expression is an image.
/// </summary>
public class ImagePropertiesContent : ContentBase
{
    public bool Visible { get; private set; }
    public MathOnlyObj ImageExpression { get; private set; }

    public ImagePropertiesContent(ContentBase parentContent) : base(parentContent)
    {
        ViewModel = new ImagePropertiesViewModel(this);
    }

    internal void Update(IPropertiesInfo info)
    {
        MathOnlyObj expr = (info as ExprPropertiesInfo)?.OriginalExpression?.SubExpr?.MathExpr;
        // Only an Image call with exactly one parameter counts as an image.
        Visible = expr != null && expr.NameID == NamesText.Image && expr.ParameterCount == 1;
        // Cleared when not visible, so a stale image expression never stays from an earlier
        // update.
        ImageExpression = Visible ? expr : null;
        ViewModel.OnPropertyChanged(string.Empty);
    }
}

public class ImagePropertiesViewModel : ViewModelBase
{
    private readonly ImagePropertiesContent content;
    public override ContentBase Content => content;

    public ImagePropertiesViewModel(ImagePropertiesContent content)
    {
        this.content = content;
    }
}
