/*
 * Defines the routed commands Email confirmed and Send again, grouped under
 * RegisterConfirmCommands.
 */
using System.Windows.Input;

namespace Zenlavik.WPF
{
    public static class RegisterConfirmCommands
    {
        public static RoutedUICommand EmailConfirmed { get; } = new RoutedUICommand("Email confirmed", nameof(EmailConfirmed), typeof(RegisterConfirmCommands));
        public static RoutedUICommand SendAgain { get; } = new RoutedUICommand("Send again", nameof(SendAgain), typeof(RegisterConfirmCommands));
    }

}
