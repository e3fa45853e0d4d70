/*
 * A modal notice shown after a successful deactivation request. It tells the user to confirm
 * through the emailed link and then register here with the same email; OK only closes it.
 */
using VeltaLia.Gui.Tools;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace CynoLin.SettingsUI
{
	/// <summary>
	/// Interaction logic for LicenseTransferComplete.xaml
	/// </summary>
	public partial class LicenseTransferComplete : NTWindow
    {
        public LicenseTransferComplete()
        {
            InitializeComponent();
            lblDescription.Text = "Please click on the ink received over email to deactivate license from previous computer. "
                + "Then register with same Email Id on this computer to migrate same license on this computer";
            Caption = "TorreLix";
            Title = "License Transfer";
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
