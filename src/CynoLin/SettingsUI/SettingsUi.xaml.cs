namespace CynoLin.SettingsUI
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using Annotations;
    using Cache;
    using DataClient;
    using ViewModels;
    using VeltaLia.Gui.Tools;

    /// <summary>
    ///     Interaction logic for SettingsUi.xaml
    /// </summary>
    public sealed partial class SettingsUi : NTWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The view model
        /// </summary>
        private SettingsViewModel _viewModel;

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public SettingsViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsUi"/> class.
        /// </summary>
        public SettingsUi()
        {
            InitializeComponent();
            // The view model is assigned after InitializeComponent and through the property, so
            // PropertyChanged tells bindings about it.
            ViewModel = new SettingsViewModel();

            lblName.Text = "User Name";
            lblEmail.Text = "Email";
            lblAppId.Text = "AppId";
            lblExpire.Text = "Expire";
            lblServerId.Text = "Server ID";
            chkFilterZeroVolume.Content = "Filter zero volume ticks";

            Caption = "TorreLix";
        }

        #region Implementation

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsUi"/> class.
        /// </summary>
        /// <param name="nimbleMain">The nimble main.</param>
        /// <param name="info">The information.</param>
        /// <param name="api">The API.</param>
        internal SettingsUi(NimbleMain nimbleMain, LicenseInfo info, ProviderApi api)
        {
            // This constructor does not chain to the parameterless one, which avoids building a
            // second view model. Because of that, the label and caption setup below repeats the
            // other constructor's, and a change to one must be made to both.
            InitializeComponent();
            ViewModel = new SettingsViewModel(nimbleMain, info, api);

            lblName.Text = "User Name";
            lblEmail.Text = "Email";
            lblAppId.Text = "AppId";
            lblExpire.Text = "Expire";
            lblServerId.Text = "Server ID";
            chkFilterZeroVolume.Content = "Filter zero volume ticks";

            Caption = "TorreLix";
        }
        #endregion Implementation

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers this does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
