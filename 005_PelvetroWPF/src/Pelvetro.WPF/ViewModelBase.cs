/*
 * Links a content object to its WPF element. Connect attaches the focus, preview-click and
 * context-menu handlers, the drag and drop helpers, and the content's command bindings; Disconnect
 * detaches the handlers and clears the bindings. Each handler forwards the event to the content.
 * The mouse click, move and feedback handlers do so only while the data provider has a document
 * and the event is not yet handled. View is stored on the content, so the content and its view
 * model share one element. A double click is carried from the button-down event to the matching
 * button-up through doubleClick.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Pelvetro.Engine;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Win32;
using Pelvetro.VisualDisplay;
using Pelvetro.DataController;


namespace Pelvetro.WPF;
/// <summary>
/// Base class for the three main content views: Expression window, Solution Window and Notebook
/// Contains overrides the event handlers and Commands used by the content
/// </summary>
public abstract class ViewModelBase : MathNotifyBase, IEventProcessor
    {
        /// <summary>
        /// Set when a left button-down reports a second click, and cleared by the next button-up,
        /// which then reports a click count of 2.
        /// </summary>
        private bool doubleClick;

        protected ContextMenu menu;

        public abstract ContentBase Content { get; }

        public ContextMenu CurrentMenu
        {
            get => menu;
            set
            {
                menu = value;
                OnPropertyChanged(nameof(CurrentMenu));
            }
        }

        public FrameworkElement View
        {
            // Stored on the content, so setting it here also sets Content.View.
            get => Content.View;
            protected set => Content.View = value;
        }
        public IDragSource DragSource { get; set; }
        public IDropHandler DropHandler { get; set; }

        public event Action OnSizeChanged;

        /// <summary>
        /// Null when the content has no caret.
        /// </summary>
        public DrawingVisual Caret => Content.Caret?.VisualObject;

        public ViewModelBase()
        {
        }

        /// <summary>
        /// Shuts down and drops the drag and drop helpers and the menu; the element's event
        /// handlers are removed by Disconnect, not here.
        /// </summary>
        public virtual void Shutdown()
        {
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
            // View is set first because the handlers below subscribe on it, and a content's
            // SetupCommands can read Content.View, as CommandTestingContent does to hook up its
            // buttons.
            View = frameworkElement;
            View.ContextMenuOpening += ContextMenuOpening;

            View.PreviewMouseRightButtonDown += PreviewMouseRightButtonDown;
            View.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
            View.GotFocus += GotFocus;
            View.LostFocus += LostFocus;
            View.GotKeyboardFocus += GotKeyboardFocus;
            View.LostKeyboardFocus += LostKeyboardFocus;
            DragSource?.Attach(frameworkElement);
            DropHandler?.Attach(frameworkElement);

            if (Content != null)
            {
                // The content's command bindings are added to the element, so routed commands
                // raised inside it reach the content's handlers.
                View.CommandBindings.AddRange(Content.SetupCommands());
                Content.BringIntoView();
            }
        }

        public virtual void Disconnect(FrameworkElement frameworkElement)
        {
            // Does nothing when no view is connected.
            if (View != null)
            {
                View.ContextMenuOpening -= ContextMenuOpening;

                View.PreviewMouseRightButtonDown -= PreviewMouseRightButtonDown;
                View.PreviewMouseLeftButtonDown -= PreviewMouseLeftButtonDown;

                View.GotFocus -= GotFocus;
                View.LostFocus -= LostFocus;
                View.GotKeyboardFocus -= GotKeyboardFocus;
                View.LostKeyboardFocus -= LostKeyboardFocus;
                // Clearing the bindings keeps them from piling up if the element is connected
                // again, since Connect adds them with AddRange.
                View.CommandBindings.Clear();
                View = null;
            }
        }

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

        protected virtual void MouseMove(object sender, MouseEventArgs e)
        {
            if (!e.Handled && Content.DataProvider.Doc != null)
            {
                var mouseInfo = new MouseInfo(e, sender as IInputElement);
                Content.MouseMove(mouseInfo);
            }
        }

        protected virtual void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (CurrentMenu != null)
            {
                var element = sender as FrameworkElement;
                // Points each menu item at the element the menu opens on, so its command is routed
                // to that element's bindings rather than to wherever focus is.
                foreach (var next in CurrentMenu.Items)
                {
                    if (next is MenuItem item)
                    {
                        item.CommandTarget = element;
                    }
                }
            }
            Content.ContextMenuOpening(sender, e);
        }

        protected virtual void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled && Content.DataProvider.Doc != null)
            {
                var clickInfo = new ContentClickInfo(Content, e, Content.MouseElement(), ClickDirection.Down);
                // A second click is remembered for the matching button-up.
                if (clickInfo.ClickCount == 2)
                    doubleClick = true;
                Content.ProcessMouseClick(clickInfo);
                e.Handled = clickInfo.Handled;
            }
        }

        protected virtual void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Timed with SymTimer; Stop is called even when the event is skipped.
            var timer1 = SymTimer.Start("MouseLeftButtonUp");
            if (!e.Handled && Content.DataProvider.Doc != null)
            {
                var clickInfo = new ContentClickInfo(Content, e, Content.MouseElement(), ClickDirection.Up);
                // The up event takes the double click noted on the down event: a double click
                // gives a down with count 2, then an up with count 2.
                if (doubleClick)
                {
                    doubleClick = false;
                    clickInfo.ClickCount = 2;
                }

                Content.ProcessMouseClick(clickInfo);
                e.Handled = clickInfo.Handled;
            }
            timer1.Stop();
        }

        protected virtual void MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled && Content.DataProvider.Doc != null)
            {
                // Marked as a right-button click before the content sees it.
                var clickInfo = new ContentClickInfo(Content, e, Content.MouseElement(), ClickDirection.Down)
                {
                    Button = ClickButton.Right
                };
                Content.ProcessMouseClick(clickInfo);
                e.Handled = clickInfo.Handled;
            }
        }

        private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records this view model as the last one clicked on every left press; the preview
            // event comes before the bubbling handlers, which could mark the event handled.
            UIManager.LastClicked = this;
        }

        protected virtual void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled && Content.DataProvider.Doc != null)
            {
                // Handled on the preview event, so the content sees the right click before
                // controls inside the element do.
                var clickInfo = new ContentClickInfo(Content, e, Content.MouseElement(), ClickDirection.Down);
                Content.ProcessPreviewMouseClick(clickInfo);
                e.Handled = clickInfo.Handled;
            }
        }

        protected virtual void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Content.MouseWheel(sender, e);
        }

        protected virtual void GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (!e.Handled && Content.DataProvider.Doc != null)
            {
                Content.GiveFeeback(sender, e);
            }
        }

        protected static ProcessKeyGesture GetKeyGesture(KeyEventArgs e)
        {
            PelvetroKeyGesture keyGesture;
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so that
            // key is used instead; for example, Alt+F arrives as Key.System with SystemKey F.
            if (e.Key == Key.System)
            {
                keyGesture = new PelvetroKeyGesture(e.SystemKey, e.KeyboardDevice.Modifiers);
            }
            else
            {
                keyGesture = new PelvetroKeyGesture(e.Key, e.KeyboardDevice.Modifiers);
            }
            return new ProcessKeyGesture(keyGesture);
        }
        
        internal void SizeChanged()
        {
            // Raises OnSizeChanged for its subscribers; nothing happens when there are none.
            OnSizeChanged?.Invoke();
        }
    }
