/*
 * Collects an email address and sends a deactivation request for the license tied to it through
 * ProviderApi. Submit disables its button until ProcessAnswer runs; NimbleMain calls ProcessAnswer
 * on the UI thread. ProcessAnswer re-enables the button, then opens the completion dialog on
 * success or shows the message.
 */
using CynoLin.DataClient;
using VeltaLia.Gui.Tools;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace CynoLin.SettingsUI
{
	/// <summary>
	/// Interaction logic for LicenseTransfer.xaml
	/// </summary>
	public partial class LicenseTransfer : NTWindow
    {
        private readonly ProviderApi _api;

        /// <summary>
        /// With this constructor alone _api stays null, so Submit depends on the two-argument one.
        /// </summary>
        public LicenseTransfer()
        {
            InitializeComponent();
            lblEmail.Text = "Email Id";
            lblDescription.Text = "License transfer is used to Transfer your existing license from other computer to this computer";
            Caption = "License Transfer";
        }

        public LicenseTransfer(ProviderApi api, string email) : this()
        {
            _api = api;
            if (!string.IsNullOrEmpty(email))
            {
                txtEmail.Text = email;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed before checking. An invalid address is replaced by the error text in the box
            // itself, so resubmitting without editing fails again.
            var email = txtEmail.Text.Trim();
            if (NimbleMain.IsValidEmail(email))
            {
                btnSubmit.IsEnabled = false;
                _api.DeactivateRequest(email);
            }
            else
            {
                txtEmail.Text = "Invalid email!";
            }
        }

        public void ProcessAnswer(string message)
        {
            btnSubmit.IsEnabled = true;
            // Success is detected only by exact equality with the resource text.
            if (message == Resource.DeactivateSuccessMessage)
            {
                new LicenseTransferComplete().ShowDialog();
            }
            else
            {
                _ = MessageBox.Show(message, "License Deactivation", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
