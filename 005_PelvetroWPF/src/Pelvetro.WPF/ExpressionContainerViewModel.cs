/*
 * Presents an ExpressionContainerContent to a WPF element. It passes through the container's
 * visuals and tooltip and uses the shared expression context menu. Connect and Disconnect attach
 * and detach the same three mouse handlers after calling the base.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Collections.Generic;
using System.Windows;

namespace Pelvetro.WPF
{
  public class ExpressionContainerViewModel : VisualViewModel
  {
    public override IEnumerable<ViewModelVisual> Visuals { get { return container.ExprContainer.Visuals; } }
    /// <summary>
    /// This is the owning content, and the view model's visuals are read through it on every
    /// access.
    /// </summary>
    private readonly ExpressionContainerContent container;
    public override ContentBase Content { get { return container; } }
    public string ToolTip { get { return container.ToolTip; } }

    public ExpressionContainerViewModel(ExpressionContainerContent container)
      : base()
    {
      this.container = container;
      // Every instance shares the single ExpressionContextMenu.Menu.
      this.CurrentMenu = ExpressionContextMenu.Menu;
    }

    public override void Connect(FrameworkElement frameworkElement)
    {
      base.Connect(frameworkElement);
      // The handlers are added after the base connects; Disconnect removes exactly these three.
      frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
      frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
      frameworkElement.MouseRightButtonDown += MouseRightButtonDown;
    }

    public override void Disconnect(FrameworkElement frameworkElement)
    {
      base.Disconnect(frameworkElement);
      // The base disconnect runs even for a null element, and the handler removal is skipped in
      // that case.
      if (frameworkElement != null)
      {
        frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
        frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
        frameworkElement.MouseRightButtonDown -= MouseRightButtonDown;
      }
    }
  }
}
