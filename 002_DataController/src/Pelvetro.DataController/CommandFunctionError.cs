/*
 * Accumulates a command's error and warning messages in two separate lists and formats them
 * together as one report.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pelvetro.DataController
{
    public class CommandFunctionError
    {
        private readonly List<string> errors = new List<string>();
        private readonly List<string> warnings = new List<string>();
        public bool HasError
        {
            get { return errors.Count > 0; }
        }
        public bool HasWarnings
        {
            get { return warnings.Count > 0; }
        }
        public CommandFunctionError()
        {

        }
        public void AddError(string message)
        {
            errors.Add(message);
        }
        public void AddWarning(string message)
        {
            warnings.Add(message);
        }
        /// <summary>
        /// Errors come first, then warnings, each under a heading with its count and one indented
        /// bullet per message. Example: one error and no warnings gives "Errors (1):" followed by "
        /// * " and the message. With no messages the result is an empty string.
        /// </summary>
        public string BuildErrorString()
        {
            StringBuilder sb = new StringBuilder();
            if (errors.Count > 0)
            {
                sb.AppendLine(string.Format("Errors ({0}):", errors.Count));
                foreach (string nxt in errors)
                    sb.AppendLine("   * " + nxt);
            }
            if (warnings.Count > 0)
            {
                sb.AppendLine(string.Format("Warnings ({0}):", warnings.Count));
                foreach (string nxt in warnings)
                    sb.AppendLine("   * " + nxt);
            }
            return sb.ToString();
        }
    }
}
