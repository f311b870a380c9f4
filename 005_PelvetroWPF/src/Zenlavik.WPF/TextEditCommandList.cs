/*
 * Declares routed commands for text-editing actions. Each command is created once and shared, so
 * command bindings and input gestures match on the same instance. The commands carry no behavior
 * of their own: executing one routes through the element tree to whichever CommandBinding handles
 * it.
 */
using System.Windows.Input;

namespace Zenlavik.WPF
{
	public static class TextEditCommandList
	{
		/// <summary>
		/// The arguments are the display text, the command name and the owner type.
		/// </summary>
		public static RoutedUICommand IncreaseIndentCommand { get; } =
			new RoutedUICommand("Increase Indent", "IncreaseIndentCommand", typeof(TextEditCommandList));

		public static RoutedUICommand DecreaseIndentCommand { get; } =
			new RoutedUICommand("Decrease Indent", "DecreaseIndentCommand", typeof(TextEditCommandList));

		public static RoutedUICommand AlignLeftCommand { get; } =
			new RoutedUICommand("Align Left", "AlignLeftCommand", typeof(TextEditCommandList));

		public static RoutedUICommand AlignCenterCommand { get; } =
			new RoutedUICommand("Align Center", "AlignCenterCommand", typeof(TextEditCommandList));

		public static RoutedUICommand AlignRightCommand { get; } =
			new RoutedUICommand("Align Right", "AlignRightCommand", typeof(TextEditCommandList));

		public static RoutedUICommand BulletedListCommand { get; } =
			new RoutedUICommand("Bulleted List", "BulletedListCommand", typeof(TextEditCommandList));

		/// <summary>
		/// This is a separate command from BulletedListCommand, so each can be bound to its own
		/// handler; the numbered-list pair works the same way.
		/// </summary>
		public static RoutedUICommand BulletedListSelectCommand { get; } =
			new RoutedUICommand("Bulleted List Select", "BulletedListSelectCommand", typeof(TextEditCommandList));

		public static RoutedUICommand NumberedListCommand { get; } =
			new RoutedUICommand("Numbered List", "NumberedListCommand", typeof(TextEditCommandList));

		public static RoutedUICommand NumberedListSelectCommand { get; } =
			new RoutedUICommand("Numbered List Select", "NumberedListSelectCommand", typeof(TextEditCommandList));

		public static RoutedUICommand ClearStylesCommand { get; } =
			new RoutedUICommand("Clear styles", "ClearStylesCommand", typeof(TextEditCommandList));
	}
}
