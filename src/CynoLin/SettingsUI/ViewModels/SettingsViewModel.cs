using CynoLin.Cache;
using CynoLin.DataClient;
using CynoLin.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CynoLin.SettingsUI.ViewModels
{
    using Helpers;
    using System.Windows.Input;

    /// <summary>
    /// The settings window view model: exchanges and their instruments from the server, the
    /// licence details and the zero-volume setting.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// The adapter
        /// </summary>
        private readonly NimbleMain _nimbleMain;

        /// <summary>
        /// The licence
        /// </summary>
        private readonly LicenseInfo _info;

        /// <summary>
        /// The API
        /// </summary>
        private readonly ProviderApi _api;

        /// <summary>
        /// The instruments enabled per exchange when they were loaded, which Continue compares
        /// with the instruments enabled then.
        /// </summary>
        private readonly Dictionary<string, List<InstrumentInfo>> _loadedEnabled = new Dictionary<string, List<InstrumentInfo>>();

        /// <summary>
        /// The number of exchanges whose instruments are still awaited from the server
        /// </summary>
        private int _pendingLoads;

        private List<LocalInstruments> _exchanges;
        private bool _isLoading;
        private string _loadingText;
        private ICommand _refreshCommand;
        private ICommand _continueCommand;
        private ICommand _licenseTransferCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsViewModel"/> class.
        /// </summary>
        public SettingsViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsViewModel"/> class and asks the
        /// server for the exchanges.
        /// </summary>
        /// <param name="nimbleMain">The adapter.</param>
        /// <param name="info">The licence.</param>
        /// <param name="api">The API.</param>
        internal SettingsViewModel(NimbleMain nimbleMain, LicenseInfo info, ProviderApi api)
        {
            _nimbleMain = nimbleMain;
            _info = info;
            _api = api;

            _api.ExchangeLoaded += ApiOnExchangeLoaded;
            _api.InstrumentsLoaded += ApiOnInstrumentsLoaded;
            _api.ServerInfoChanged += (s, e) => OnPropertyChanged(nameof(ServerId));
            _api.OnServerError += message => LoadingText = message;

            ShowLoading("Loading exchanges ...");
            _api.LoadExchanges();
        }

        #region Properties

        /// <summary>
        /// Gets the exchanges.
        /// </summary>
        public List<LocalInstruments> Exchanges
        {
            get => _exchanges;
            private set
            {
                _exchanges = value;
                OnPropertyChanged(nameof(Exchanges));
            }
        }

        /// <summary>
        /// Gets the selected exchange, its filters and its instruments.
        /// </summary>
        public InstrumentSettingsViewModel InstrumentSettings { get; } = new InstrumentSettingsViewModel();

        /// <summary>
        /// Gets a value indicating whether the server is still being asked.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Gets the loading text.
        /// </summary>
        public string LoadingText
        {
            get => _loadingText;
            private set
            {
                _loadingText = value;
                OnPropertyChanged(nameof(LoadingText));
            }
        }

        public string UserName => _info?.UserName;

        public string UserEmail => _info?.UserEmail;

        public string AppId => _info?.AppId == null ? string.Empty : LicenseInfoHelper.GetHiddenAppId(_info.AppId);

        public DateTime? LicenseExpiration => _info?.LicenseExpiration;

        public string ServerId => _api?._serverID;

        /// <summary>
        /// Gets or sets a value indicating whether ticks and bars with no volume are dropped.
        /// </summary>
        public bool FilterZeroVolumeTicks
        {
            get => _nimbleMain?.GetSettings().FilterZeroVolumeTicks ?? false;
            set
            {
                _nimbleMain.UpdateSettings(value);
                OnPropertyChanged(nameof(FilterZeroVolumeTicks));
            }
        }

        /// <summary>
        /// Asks the server again for the selected exchange's instruments.
        /// </summary>
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new RelayCommand(p => InstrumentSettings.SelectedExchange != null, p =>
        {
            _pendingLoads++;
            ShowLoading($"Loading {InstrumentSettings.SelectedExchange.Exchange} instruments ...");
            _api.LoadInstruments(InstrumentSettings.SelectedExchange.Exchange);
        }));

        /// <summary>
        /// Writes the enabled instruments into the platform and reports the connection ready.
        /// </summary>
        public ICommand ContinueCommand => _continueCommand ?? (_continueCommand = new RelayCommand(p => Exchanges != null, p => Continue()));

        public ICommand LicenseTransferCommand => _licenseTransferCommand ?? (_licenseTransferCommand = new RelayCommand(p => true, p => _nimbleMain.TransferLicense(_info?.UserEmail)));

        #endregion Properties

        /// <summary>
        /// Saves each exchange's instruments, writes the enabled ones into the platform's database
        /// and removes those switched off since they were loaded.
        /// </summary>
        private void Continue()
        {
            var removable = new List<InstrumentInfo>();
            foreach (var exchange in Exchanges)
            {
                var enabled = exchange.Instruments.Where(c => c.IsEnabled).ToList();
                if (_loadedEnabled.TryGetValue(exchange.Exchange, out var loaded))
                {
                    removable.AddRange(loaded.Where(c => !enabled.Contains(c)));
                }

                _loadedEnabled[exchange.Exchange] = enabled;
                exchange.Save();
            }

            _api.UpdateInstruments();
            NTDbHelper.RemoveInstruments(removable);
            _api.InstrumentsInitiated();
            // UpdateInstruments reloaded the instruments from their files: show the reloaded ones.
            InstrumentSettings.SelectedExchange = InstrumentSettings.SelectedExchange;
        }

        private void ApiOnExchangeLoaded(List<LocalInstruments> exchanges)
        {
            foreach (var exchange in exchanges)
            {
                _loadedEnabled[exchange.Exchange] = exchange.Instruments.Where(c => c.IsEnabled).ToList();
            }

            _pendingLoads = exchanges.Count;
            Exchanges = exchanges;
            InstrumentSettings.SelectedExchange = exchanges.FirstOrDefault();
            ShowLoading("Loading instruments ...");
            IsLoading = _pendingLoads > 0;
            foreach (var exchange in exchanges.ToList())
            {
                _api.LoadInstruments(exchange.Exchange);
            }
        }

        private void ApiOnInstrumentsLoaded(string exchange)
        {
            _pendingLoads--;
            if (InstrumentSettings.SelectedExchange?.Exchange == exchange)
            {
                InstrumentSettings.SelectedExchange = InstrumentSettings.SelectedExchange;
            }

            if (_pendingLoads <= 0)
            {
                IsLoading = false;
                LoadingText = string.Empty;
            }
        }

        private void ShowLoading(string text)
        {
            LoadingText = text;
            IsLoading = true;
        }
    }
}
