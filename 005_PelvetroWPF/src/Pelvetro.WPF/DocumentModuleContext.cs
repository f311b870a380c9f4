using System.Collections.ObjectModel;
using System.Windows;

namespace Pelvetro.WPF;

/// <summary>
/// View model of a document module. The MathDocument gets the keyboard handlers, and each
/// MathListCanvas gets the mouse and drag-feedback handlers.
/// </summary>
public class DocumentModuleViewModel: ModuleViewModelBase 
{
   readonly DocumentModuleContent docContent;
   public override ContentBase Content {get => docContent;}
   // Access the observable list of ViewModels of this Document and all of its subdocs, but only if they are the top
   // of their subdoc tree.  this is used to populate the ListView used to show and interact with the parts.  the
   // subdocs and their parts are populated by their own ItemsControl's.
   public ObservableCollection<VisualViewModel> Expressions => docContent.Expressions;
   public override Visibility EditButtonVisiblity => Visibility.Visible;
   private MathDocument mathDoc;

   /// <summary>
   /// Null until a MathDocument has been connected, so both the focus control and the scroller are
   /// null before that.
   /// </summary>
   public override FrameworkElement KeyboardFocusedControl { get => mathDoc?.mathDocScrollViewer; }
   public override System.Windows.Controls.ScrollViewer Scroller { get => mathDoc?.mathDocScrollViewer; }

   public override void Connect(FrameworkElement frameworkElement)
   {
      // Only the MathDocument path calls base.Connect and records mathDoc. Canvases only get mouse
      // handlers, so several canvases can be connected to one view model.
      if (frameworkElement is MathDocument md)
      {
         base.Connect(frameworkElement);
         mathDoc = md;

         md.PreviewKeyDown += PreviewKeyDown;
         md.KeyDown += KeyDown;
         md.TextInput += TextInput;

         // Runs only after mathDoc is set, once the document control is connected.
         Content.BringIntoView();
      }
      else if (frameworkElement is MathListCanvas o) 
      {
         frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
         frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
         frameworkElement.MouseRightButtonDown += MouseRightButtonDown;
         frameworkElement.MouseWheel += MouseWheel;
         frameworkElement.MouseMove += MouseMove;
         frameworkElement.GiveFeedback += GiveFeedback;
      }
   }

   /// <summary>
   /// Removes exactly the handlers Connect added, matched by the same control types. mathDoc is
   /// left as it was.
   /// </summary>
   public override void Disconnect(FrameworkElement frameworkElement)
   {
      if (frameworkElement is MathDocument md)   
      {
         base.Disconnect(frameworkElement);

         md.PreviewKeyDown -= PreviewKeyDown;
         md.KeyDown -= KeyDown;
         md.TextInput -= TextInput;
      }
      else if (frameworkElement is MathListCanvas o) 
      {
         frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
         frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
         frameworkElement.MouseRightButtonDown -= MouseRightButtonDown;
         frameworkElement.MouseWheel -= MouseWheel;
         frameworkElement.MouseMove -= MouseMove;
         frameworkElement.GiveFeedback -= GiveFeedback;
      }
   }

   // this is a public property on our view model so that it can be bound to - 
   // in the xaml of the document module context menu and the side panel
   public string DragModeText => DragModeString();

   private string DragModeString()
   {
      return docContent.DragMode == DragMode.Connect ? "Connect" : "Basic";
   }

   public DocumentModuleViewModel(DocumentModuleContent content): base (content) 
   {
      docContent = content;
      docContent.ViewModel = this;
      // One handler object serves as both drag source and drop handler for this document.
      MathDocumentDragDropHandler mddt = new MathDocumentDragDropHandler(docContent);
      DragSource = mddt;
      DropHandler = mddt;

      // Every document module shares the single static menu instance.
      CurrentMenu = DocumentModuleContextMenu.Menu;
   }
}
