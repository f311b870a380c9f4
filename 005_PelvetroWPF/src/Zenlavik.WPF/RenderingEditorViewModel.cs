using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Model for the View that deals with editing of the visual presentation of expressions
    /// </summary>
    public class RenderingEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// The actual part of the RenderingEditor that contains all editing functionalities
        /// </summary>
        private readonly RenderingEditorContent renderingContent;

        /// <summary>
        /// Type of the highlighted object
        /// </summary>
        public string HighlightedObjectType => renderingContent.HighlightedObjectType;

        /// <summary>
        /// Name of the highlighted object
        /// </summary>
        public string HighlightedObjectName => renderingContent.HighlightedObjectName;

        /// <summary>
        /// Font of the highlighted object
        /// </summary>
        public FontFamily HighlightedObjectFont => renderingContent.HighlightedObjectFont;

        /// <summary>
        /// Passes through the content's visual object, which the view binds to.
        /// </summary>
        public REVisualBase VisualObject => renderingContent.VisualObject;

        /// <summary>
        /// Show if editor is in text or graphic mode
        /// </summary>
        public EditGraphicMode Mode
        {
            // The mode is stored only in the content, so this property and the content never
            // disagree.
            get => renderingContent.Mode;
            set => renderingContent.Mode = value;
        }

        /// <summary>
        /// The text to be shown in the Show/Hide button
        /// </summary>
        public string ShowHideButtonText => renderingContent.ShowHideButtonText;

        /// <summary>
        /// Zoom for ppi (percentage points).
        /// Ie 100 means no scaling, 50 means halving etc. Uses integer (int class) for better bindning
        /// </summary>
        public int Scale
        {
            // The value is stored in the content. Example: 100 means no scaling, 50 means halving.
            get => renderingContent.Scale;
            set => renderingContent.Scale = value;
        }

        public double DScale => renderingContent.DScale;

        #region Property grid and item properties

        /// <summary>
        /// The object that contains the properties of the selected item, to be shown in the property grid.
        /// </summary>
        public PropertiesBase PropertiesObject => renderingContent.PropertiesObject;
        #endregion

        /// <summary>
        /// Get the Title for this view
        /// </summary>
        public string Title 
        {
            get 
            {
                string title = "Rendering Editor";
                if (renderingContent.EditedObject != null)
                {
                    // Example: namespace "Ns" and name "F" give Rendering Editor - "Ns.F".
                    title += " - \""+ renderingContent.EditedObject.MemberNamespace + "."+ renderingContent.EditedObject.Name+"\"";
                }
                return title;
            }
        }

        /// <summary>
        /// Exposes the tree content's own view model, so the view binds to it directly.
        /// </summary>
        public ViewModelBase EditorTree => renderingContent.EditorTree.ViewModel;


        #region Construction and Inits

        public override ContentBase Content => renderingContent;

        /// <summary>
        /// Create the view model for the given rendering editor content.
        /// </summary>
        public RenderingEditorViewModel(RenderingEditorContent content)
        {
            renderingContent = content;
            // The drag and drop handlers work on the content, not on this view model.
            DragSource = new RenderingEditorDragSource( renderingContent);
            DropHandler = new RenderingEditorDropHandler(renderingContent);
        }

        /// <summary>
        /// Connect is called for several named elements. Only "renderingEditorControl" gets the
        /// base wiring and key handling, and "renderingPanel" gets only mouse-down. Other names are
        /// ignored.
        /// </summary>
        public override void Connect(FrameworkElement frameworkElement)
        {
            if (frameworkElement.Name == "renderingEditorControl")
            {
                base.Connect(frameworkElement);
                frameworkElement.PreviewKeyDown += PreviewKeyDown;
            }
            else if (frameworkElement.Name == "renderingPanel")
            {
                frameworkElement.MouseDown += MouseDown;
            }
        }

        /// <summary>
        /// Must match Connect name by name, so handlers are detached from the same elements they
        /// were attached to.
        /// </summary>
        public override void Disconnect(FrameworkElement frameworkElement)
        {
            if (frameworkElement.Name == "renderingEditorControl")
            {
                base.Disconnect(frameworkElement);
                frameworkElement.PreviewKeyDown -= PreviewKeyDown;
            }
            else if (frameworkElement.Name == "renderingPanel")
            {
                frameworkElement.MouseDown -= MouseDown;
            }
        }

        #endregion Construction and Inits

        #region UI Events

        /// <summary>
        /// Handle the event when a mouse has been right clicked in the rendering panel
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e"></param>
        protected override void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            renderingContent.PreviewMouseRightButtonDown(sender, e);
        }

        /// <summary>
        /// Handle a mouse down event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void MouseDown(object sender, MouseButtonEventArgs e)
        {
            renderingContent.MouseDown(sender, e);
        }

        /// <summary>
        /// Handle the PreviewKeyDown event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        internal void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            renderingContent.PreviewKeyDown(sender, e);
        }

        #endregion UI Events
    }
}
