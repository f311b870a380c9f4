/*
 * Exposes the four sections of a properties panel (expression, object definition, type and image)
 * to WPF binding, each as a child view model plus a Visibility derived from that section's Visible
 * flag. All values are read live from the MathPropertiesContent passed to the constructor, so the
 * content must raise change notifications for bindings to refresh. Connect and Disconnect attach
 * and detach input handlers only for a MathProperties element. The mouse handlers mark clicks as
 * handled so they stop at this panel.
 */
using System.Windows;
using System.Windows.Input;

namespace Pelvetro.WPF;

public class MathPropertiesViewModel : EditableViewModelBase
{
    private readonly MathPropertiesContent propertiesContent;
    /// <summary>
    /// Set only by Connect, so it is null until a MathProperties view has been connected, and
    /// KeyboardFocusedControl returns null until then.
    /// </summary>
    private MathProperties propertyView;

    public ViewModelBase ExprProperties
    {
        get { return propertiesContent.ExprContent.ViewModel; }
    }

    public ViewModelBase ObjectDefinition
    {
        get { return propertiesContent.ObjDefContent?.ViewModel; }
    }

    public ViewModelBase TypeProperties
    {
        get { return propertiesContent.TypeContent?.ViewModel; }
    }

    public ViewModelBase ImageProperties
    {
        get { return propertiesContent.ImageContent?.ViewModel; }
    }

    public Visibility ExpressionVisibility
    {
        // Collapsed rather than Hidden, so a section with nothing to show takes no layout space in
        // the panel.
        get { return propertiesContent.ExprContent.Visible ? Visibility.Visible : Visibility.Collapsed; }
    }

    public Visibility ObjectDefinitionVisibility
    {
        get { return propertiesContent.ObjDefContent.Visible ? Visibility.Visible : Visibility.Collapsed; }
    }

    public Visibility TypePropertiesVisibility
    {
        get { return propertiesContent.TypeContent.Visible ? Visibility.Visible : Visibility.Collapsed; }
    }

    public Visibility ImagePropertiesVisibility
    {
        get { return propertiesContent.ImageContent.Visible ? Visibility.Visible : Visibility.Collapsed; }
    }

    public MathPropertiesViewModel(MathPropertiesContent propertiesContent) : base(propertiesContent)
    {
        this.propertiesContent = propertiesContent;
    }

    public override ContentBase Content
    {
        get { return propertiesContent; }
    }

    public override FrameworkElement KeyboardFocusedControl
    {
        // Keyboard focus goes to the view's scroll viewer rather than to any one section inside
        // it.
        get { return propertyView?.propertiesScrollViewer; }
    }

    public override void Connect(FrameworkElement frameworkElement)
    {
        // Any other element type is ignored completely, including the base class wiring, so
        // Connect and Disconnect act only in pairs on MathProperties views.
        if (frameworkElement is MathProperties)
        {
            base.Connect(frameworkElement);

            propertyView = frameworkElement as MathProperties;
            // The keyboard handlers are the base class implementations; only the three mouse
            // handlers are overridden in this class.
            frameworkElement.TextInput += TextInput;
            frameworkElement.PreviewKeyDown += PreviewKeyDown;
            frameworkElement.KeyDown += KeyDown;
            frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
            frameworkElement.MouseRightButtonDown += MouseRightButtonDown;
        }
    }

    public override void Disconnect(FrameworkElement frameworkElement)
    {
        if (frameworkElement is MathProperties)
        {
            base.Disconnect(frameworkElement);

            // Detaches exactly the delegates Connect attached, so a disconnected view no longer
            // routes input into this view model.
            frameworkElement.TextInput -= TextInput;
            frameworkElement.PreviewKeyDown -= PreviewKeyDown;
            frameworkElement.KeyDown -= KeyDown;
            frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
            frameworkElement.MouseRightButtonDown -= MouseRightButtonDown;
        }
    }

    protected override void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Setting Handled stops the routed event from bubbling further, so clicks inside the
        // properties panel never reach handlers on its ancestor elements.
        e.Handled = true;
    }

    protected override void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
    }

    protected override void MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
    }
}
