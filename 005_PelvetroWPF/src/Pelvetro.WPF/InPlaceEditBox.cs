/*
 * A TextBox that shows itself, selects all of its text and takes focus when IsEditing becomes
 * "True". It records whether the text changed while editing, and ends the session on Enter, Tab,
 * Escape or loss of focus by collapsing itself and raising the bubbling EndEditing event. Escape
 * ends the session with IsEdited false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Pelvetro.WPF;
/// <summary>
/// A simple text box for in-place editing, with a few specializations.
/// </summary>
public class InPlaceEditBox:TextBox
{
    public static readonly DependencyProperty IsEditingProperty;
    public static readonly RoutedEvent EndEditingEvent;
        
    static InPlaceEditBox()
    {
        // The property is stored as the string form of a bool. The callback runs only when the
        // stored value actually changes.
        IsEditingProperty = DependencyProperty.Register("IsEditing",
            typeof(string), typeof(InPlaceEditBox),
            new PropertyMetadata(IsEditingChangedCallback));

        EndEditingEvent =
            EventManager.RegisterRoutedEvent("EndEditing", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(InPlaceEditBox));
    }

    private static void IsEditingChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        string text = (string) e.NewValue;
        // Only a transition to "True" starts editing. Setting "False" does not end an active
        // session.
        if (obj is InPlaceEditBox box && text == "True")
        {
            box.StartEditing();
        }
    }

    public bool IsEditing
    {
        get => (string) GetValue(IsEditingProperty) == "True";
        set => SetValue(IsEditingProperty, value.ToString());
    }

    public event RoutedEventHandler EndEditing
    {
        add => AddHandler(EndEditingEvent, value);
        remove => RemoveHandler(EndEditingEvent, value);
    }

    void RaiseEndEditingEvent()
    {
        var v = new RoutedEventArgs(EndEditingEvent);
        RaiseEvent(v);
    }

    public bool IsEdited { get; set; }

    private bool editing = false;

    public InPlaceEditBox()
    {
        IsEdited = false;
        // Passing true for handledEventsToo means the box still ends editing when some other
        // handler has already marked LostFocus as handled.
        AddHandler(LostFocusEvent, new RoutedEventHandler(LostFocusInPlace), true);
    }

    private void StartEditing()
    {
        Visibility = Visibility.Visible;
        editing = true;
        IsEdited = false;
        SelectAll();
        // When the box does not yet hold keyboard focus, Focus is posted at ContextIdle, after
        // pending layout has run, so the newly visible box can accept it.
        if (this.IsKeyboardFocusWithin == false)
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => { Focus(); })); }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // Enter and Tab keep IsEdited as it stands; Escape clears it first, so EndEditing handlers
        // see false.
        if (e.Key == Key.Enter || e.Key == Key.Tab)
        {
            UpdateEndEditing();
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            IsEdited = false;
            UpdateEndEditing();
            e.Handled = true;
        }
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);

        // Only text changes made during a session count; the editing flag is set before SelectAll
        // in StartEditing.
        if (editing)
        {
            IsEdited = true;
        }
    }

    private void LostFocusInPlace(object sender, RoutedEventArgs e)
    {
        UpdateEndEditing();
    }

    private void UpdateEndEditing()
    {
        // The guard makes ending happen once per session, so pressing Enter and then losing focus
        // raises EndEditing a single time.
        if (editing)
        {
            editing = false;
            Visibility = Visibility.Collapsed;
            RaiseEndEditingEvent();
        }
    }
}
