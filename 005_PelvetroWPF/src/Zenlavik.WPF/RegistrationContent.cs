/*
 * Backs the registration form: it holds the user's details, checks the required ones when OK is
 * executed, and turns everything into a URL-encoded post body with a hash. The hardware ID and
 * application version are computed on first read and then cached. A RegistrationViewModel made in
 * the constructor exposes only the name and email fields to the dialog.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Security.Cryptography;

namespace Zenlavik.WPF
{
    public class RegistrationContent : ContentBase
    {
        string appVersion = string.Empty;

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string School { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }

        string hardwareId = string.Empty;

        public string HardwareID
        {
            get
            {
                if (hardwareId == string.Empty)
                {
                    hardwareId = HardwareIDGenerator.Value();
                }
                return hardwareId;
            }
        }

        public string AppVersion
        {
            get
            {
                if (appVersion == string.Empty)
                {
                    Version version = Assembly.GetEntryAssembly().GetName().Version;
                    appVersion = version.ToString();
                }
                return appVersion;
            }
        }

        public RegistrationContent(ContentBase parentContent) : base(parentContent)
        {
            // Optional fields start as empty strings; Validate checks only first name, last name
            // and email.
            School = string.Empty;
            City = string.Empty;
            State = string.Empty;
            Country = string.Empty;
            ViewModel = new RegistrationViewModel(this);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            var commands = base.SetupCommands();
            // Adds the OK binding to whatever bindings the base class sets up.
            commands.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            return commands;
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            Window window = View as Window;

            // Setting DialogResult closes a modal window and makes ShowDialog return true; when
            // validation fails, the window stays open with the entered values.
            if(window != null && Validate())
                window.DialogResult = true;
        }

        bool Validate()
        {
            List<string> input_errors = new List<string>();
            // Null or zero length fails; a value made only of spaces has a length and passes.
            if ((this.FirstName == null) || (this.FirstName.Length == 0))
            {
                input_errors.Add("First name can't be empty");
            }
            if ((this.LastName == null) || (this.LastName.Length == 0))
            {
                input_errors.Add("Last name can't be empty");
            }
            if ((this.Email == null) || (this.Email.Length == 0))
            {
                input_errors.Add("Email address can't be empty");
            }
            if (input_errors.Count > 0)
            {
                string prompt;
                // One error gives a one-line message; several give a header and one indented line
                // each, e.g. both names empty yields "Input errors:", two indented lines and a
                // closing blank line.
                if (input_errors.Count == 1)
                {
                    prompt = "Input error:\r\n    " + input_errors[0];
                }
                else
                {
                    prompt = "Input errors:\r\n";
                    foreach (string item in input_errors)
                    {
                        prompt = prompt + "    " + item + "\r\n";
                    }
                    prompt = prompt + "\r\n";
                }

                MessageBox.Show(prompt, "Valildation error");
                return false;
            }
            return true;
        }

        public string GetPostData()
        {
            // ParseQueryString on an empty string returns HttpUtility's collection, whose ToString
            // URL-encodes each pair and joins the pairs with '&'.
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString.Add("email", Email);
            queryString.Add("firstname", FirstName);
            queryString.Add("lastname", LastName);
            queryString.Add("school", School);
            queryString.Add("city", City);
            queryString.Add("state", State);
            queryString.Add("country", Country);
            queryString.Add("appversion", AppVersion);
            queryString.Add("hardwareid", HardwareID);
            // The hash covers the same values as the other fields, so a field changed after
            // hashing would no longer match it.
            queryString.Add("hash", GetHash());

            return queryString.ToString();
        }

        string GetHash()
        {
            // The values are joined with no separator, in a fixed order that starts with email;
            // reordering them changes the hash.
            return HardwareIDGenerator.GetHash(string.Concat(
                   this.Email,
                   this.FirstName,
                   this.LastName,
                   this.School,
                   this.City,
                   this.State,
                   this.Country,
                   this.AppVersion,
                   this.HardwareID));
        }
    }
}
