/*
 * Defines three routed commands for adding, inserting and deleting a property, each bound to one
 * key gesture taken from DataController.KeyAssignments. The static constructor builds them once,
 * before any of the properties is first read.
 */
using System.Windows.Input;

namespace Pelvetro.WPF;

class MathPropertyCommandList
{
    public static RoutedUICommand AddPropertyCommand { get; }
    public static RoutedUICommand InsertPropertyCommand { get; }
    public static RoutedUICommand DeletePropertyCommand { get; }

    static MathPropertyCommandList()
    {
        string description = "Add property";
        string name = "AddPropertyCommand";

        Type ownerType = typeof(MathPropertyCommandList);

        // A new gesture collection is made for each command, so each command carries only its own
        // key.
        InputGestureCollection gestures = new InputGestureCollection();

        gestures.Add(DataController.KeyAssignments.gestureEnter);

        // The description becomes the command's Text, which a MenuItem bound to the command shows
        // as its header, with the gesture shown as its shortcut text.
        AddPropertyCommand = new RoutedUICommand(description, name, ownerType, gestures);

        description = "Insert property";
        name = "InsertPropertyCommand";

        ownerType = typeof(MathPropertyCommandList);

        gestures = new InputGestureCollection();

        gestures.Add(DataController.KeyAssignments.gestureInsert);

        InsertPropertyCommand = new RoutedUICommand(description, name, ownerType, gestures);

        description = "Delete property";
        name = "DeletePropertyCommand";

        ownerType = typeof(MathPropertyCommandList);

        gestures = new InputGestureCollection();

        gestures.Add(DataController.KeyAssignments.gestureDelete);

        DeletePropertyCommand = new RoutedUICommand(description, name, ownerType, gestures);
    }
}
