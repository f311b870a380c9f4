/*
 * Checks property-grid text as a double or an integer inside an inclusive range and keeps the
 * message of the latest failure. Each validate call overwrites that message, and clears it on
 * success, so ShowError only has something to show right after a failing call.
 */
using System.Globalization;
using System.Windows;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Checks the text typed into a property grid field and tells the user what was wrong with the last value.
    /// </summary>
    public class InputValidator
    {
        private string lastError = string.Empty;

        public bool ValidateDouble(string value, double min, double max)
        {
            // The text is parsed with the current culture, so the decimal separator follows the
            // user's settings, and NumberStyles.Float also accepts exponents such as "1e3".
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out double number))
            {
                lastError = string.Format("\"{0}\" is not a number.", value);
                return false;
            }
            // Both bounds are inclusive: with -100 to 100, "100" passes and "100.5" fails.
            if (number < min || number > max)
            {
                lastError = string.Format("{0} is outside the range {1} to {2}.", value, min, max);
                return false;
            }
            lastError = string.Empty;
            return true;
        }

        public bool ValidateInteger(string value, int min, int max)
        {
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out int number))
            {
                lastError = string.Format("\"{0}\" is not a whole number.", value);
                return false;
            }
            if (number < min || number > max)
            {
                lastError = string.Format("{0} is outside the range {1} to {2}.", value, min, max);
                return false;
            }
            lastError = string.Empty;
            return true;
        }

        public void ShowError()
        {
            if (lastError.Length > 0)
                MessageBox.Show(lastError, "Invalid value", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
