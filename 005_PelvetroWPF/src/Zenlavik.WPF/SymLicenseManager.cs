/*
 * Runs the startup license check against a registration server. Initialize validates any stored
 * key, runs registration when the result is Invalid, and then, while the status is Unconfirmed,
 * repeats a confirmation dialog until the server reports otherwise or the user closes it. Because
 * the Unconfirmed check comes after the Invalid one, a successful new registration leads straight
 * into confirmation. The static RegistrationContent carries the user's details between these
 * dialogs.
 */
using System.Xml.Linq;

namespace Zenlavik.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public static class SymLicenseManager
    {
        static readonly RegistrationContent data = new RegistrationContent(null);
        public static void Initialize()
        {
            // Any exception ends the check quietly and leaves the status as it stood at that
            // point.
            try
            {
                ValidateLicense();
                if (UICommon.LicenseData.Status == LicenseStatus.Invalid)
                    NewLicense();
                if (UICommon.LicenseData.Status == LicenseStatus.Unconfirmed)
                    WaitForConfirm();
            }
            catch (Exception)
            {
            }
        }

        static void ValidateLicense()
        {
            SymLicense license = UICommon.LicenseData;
            // Without a key nothing is sent, and the status stays as loaded.
            if(license.HasKey())
            {
                // Copies the stored identity into the shared registration data so the confirmation
                // dialog can use the email.
                data.Email = license.Email;
                data.FirstName = license.FirstName;
                data.LastName = license.LastName;

                Uri serverUri = new Uri("http://registration.example//Register/Validate");
                string postData = license.GetPostData();
                XElement result = HTTPComm.Post(serverUri, postData);
                // Failure will return a null
                if (result == null)
                    UICommon.LicenseData.Status = LicenseStatus.Valid;
                else
                {
                    // As with no reply at all, a reply without a status element counts as Valid;
                    // "confirmed" maps to Valid, "unconfirmed" to Unconfirmed, and any other text
                    // to Invalid.
                    XElement status = result.Element("status");
                    if (status != null)
                    {
                        switch (status.Value)
                        {
                            case "confirmed":
                                UICommon.LicenseData.Status = LicenseStatus.Valid;
                                break;
                            case "unconfirmed":
                                UICommon.LicenseData.Status = LicenseStatus.Unconfirmed;
                                break;
                            default:
                                UICommon.LicenseData.Status = LicenseStatus.Invalid;
                                break;
                        }
                    }
                    else
                        UICommon.LicenseData.Status = LicenseStatus.Valid;
                }
            }
        }

        static void WaitForConfirm()
        {
            while (UICommon.LicenseData.Status == LicenseStatus.Unconfirmed)
            {
                RegisterConfirmContent content = new RegisterConfirmContent(data.Email);
                RegisterConfirm confirmDiag = new RegisterConfirm()
                {
                    Owner = UICommon.MainForm,
                    DataContext = content.ViewModel,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                // Closing or cancelling the dialog (false or null) leaves the loop with the status
                // still Unconfirmed; otherwise the server is asked again.
                if (!(confirmDiag.ShowDialog() ?? false))
                    break;
                ValidateLicense();
                if (UICommon.LicenseData.Status == LicenseStatus.Unconfirmed)
                    MessageBox.Show("The email address has not been confirmed.  Please look for the confirmation email and click on the confirm link.", "Invalid license");
            }
        }
        internal static void NewLicense()
        {
            RegistrationDlg dlg = new RegistrationDlg()
            {
                Owner = UICommon.MainForm,
                DataContext = data.ViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            // The details are posted only when the form's dialog returns true; the key from the
            // reply is stored together with the form's name and email.
            if (dlg.ShowDialog() ?? false)
            {
                Uri serverUri = new Uri("http://registration.example//Register/New");
                string postData = data.GetPostData();
                XElement result = HTTPComm.Post(serverUri, postData);
                // When there is no reply, a message is shown and the license is left unchanged, so
                // Initialize skips the confirmation loop.
                if (result != null)
                {
                    string key = result.Element("key").Value;

                    SymLicense license = UICommon.LicenseData;
                    license.Key = key;
                    license.FirstName = data.FirstName;
                    license.LastName = data.LastName;
                    license.Email = data.Email;
                    // The new license is marked Unconfirmed so that Initialize goes on to the
                    // confirmation loop.
                    license.Status = LicenseStatus.Unconfirmed;
                    license.GetLicenseString();
                }
                else
                    MessageBox.Show(string.Format("The web site {0} did not respond", "http://registration.example/"), "Connection error");
            }

        }
    }
}
