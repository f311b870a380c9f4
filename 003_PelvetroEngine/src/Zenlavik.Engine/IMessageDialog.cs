/*
 * Abstracts user prompts: one- or two-button message boxes returning a bool, and a warning beep.
 */
namespace Zenlavik.Engine
{
    public interface IMessageDialog
    {
        bool MessageBox(string message, string caption);
        bool MessageBox(string message, string caption, string button1, string button2);

        void WarningBeep();
    }
}
