using CynoLin.Cache;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CynoLin.SettingsUI.ViewModels
{
    using Helpers;
    using System.Windows.Input;

    /// <summary>
    /// The instrument settings view model
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class InstrumentSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// The empty value
        /// </summary>
        private const string EMPTY_VALUE = " All---";

        /// <summary>
        /// The selected exchange
        /// </summary>
        private LocalInstruments _selectedExchange;

        /// <summary>
        /// The selected expire
        /// </summary>
        private string _selectedExpire;

        /// <summary>
        /// The selected product
        /// </summary>
        private string _selectedProduct;

        /// <summary>
        /// The selected name
        /// </summary>
        private string _selectedName;

        /// <summary>
        /// The selected option type
        /// </summary>
        private string _selectedOptionType;

        /// <summary>
        /// The selected strike price
        /// </summary>
        private string _selectedStrikePrice;

        /// <summary>
        /// The selected month future
        /// </summary>
        private string _selectedMonthFuture;

        /// <summary>
        /// The clear command
        /// </summary>
        private ICommand _clearCommand;

        /// <summary>
        /// The instrument enabled
        /// </summary>
        private ICommand _instrumentEnabled;

        #region Properties
        /// <summary>
        /// Gets or sets the selected exchange.
        /// </summary>
        /// <value>The selected exchange.</value>
        public LocalInstruments SelectedExchange
        {
            get => _selectedExchange;
            set
            {
                _selectedExchange = value;
                // A null exchange makes the comparison false, so nothing loads. Instruments load
                // only while the list is empty, so an exchange that loads zero instruments tries
                // again each time it is selected.
                if (SelectedExchange?.Instruments.Count == 0)
                    SelectedExchange.LoadInstruments();

                OnPropertyChanged(nameof(SelectedExchange));
                OnPropertyChanged(nameof(Expirations));
                OnPropertyChanged(nameof(Products));
                OnPropertyChanged(nameof(OptionTypes));
                OnPropertyChanged(nameof(StrikePrices));
                OnPropertyChanged(nameof(MonthFutures));
                OnPropertyChanged(nameof(Products));

                // Resets every filter to the "all" sentinel, so a filter chosen for the previous
                // exchange does not narrow the new one.
                InitSelection();
                OnPropertyChanged(nameof(FindedInstruments));
            }
        }

        /// <summary>
        /// Gets the expirations.
        /// </summary>
        /// <value>The expirations.</value>
        public IEnumerable<string> Expirations
        {
            get
            {
                // Choices come from the already filtered list, so they narrow as other filters are
                // set. The result is null when no exchange is selected. Example: expiries A, A, B
                // give A, B and the sentinel.
                var expire = FindedInstruments?
                    .GroupBy(c => c.Expiry)
                    .Select(c => c.Key)
                    .ToList();

                // The sentinel is added even when the filtered list is empty, so the "all" choice
                // is always offered.
                expire?.Add(EMPTY_VALUE);

                return expire?
                    .OrderBy(c => c);
            }
        }

        /// <summary>
        /// Gets the products.
        /// </summary>
        /// <value>The products.</value>
        public IEnumerable<string> Products
        {
            get
            {
                var product = FindedInstruments?
                    .GroupBy(c => c.Product)
                    .Select(c => c.Key)
                    .ToList();

                product?.Add(EMPTY_VALUE);

                return product?.OrderBy(c => c);
            }
        }

        /// <summary>
        /// Gets the option types.
        /// </summary>
        /// <value>The option types.</value>
        public IEnumerable<string> OptionTypes
        {
            get
            {
                var option = FindedInstruments?
                    .GroupBy(c => c.OptionType)
                    .Select(c => c.Key)
                    .ToList();

                option?.Add(EMPTY_VALUE);

                return option?.OrderBy(c => c);
            }
        }

        /// <summary>
        /// Gets the strike prices.
        /// </summary>
        /// <value>The strike prices.</value>
        public IEnumerable<string> StrikePrices
        {
            get
            {
                // Strikes are formatted with the invariant culture to match the text comparison in
                // FindedInstruments. Changing one format without the other stops strike filtering
                // from matching.
                var strike = FindedInstruments?
                    .GroupBy(c => c.StrikePrice)
                    .Select(c => c.Key.ToString(CultureInfo.InvariantCulture))
                    .ToList();

                strike?.Add(EMPTY_VALUE);

                return strike?.OrderBy(c => c);
            }
        }

        /// <summary>
        /// The month futures dictionary
        /// </summary>
        private readonly Dictionary<string, string> _monthFuturesDict = new Dictionary<string, string>
        {
            { "Current Month Futures", "_I" },
            { "Near Month Futures", "_II" },
            { "Far Month Futures", "_III" }
        };

        /// <summary>
        /// Gets the month futures.
        /// </summary>
        /// <value>The month futures.</value>
        public IEnumerable<string> MonthFutures
        {
            get
            {
                var trdSymbols = FindedInstruments?
                    .Select(c => c.TradeSymbol)
                    .ToList();
                // Unlike the other lists, this one is returned in dictionary order, not sorted,
                // with the sentinel last.
                if (trdSymbols == null) return null;

                var result = new List<string>();

                foreach (var futures in _monthFuturesDict)
                {
                    // The suffixes do not overlap. "ABC_III" does not end with "_II", and "ABC_II"
                    // does not end with "_I", so each symbol maps to one entry.
                    if (trdSymbols.Any(c => c.EndsWith(futures.Value)))
                        result.Add(futures.Key);
                }

                result.Add(EMPTY_VALUE);

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the selected expire.
        /// </summary>
        /// <value>The selected expire.</value>
        public string SelectedExpire
        {
            get => _selectedExpire;
            set
            {
                // A null, empty or sentinel selection means no filter. An instrument with an empty
                // Expiry passes any expiry filter, while an empty Product or OptionType fails a
                // product or option-type filter.
                _selectedExpire = value;
                OnPropertyChanged(nameof(SelectedExpire));
                OnPropertyChanged(nameof(FindedInstruments));
            }
        }

        /// <summary>
        /// Gets or sets the selected strike price.
        /// </summary>
        /// <value>The selected strike price.</value>
        public string SelectedStrikePrice
        {
            get => _selectedStrikePrice;
            set
            {
                _selectedStrikePrice = value;
                OnPropertyChanged(nameof(SelectedStrikePrice));
                OnPropertyChanged(nameof(FindedInstruments));
            }
        }

        /// <summary>
        /// Gets or sets the type of the selected option.
        /// </summary>
        /// <value>The type of the selected option.</value>
        public string SelectedOptionType
        {
            get => _selectedOptionType;
            set
            {
                _selectedOptionType = value;
                OnPropertyChanged(nameof(SelectedOptionType));
                OnPropertyChanged(nameof(FindedInstruments));
            }
        }

        /// <summary>
        /// Gets or sets the name of the selected.
        /// </summary>
        /// <value>The name of the selected.</value>
        public string SelectedName
        {
            get => _selectedName;
            set
            {
                _selectedName = value;
                OnPropertyChanged(nameof(SelectedName));
                OnPropertyChanged(nameof(FindedInstruments));
            }
        }

        /// <summary>
        /// Gets or sets the selected product.
        /// </summary>
        /// <value>The selected product.</value>
        public string SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                _selectedProduct = value;
                OnPropertyChanged(nameof(SelectedProduct));
                OnPropertyChanged(nameof(FindedInstruments));
            }
        }

        /// <summary>
        /// Gets or sets the selected month future.
        /// </summary>
        /// <value>The selected month future.</value>
        public string SelectedMonthFuture
        {
            get => _selectedMonthFuture;
            set
            {
                // The value must be null, empty, the sentinel or a key of _monthFuturesDict. Any
                // other value makes the dictionary lookup in FindedInstruments throw.
                _selectedMonthFuture = value;
                OnPropertyChanged(nameof(SelectedMonthFuture));
                OnPropertyChanged(nameof(FindedInstruments));
            }
        }

        /// <summary>
        /// Gets the finded instruments.
        /// </summary>
        /// <value>The finded instruments.</value>
        public List<InstrumentInfo> FindedInstruments => SelectedExchange?.Instruments.Where(c =>
            (string.IsNullOrEmpty(SelectedExpire) || string.Equals(EMPTY_VALUE, SelectedExpire) || string.IsNullOrEmpty(c.Expiry) || c.Expiry.Equals(SelectedExpire))
            && (string.IsNullOrEmpty(SelectedProduct) || string.Equals(EMPTY_VALUE, SelectedProduct) || (!string.IsNullOrEmpty(c.Product) && c.Product.Equals(SelectedProduct)))
            && (string.IsNullOrEmpty(SelectedOptionType) || string.Equals(EMPTY_VALUE, SelectedOptionType) || (!string.IsNullOrEmpty(c.OptionType) && c.OptionType.Equals(SelectedOptionType)))
            && (string.IsNullOrEmpty(SelectedStrikePrice) || string.Equals(EMPTY_VALUE, SelectedStrikePrice) || c.StrikePrice.ToString(CultureInfo.InvariantCulture).Equals(SelectedStrikePrice))
            && (string.IsNullOrEmpty(SelectedMonthFuture) || string.Equals(EMPTY_VALUE, SelectedMonthFuture) || c.TradeSymbol.EndsWith(_monthFuturesDict[SelectedMonthFuture])))
            .ToList();

        /// <summary>
        /// Gets a value indicating whether this <see cref="InstrumentSettingsViewModel"/> is selected.
        /// </summary>
        /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
        public bool SelectAll
        {
            // FindedInstruments builds a new list on each access. An empty filtered list gives
            // true, and no selected exchange gives false.
            get => FindedInstruments != null && FindedInstruments.All(c => c.IsEnabled);
            set
            {
                // Only instruments passing the current filters are changed. Hidden ones keep their
                // state.
                FindedInstruments?.ForEach(c => c.IsEnabled = value);
                OnPropertyChanged(nameof(SelectAll));
                OnPropertyChanged(nameof(InstrumentsEnabled));
            }
        }

        /// <summary>
        /// Gets the clear filter.
        /// </summary>
        /// <value>The clear filter.</value>
        public ICommand ClearFilter
        {
            get
            {
                // Created once and cached. Clearing sets null rather than the sentinel; both mean
                // no filter. Each assignment raises FindedInstruments, so the list is rebuilt six
                // times.
                return _clearCommand ?? (_clearCommand = new RelayCommand((p) => true, (p) =>
                   {
                       SelectedExpire = null;
                       SelectedProduct = null;
                       SelectedName = null;
                       SelectedOptionType = null;
                       SelectedStrikePrice = null;
                       SelectedMonthFuture = null;
                   }));
            }
        }

        /// <summary>
        /// Gets the instruments enabled.
        /// </summary>
        /// <value>The instruments enabled.</value>
        public ICommand InstrumentsEnabled
        {
            get
            {
                return _instrumentEnabled ?? (_instrumentEnabled = new RelayCommand((p) => true, (p) =>
                   {
                       // This only raises notifications, so the SelectAll check box re-evaluates
                       // after a single instrument is toggled.
                       OnPropertyChanged(nameof(InstrumentsEnabled));
                       OnPropertyChanged(nameof(SelectAll));
                   }));
            }
        }
        #endregion Properties

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // Any change to the filtered set also refreshes SelectAll, since its value depends on
            // that set.
            if (propertyName == nameof(FindedInstruments))
                OnPropertyChanged(nameof(SelectAll));
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Inits the selection.
        /// </summary>
        private void InitSelection()
        {
            // Each assignment raises FindedInstruments. Using the sentinel for SelectedMonthFuture
            // skips the dictionary lookup.
            SelectedStrikePrice = EMPTY_VALUE;
            SelectedExpire = EMPTY_VALUE;
            SelectedOptionType = EMPTY_VALUE;
            SelectedProduct = EMPTY_VALUE;
            SelectedName = EMPTY_VALUE;
            SelectedMonthFuture = EMPTY_VALUE;
        }
    }
}
