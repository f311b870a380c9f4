/*
 * Classifies one string as a name, a number or neither, and produces user-facing error text. The
 * string is fixed at construction. ValidName and ValidNumber test it, and Caption gives a short
 * verdict. Message picks a detailed explanation by looking only at the first character. Name rules
 * here are ASCII-only, allow up to 80 characters, and admit no underscore or hyphen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zenlavik.Engine
{
    public class SymNameNumberValidation
    {
        private readonly string symbolString;

        public const int MaxNameLength = 80;

        /// <summary>
        /// Name rule: 1 to 80 characters, the first an ASCII letter and the rest ASCII letters or
        /// digits. Example: "x1" is valid, "1x" fails the first-character test, and "a_b" fails on
        /// '_'.
        /// </summary>
        public bool ValidName
        {
            get
            {
                // An empty string is invalid
                if (this.InvalidLength)
                    return false;

                // Step 1: Test the first character - it must be upper or lower case letter
                if (!"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(this.FirstChar))
                    return false;

                // Step 2: Test the rest of the characters - a name is composed of some combination of upper or lower case
                //         letters and the numbers 0 - 9
                return this.InvalidChar() == null;
            }
        }

        /// <summary>
        /// Accepts a lone "." as a number; otherwise defers to double.TryParse with the current
        /// culture. Forms like "1e5", "-3" or " 3 " therefore count as numbers, while null and
        /// empty strings do not.
        /// </summary>
        public bool ValidNumber
        {
            get
            {
                if (this.Length == 0)
                    return false;

                double castValue;
                return symbolString != null && (symbolString == "." || double.TryParse(symbolString, out castValue));
            }
        }

        private bool InvalidLength
        {
            get { return this.Length == 0 || this.Length > SymNameNumberValidation.MaxNameLength; }
        }

        private int Length
        {
            get
            {
                return symbolString != null ? symbolString.Length : 0;
            }
        }

        /// <summary>
        /// Returns the NUL character for null or empty input. NUL is in neither character set, so
        /// empty strings fail the name test and fall to the last branch of Message.
        /// </summary>
        private char FirstChar
        {
            get { return this.Length > 0 ? symbolString[0] : Convert.ToChar(0); }
        }

        public SymNameNumberValidation(string newName)
        {
            this.symbolString = newName;
        }

        /// <summary>
        /// Empty when the string passes either test; the fixed invalid text otherwise.
        /// </summary>
        public string Caption
        {
            get
            {
                if (!this.ValidName && !this.ValidNumber)
                    return "Invalid: String must be either a valid name or valid number";
                return string.Empty;
            }
        }

        /// <summary>
        /// The branch depends on the first character alone, with no validity check first. Letters
        /// lead to the name report and digits to the number report. Anything else, including NUL
        /// for empty input, gets the first-character message.
        /// </summary>
        public string Message
        {
            get
            {
                if ("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(this.FirstChar))
                    return this.MessageName;
                else if ("0123456789".Contains(this.FirstChar))
                    return this.MessageNumber;

                return String.Format("The character \"{0}\" is not valid as the first character of either a name or number", this.FirstChar);
            }
        }

        /// <summary>
        /// Unlike ValidName, which stops at the first failure, this adds a paragraph for every rule
        /// broken, each followed by a blank line. Example: an 85-character string starting with '$'
        /// yields the length paragraph, the first-character paragraph and the invalid-character
        /// paragraph.
        /// </summary>
        private string MessageName
        {
            get
            {
                // Valid names have no invalid message
                if (this.ValidName)
                    return string.Empty;

                StringBuilder error = new StringBuilder();

                // Check for name attributes
                if (this.Length == 0)
                {
                    error.AppendLine("The length of the name can't be zero");
                    error.AppendLine();
                }

                if (this.Length > SymNameNumberValidation.MaxNameLength)
                {
                    error.AppendLine(String.Format("The maximum length of a name is {0} characters, the actual length is {1} characters.", SymNameNumberValidation.MaxNameLength, this.Length));
                    error.AppendLine();
                }

                // Check the first character of a name
                if (!"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(this.FirstChar))
                {
                    error.AppendLine(string.Format("\"{0}\" is not valid as the first character of a name.", this.FirstChar));
                    error.AppendLine("The first character of a name must be an upper or lower case letter");
                    error.AppendLine();
                }

                // Check the characters of the string
                IEnumerable<char> invalidChar = this.InvalidChar();

                // The set holds each bad character once, so "a$$" gives the singular message for
                // '$'.
                if (invalidChar != null)
                {
                    if (invalidChar.Count() == 1)
                    {
                        error.AppendLine(String.Format("\"{0}\" is not a valid character in a name.", invalidChar.First()));
                        error.AppendLine("Name characters must be an upper or lower case letter or a number");
                        error.AppendLine();
                    }
                    else
                    {
                        // Several bad characters share one pair of quotes, separated by commas.
                        // For "a$b%" the text reads "$, %" are not valid characters in a name.
                        error.Append("\"");
                        for (int i = 0; i < invalidChar.Count(); i++)
                        {
                            char ch = invalidChar.ElementAt(i);
                            if (i == invalidChar.Count() - 1)
                            {
                                error.Append(ch);
                            }
                            else
                            {
                                error.Append(ch.ToString() + ", ");
                            }
                        }
                        error.AppendLine("\" are not valid characters in a name.");
                        error.AppendLine("Name characters must be an upper or lower case letter or a number");
                        error.AppendLine();
                    }
                }

                return error.ToString();
            }
        }

        /// <summary>
        /// Returns empty for a valid number; otherwise quotes the whole string in the message.
        /// </summary>
        private string MessageNumber
        {
            get
            {
                // Valid numbers have no invalid message
                if (this.ValidNumber)
                    return string.Empty;

                if (this.symbolString != null)
                    return string.Format("\"{0}\" is not a valid number", this.symbolString);

                return "The string can't be empty";
            }
        }

        // This function checks the validity of each character in the string.
        private HashSet<char> InvalidChar()
        {
            // Stays null until the first bad character turns up, so null (not an empty set) means
            // every character is an ASCII letter or digit. A null string also yields null.
            HashSet<char> invalidChar = null;

            if (this.symbolString != null)
            {
                string fullString = this.symbolString;

                foreach (char ch in fullString)
                {
                    // Digits pass here in any position; callers enforce the first-character rule
                    // separately.
                    if (!"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".Contains(ch))
                    {
                        if (invalidChar == null)
                            invalidChar = new HashSet<char>();

                        invalidChar.Add(ch);
                    }
                }
            }

            return invalidChar;
        }
    }
}
