namespace CynoLin.SettingsUI
{
    using Annotations;
    using Cache;
    using Helpers;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using VeltaLia.Gui.Tools;

    /// <summary>
    /// The register app window
    /// </summary>
    /// <seealso cref="VeltaLia.Gui.Tools.NTWindow" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class RegisterApp : NTWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The license
        /// </summary>
        private LicenseInfo _license;

        /// <summary>
        /// The operation type
        /// </summary>
        public OperationType OperationType;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterApp"/> class.
        /// </summary>
        public RegisterApp()
        {
            // InitializeComponent creates lblName, lblEmail, lblPhoneNumber and
            // BtnLicenseTransfer, so it must run before any of them is assigned.
            InitializeComponent();
            lblName.Text = "Name";
            lblEmail.Text = "Email";
            lblPhoneNumber.Text = "Phone Number";

            BtnLicenseTransfer.Content = "License Transfer";
            Caption = "Register Application";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterApp"/> class.
        /// </summary>
        /// <param name="licence">The licence.</param>
        internal RegisterApp(LicenseInfo licence) : this()
        {
            // Chaining to this() sets the labels and caption first. Assigning through the property
            // rather than the field raises PropertyChanged, so bindings pick up the license.
            LicenseInfo = licence;
        }

        #region Properties

       /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the license information.
        /// </summary>
        /// <value>The license information.</value>
        public LicenseInfo LicenseInfo
        {
            get => _license;
            set
            {
                _license = value; 
                // PropertyChanged is raised on every assignment, even when the same license is
                // assigned again.
                OnPropertyChanged(nameof(LicenseInfo));
            }
        }
        #endregion Properties

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Handles the OnClick event of the BtnRegister control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnRegister_OnClick(object sender, RoutedEventArgs e)
        {
            // The caller reads OperationType after the window closes, so it must be set before
            // Close.
            OperationType = OperationType.Register;
            Close();
        }

        /// <summary>
        /// Handles the OnClick event of the BtnLicenseTransfer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnLicenseTransfer_OnClick(object sender, RoutedEventArgs e)
        {
            OperationType = OperationType.LicenseTransfer;
            Close();
        }

        /// <summary>
        /// Handles the OnClick event of the BtnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Cancel leaves OperationType untouched, so the caller sees its default value or
            // whatever was set before.
            Close();
        }
    }
}
