/*
 * Base view model that binds a WPF view to a content object. Connect stores the view, attaches
 * focus, context-menu and preview-mouse handlers, and installs the content's command bindings.
 * Disconnect detaches those handlers and clears the bindings. Mouse handlers wrap each event in a
 * ContentClickInfo for the content and copy its Handled result back onto the event. A double click
 * is carried from the press to the matching release through a private flag. Shutdown releases the
 * drag source and drop handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlavik.Core;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public abstract class ViewModelBase : MathNotifyBase, IEventProcessor
    {
        /// <summary>
        /// Set when a left press has a click count of 2. The next left release then reports a count
        /// of 2 and clears the flag.
        /// </summary>
        bool doubleClick = false;
        protected ContextMenu menu;

        public abstract ContentBase Content { get; }

        public IDragSource DragSource {get; set;}
        public IDropHandler DropHandler {get; set;}
        public event Action OnSizeChanged;

        /// <summary>
        /// Null whenever the content has no caret.
        /// </summary>
        public DrawingVisual Caret => Content.Caret?.VisualObject;
        
        public ContextMenu CurrentMenu
        {
            get => menu;
            set {
                menu = value;
                OnPropertyChanged("CurrentMenu");
            }
        }

        public FrameworkElement View
        {
            get => Content.View;
            // The view is stored on the content, not in this class, so the content and this view
            // model always see the same element.
            protected set =>  Content.View = value;
        }

        public ViewModelBase()
        {

        }

        public virtual void Shutdown()
        {
            // Both helpers are shut down before their references are dropped.
            if (DragSource != null)
            {
                DragSource.Shutdown();
                DragSource = null;
            }
            if (DropHandler != null)
            {
                DropHandler.Shutdown();
                DropHandler = null;
            }
            menu = null;
        }

        public virtual void Connect(FrameworkElement frameworkElement)
        {
            // Only the preview mouse, focus and context-menu handlers are attached here. The
            // overridable MouseLeftButtonDown, MouseLeftButtonUp, MouseRightButtonDown and
            // GiveFeedback handlers are not attached by this method.
            View = frameworkElement;
            View.ContextMenuOpening += ContextMenuOpening;
            View.PreviewMouseRightButtonDown += PreviewMouseRightButtonDown;
            View.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
            View.GotFocus += GotFocus;
            View.LostFocus += LostFocus;
            View.GotKeyboardFocus += GotKeyboardFocus;
            View.LostKeyboardFocus += LostKeyboardFocus;
            if (Content != null)
            {
                View.CommandBindings.AddRange(Content.SetupCommands());
                Content.BringIntoView();
            }
        }

        public virtual void Disconnect(FrameworkElement frameworkElement)
        {
            // Handlers are detached from the stored View, not from the argument. Clearing removes
            // every command binding on the view, not only those that Connect added.
            if (View != null)
            {
                View.ContextMenuOpening -= ContextMenuOpening;
                View.PreviewMouseRightButtonDown -= PreviewMouseRightButtonDown;
                View.PreviewMouseLeftButtonDown -= PreviewMouseLeftButtonDown;
                View.GotFocus -= GotFocus;
                View.LostFocus -= LostFocus;
                View.GotKeyboardFocus -= GotKeyboardFocus;
                View.LostKeyboardFocus -= LostKeyboardFocus;
                View.CommandBindings.Clear();
                View = null;
            }
        }

        #region General
        protected void GotFocus(object sender, RoutedEventArgs e)
        {
            Content.GotFocus(sender, e);
        }

        protected void LostFocus(object sender, RoutedEventArgs e)
        {
            Content.LostFocus(sender, e);
        }

        protected void GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            Content.GotKeyboardFocus(sender, e);
        }

        protected void LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            Content.LostKeyboardFocus(sender, e);
        }

        protected virtual void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (CurrentMenu != null)
            {
                var frameworkElement = sender as FrameworkElement;
                // Each menu item's commands are routed to the element that raised the event.
                // Entries that are not MenuItems, such as separators, are skipped.
                foreach (object elem in CurrentMenu.Items)
                {
                    var item = elem as MenuItem;
                    if (item != null)
                        item.CommandTarget = frameworkElement;
                }
            }
            Content.ContextMenuOpening(sender, e);
        }
        #endregion
        #region Mouse
        protected virtual void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks are ignored when the event is already handled or when no document is loaded.
            if (!e.Handled && Content.DataProvider.Doc != null)
            {
                var preProcess = new ContentClickInfo(Content, e, Content.MouseElement(), ClickDirection.Pressed);
                if (preProcess.ClickCount == 2)
                    doubleClick = true;

                Content.ProcessMouseClick(preProcess);
                e.Handled = preProcess.Handled;
            }
        }

        protected virtual void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The timer spans the whole handler, including the early-out when no document is
            // loaded.
            var namedTimer = PelvetroTimer.Start("MouseLeftButtonUp");
            if (!e.Handled&& Content.DataProvider.Doc != null)
            {
                var preProcess = new ContentClickInfo(Content, e, Content.MouseElement(), ClickDirection.Released);
                if (doubleClick)
                {
                    doubleClick = false;
                    // The release event gets the count that was recorded on the press, so the
                    // content sees the double click on both halves.
                    preProcess.ClickCount = 2;
                }
                Content.ProcessMouseClick(preProcess);
                e.Handled = preProcess.Handled;
            }
            namedTimer.Stop();
        }

        protected virtual void MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled && Content.DataProvider.Doc != null)
            {
                // Marked as a right-button press, unlike the preview handler below, which keeps
                // the default button.
                var preProcess = new ContentClickInfo(Content, e, Content.MouseElement(), ClickDirection.Pressed)
                    {
                        Button = ClickButton.Right
                    };
                Content.ProcessMouseClick(preProcess);
                e.Handled = preProcess.Handled;
            }
        }

        void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records this view model as the last clicked one, without marking the event handled,
            // so normal routing continues.
            UIManager.LastClicked = this;
        }

        protected virtual void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled && Content.DataProvider.Doc != null)
            {
                var preProcess = new ContentClickInfo(Content, e, Content.MouseElement(), ClickDirection.Pressed);
                Content.ProcessPreviewMouseClick(preProcess);
                e.Handled = preProcess.Handled;
            }
        }
        #endregion

        protected virtual void GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (!e.Handled && Content.DataProvider.Doc != null)
            {
                Content.GiveFeeback(sender, e);
            }
        }

        protected ProcessKeyGesture GetKeyGesture(KeyEventArgs e)
        {
            PelvetroKeyGesture currentGesture;
            if (e.Key == Key.System)
            {
                // When Alt is held, WPF reports Key.System and places the actual key in SystemKey,
                // so the gesture uses the real key.
                currentGesture = new PelvetroKeyGesture(e.SystemKey, e.KeyboardDevice.Modifiers);
            }
            else
            {
                currentGesture = new PelvetroKeyGesture(e.Key, e.KeyboardDevice.Modifiers);
            }
            return new ProcessKeyGesture(currentGesture);
        }

        internal void SizeChanged()
        {
            // Nothing happens if no handler is subscribed.
            OnSizeChanged?.Invoke();
        }
    }
}
