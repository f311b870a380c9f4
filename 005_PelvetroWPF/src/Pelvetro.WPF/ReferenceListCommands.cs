/*
 * Declares the reference list's routed commands as static instances, each built once in the static
 * constructor, with a KeyAssignments gesture only on reference search.
 */
using System.Windows.Input;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{

    /// <summary>
    /// list of commands available in reference list
    /// </summary>
    internal class ReferenceListCommands
	{
        public static RoutedUICommand ReferenceSearchCommand { get; }
        public static RoutedUICommand AddDocumentReferencesCommand { get; }
        public static RoutedUICommand DeleteDocumentReferencesCommand { get; }

        static ReferenceListCommands()
		{
            // All three register CommandList as their owner type rather than
            // ReferenceListCommands, so anything that looks commands up by owner finds them under
            // CommandList.
            ReferenceSearchCommand  =  new RoutedUICommand("Reference search...", nameof(ReferenceSearchCommand), typeof(CommandList), new InputGestureCollection { KeyAssignments.gestureAltR });
            AddDocumentReferencesCommand  =  new RoutedUICommand("Add to document references", nameof(AddDocumentReferencesCommand), typeof(CommandList));
            DeleteDocumentReferencesCommand  =  new RoutedUICommand("Delete from document references", nameof(DeleteDocumentReferencesCommand), typeof(CommandList));
        }
	}
}
