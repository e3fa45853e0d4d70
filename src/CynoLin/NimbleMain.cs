/*
 * Connects the host platform's adapter interface to a vendor feed reached through ProviderApi,
 * serving only level-1 quotes and historical bars, while the order, account, depth, news, hotlist
 * and fundamental members do nothing. RequestBars stores each request in _pendingBarsRequests
 * under a new GUID state key. UpdateHistoricalOhlcData or UpdateHistoricalTickData, given that
 * key, removes the entry, fills the bars and runs the request's callback. SubscribeMarketData
 * keeps callback lists per vendor symbol in _l1Subs, and UpdateMarketData sends each quote to
 * them. License check, registration and transfer answers come back through the Update/Answer
 * methods and are shown in WPF windows on the UI thread.
 */
using VeltaLia.Adapter;
using VeltaLia.Cbi;
using VeltaLia.Core;
using VeltaLia.Data;
using VeltaLia.NinjaScript;
using VeltaLia.NinjaScript.Adapters;
using CynoLin.Cache;
using CynoLin.ConnectObjects;
using CynoLin.DataClient;
using CynoLin.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace CynoLin
{
    public sealed class NimbleMain : AdapterBase, IAdapter, IDisposable
    {
        public NimbleMain()
        {
        }

        /// <summary>
        /// Keyed by the vendor symbol (the Value of InstrumentHelper.GetInstrument), so several
        /// platform instruments that map to one symbol share an entry, each with its own callback
        /// keyed by instrument. It is concurrent because UpdateMarketData reads it while
        /// subscriptions change.
        /// </summary>
        private readonly ConcurrentDictionary<string, WrpL1Subscription> _l1Subs = new ConcurrentDictionary<string, WrpL1Subscription>();
        /// <summary>
        /// Keyed by the GUID state string from RequestBars and guarded by _locker. An entry is
        /// removed on the first response for its key, so any later response with that key finds
        /// nothing and returns.
        /// </summary>
        private readonly Dictionary<string, WrpBarsRequest> _pendingBarsRequests = new Dictionary<string, WrpBarsRequest>();
        private readonly object _locker = new object();
        private ProviderApi _api;
        private IConnection _connection;
        /// <summary>
        /// Starts with defaults and is replaced from storage only in ShowInfoWindow.
        /// </summary>
        private LocalSettings _settings = new LocalSettings();
        private NimbleStreamNtOptions _options;
        /// <summary>
        /// Loaded on the first CheckLicense call; UpdateLicense and the registration paths read and
        /// write it, so it is null until CheckLicense has run.
        /// </summary>
        private LicenseInfo _info;
        private SettingsUI.LicenseTransfer _licTransfer;
        private SettingsUI.SettingsUi _settingsUi;
        /// <summary>
        /// True from Connect until Disconnect; while true the settings window's Closing handler
        /// cancels any close, so only Disconnect can close that window.
        /// </summary>
        private bool _connected;

        public void Connect(IConnection connection)
        {
            _connection = connection;
            _options = connection.Options as NimbleStreamNtOptions;
            // A fresh ProviderApi is built on each Connect and receives this adapter; Dispose
            // nulls it again.
            _api = new ProviderApi(this);
            _api.Authorized += ApiOnAuthorized;
            // Any unhandled exception in the app domain is written to the platform log by
            // CurrentDomain_UnhandledException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            _connected = true;
            _api.Connect();
        }

        /// <summary>
        /// Does nothing until Connect has set _connection. Error messages become
        /// "[nimbleStreamNT]|[method]:message", while plain messages pass unchanged; the text
        /// always goes to the platform log and to the trace callback only when tracing is on.
        /// </summary>
        internal void UpdateLog(string methodName, string message, bool isError = false)
        {
            if (_connection != null)
            {
                string finalMessage = message;
                if (isError)
                {
                    finalMessage = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "[{0}]|[{1}]:{2}", "nimbleStreamNT", methodName, message);
                }

                if (_connection.Trace.Test)
                {
                    _connection.TraceCallback(finalMessage);
                }
                VeltaLia.NinjaScript.NinjaScript.Log(finalMessage, isError ? LogLevel.Error : LogLevel.Information);
            }
        }

        internal void UpdateStatusIndication(ConnectionStatus status, string message, bool panicError = false)
        {
            if (_connection != null)
            {
                // The same status is passed as both status arguments; panicError selects
                // ConnectionLost, otherwise NoError.
                _connection.ConnectionStatusCallback(status, status, panicError ? ErrorCode.ConnectionLost : ErrorCode.NoError, message);
            }
        }

        /// <summary>
        /// uiSymbol must be the vendor-symbol key used in _l1Subs, or the quote is ignored. With
        /// the zero-volume filter on, a quote whose LastTradeQty is 0 or less is dropped whole, bid
        /// and ask included. Every callback gets nine events per quote, all stamped with
        /// LastTradeTime.
        /// </summary>
        internal void UpdateMarketData(string uiSymbol, nimbleStream.DataStream.DS_RealtimeResult value)
        {
            if (_settings.FilterZeroVolumeTicks && value.LastTradeQty <= 0)
            {
                return;
            }

            try
            {
                if (_l1Subs.TryGetValue(uiSymbol, out var l1Subscription))
                {
                    foreach (var callback in l1Subscription.L1Callbacks.Values)
                    {
                        // Open interest and daily volume are passed in both the price and the
                        // volume argument.
                        callback(MarketDataType.OpenInterest, value.OpenInterest, value.OpenInterest, value.LastTradeTime, default);
                        // Prices are snapped to the instrument's tick size before they reach the
                        // platform.
                        callback(MarketDataType.DailyHigh, l1Subscription.Instrument.MasterInstrument.RoundToTickSize(value.High), default, value.LastTradeTime, default);
                        callback(MarketDataType.DailyLow, l1Subscription.Instrument.MasterInstrument.RoundToTickSize(value.Low), default, value.LastTradeTime, default);
                        callback(MarketDataType.DailyVolume, value.TotalQtyTraded, value.TotalQtyTraded, value.LastTradeTime, default);
                        callback(MarketDataType.LastClose, l1Subscription.Instrument.MasterInstrument.RoundToTickSize(value.Close), default, value.LastTradeTime, default);
                        callback(MarketDataType.Opening, l1Subscription.Instrument.MasterInstrument.RoundToTickSize(value.Open), default, value.LastTradeTime, default);
                        callback(MarketDataType.Ask, l1Subscription.Instrument.MasterInstrument.RoundToTickSize(value.SellPrice), value.SellQty, value.LastTradeTime, default);
                        callback(MarketDataType.Bid, l1Subscription.Instrument.MasterInstrument.RoundToTickSize(value.BuyPrice), value.BuyQty, value.LastTradeTime, default);
                        callback(MarketDataType.Last, l1Subscription.Instrument.MasterInstrument.RoundToTickSize(value.LastTradePrice), value.LastTradeQty, value.LastTradeTime, default);
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateLog(nameof(UpdateMarketData), ex.ToString());
            }
        }

        /// <summary>
        /// state is the GUID key from RequestBars. The entry is taken out under the lock, so only
        /// one call can finish a request, and an unknown key returns quietly. RequestBars also
        /// calls this with an empty list to end a failed request.
        /// </summary>
        internal void UpdateHistoricalOhlcData(nimbleStream.DataStream.HistoryType periodicity, List<nimbleStream.DataStream.DS_HistoryOHLCResultItem> value, string state)
        {
            try
            {
                WrpBarsRequest barsInfo;
                lock (_locker)
                {
                    if (_pendingBarsRequests.TryGetValue(state, out barsInfo))
                    {
                        _pendingBarsRequests.Remove(state);
                    }
                }
                if (barsInfo == null)
                {
                    return;
                }

                var bars = barsInfo.Bars as Bars;
                // Only the first and last times are compared; a newest-first list is reversed so
                // bars are added oldest first.
                if (value.Count > 1 && value[0].LastTradeTime > value[value.Count - 1].LastTradeTime)
                {
                    value.Reverse();
                }

                foreach (var item in value)
                {
                    //Filter Zero Volume Ticks
                    if (!_settings.FilterZeroVolumeTicks || item.TradedQty > 0)
                    {
                        if (_connection.Status == ConnectionStatus.Disconnecting || _connection.Status == ConnectionStatus.Disconnected) //history goes on when btn is pressed really quick after first try, hist obj dispos, exception appears
                        {
                            break;
                        }
                        // A Close outside the range widens one side: Open 10, High 12, Low 9,
                        // Close 13 becomes High 13.
                        if (item.Close > item.High)
                        {
                            item.High = item.Close;
                        }
                        else if (item.Close < item.Low)
                        {
                            item.Low = item.Close;
                        }
                        // A bar that is still inconsistent after widening is skipped, for example
                        // Open 15 with High 12.
                        if (item.Open < item.Low || item.Open > item.High || item.High < item.Low)
                        {
                            continue;
                        }
                        // Minute and hourly bar times are moved one second later before adding,
                        // as the platform would otherwise lose a bar during a bulk add.
                        if (periodicity == nimbleStream.DataStream.HistoryType.Minute || periodicity == nimbleStream.DataStream.HistoryType.Hourly) // bug in veltalia , we lose data of one candle while adding bulk data
                        {
                            item.LastTradeTime = item.LastTradeTime.AddSeconds(1);
                        }

                        // bars is null when the request's Bars is not a concrete Bars; then
                        // nothing is added, and the callback still runs with null.
                        bars?.Add(item.Open, item.High, item.Low, item.Close, item.LastTradeTime, item.TradedQty, double.MinValue, double.MinValue);
                        // Open interest is cast to int and cached per bar time for the same Bars
                        // object.
                        if (bars != null) global::Helpers.OpenInterestCache.Add(bars, item.LastTradeTime, (int)item.OpenInterest);
                    }
                    // The progress steps once per received item, whether it was filtered out or
                    // not.
                    if (barsInfo.Progress != null)
                    {
                        barsInfo.Progress.Message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Loaded");

                        barsInfo.Progress.PerformStep();
                    }
                }
                // Runs even when the loop stopped early on disconnect, with the bars added up to
                // then. An exception skips it and is only logged.
                barsInfo.BarsCallback(bars, ErrorCode.NoError, string.Empty);
            }
            catch (Exception ex)
            {
                UpdateLog("UpdateHistoricalOHLCData", ex.ToString());
            }
        }

        /// <summary>
        /// Each tick becomes a bar with open, high, low and close all set to the trade price. There
        /// is no disconnect check here, and the callback runs before the progress steps, the
        /// reverse of the OHLC order.
        /// </summary>
        internal void UpdateHistoricalTickData(List<nimbleStream.DataStream.DS_HistoryTickResultItem> value, string state)
        {
            try
            {
                WrpBarsRequest barsInfo = null;
                lock (_locker)
                {
                    if (_pendingBarsRequests.TryGetValue(state, out barsInfo))
                    {
                        _pendingBarsRequests.Remove(state);
                    }
                }
                if (barsInfo == null)
                {
                    return;
                }
                if (value.Count > 1 && value[0].LastTradeTime > value[value.Count - 1].LastTradeTime)
                {
                    value.Reverse();
                }
                foreach (var item in value.Where(itm => !_settings.FilterZeroVolumeTicks || itm.TradedQty > 0))
                {
                    // SellPrice and BuyPrice fill the last two arguments, which the OHLC path sets
                    // to double.MinValue.
                    barsInfo.Bars.Add(item.LastTradePrice, item.LastTradePrice, item.LastTradePrice, item.LastTradePrice, item.LastTradeTime, item.TradedQty, item.SellPrice, item.BuyPrice);
                }

                barsInfo.BarsCallback(barsInfo.Bars, ErrorCode.NoError, string.Empty);
                if (barsInfo.Progress != null)
                {
                    barsInfo.Progress.Message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Loaded");

                    barsInfo.Progress.PerformStep();
                }
            }
            catch (Exception ex)
            {
                UpdateLog("UpdateHistoricalOHLCData", ex.ToString());
            }
        }

        /// <summary>
        /// Success (no error text, activated and enabled) copies the answer into _info, keeping its
        /// AppId, and points the api at the returned endpoint. A try-again text re-runs
        /// CheckLicense without logging. A not-found text, or a clean answer that is neither
        /// activated nor enabled, opens registration. An expired text shows the masked app id.
        /// Anything else, including a clean answer that is activated but not enabled, reaches the
        /// last branch.
        /// </summary>
        internal void UpdateLicense(LicenseInfo info, string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(errorMessage) && info.Activated && info.Enabled)
            {
                _info.Phone = info.Phone;
                _info.UserName = info.UserName;
                _info.UserEmail = info.UserEmail;
                _info.StreamApiEndPoint = info.StreamApiEndPoint;
                _info.StreamApiKey = info.StreamApiKey;
                _info.Enabled = info.Enabled;
                _info.Activated = info.Activated;
                _info.Premium = info.Premium;
                _info.LicenseExpiration = info.LicenseExpiration;
                _api.SetEndpoint(_info.StreamApiEndPoint, _info.StreamApiKey);
            }
            else if (errorMessage == Resource.TryAgainErrorText)
            {
                CheckLicense(false);
            }
            else if (errorMessage == Resource.GetAppAccess_notFound || (string.IsNullOrWhiteSpace(errorMessage) && !info.Activated && !info.Enabled))
            {
                InitRegistration();
            }
            else if (errorMessage == Resource.GetAppAccess_licenseExpired)
            {
                // The id comes from the stored _info, not from the answer, and is masked by the
                // helper before it is shown.
                string licenceId = Helpers.LicenseInfoHelper.GetHiddenAppId(_info.AppId);
                var messageFormat = $"{errorMessage}\r\nLicenceID: {licenceId},\r\nEmail: {info.UserEmail}";
                _ = MessageBox.Show(messageFormat, "License Info", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                _ = MessageBox.Show(errorMessage, "License Info", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// A try-again answer resends the registration with the same _info; any other answer is
        /// only shown.
        /// </summary>
        internal void RegisterAnswer(string msg)
        {
            if (msg == Resource.TryAgainErrorText)
            {
                _api.RegisterRequest(_info);
            }
            else
            {
                _ = MessageBox.Show(msg, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Re-enters itself on the UI thread, which owns the transfer window's controls. It does
        /// nothing when no transfer dialog is open, because _licTransfer is set only while
        /// TransferLicense shows one.
        /// </summary>
        internal void ProcessDeactivationAnswer(string message)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() => ProcessDeactivationAnswer(message));
                return;
            }
            _licTransfer?.ProcessAnswer(message);
        }

        internal void ShowInfoWindow()
        {
            // Reloading replaces the in-memory settings, so the window and the data filter both
            // use the stored values from here on.
            _settings = LocalSettings.Load();
            Application.Current.Dispatcher.Invoke(() =>
            {
                _settingsUi = new SettingsUI.SettingsUi(this, _info, _api);
                _settingsUi.Closing += (s, e) =>
                {
                    // Cancels any close while connected; Disconnect clears _connected before it
                    // closes the window.
                    e.Cancel = _connected;
                };
                _settingsUi.Show();
            });
        }

        /// <summary>
        /// Later calls reuse the _info already in memory, with any fields UpdateLicense copied into
        /// it.
        /// </summary>
        internal void CheckLicense(bool log = true)
        {
            if (log)
            {
                UpdateLog(nameof(CheckLicense), "Checking license...");
            }

            if (_info == null)
            {
                _info = LicenseInfo.LoadLicense();
            }
            _api.ApplicationAccess(_info);
        }

        internal LocalSettings GetSettings()
        {
            return _settings;
        }

        internal void UpdateSettings(bool filterZeroVolumeTicks)
        {
            // Saved at once; both data paths read the flag on each call, so the change applies to
            // the next quote or history batch.
            _settings.FilterZeroVolumeTicks = filterZeroVolumeTicks;
            _settings.Save();
        }

        /// <summary>
        /// Resends every request still pending, using its original GUID key so the responses still
        /// match. The copy is taken under the lock so the api calls run outside it. This depends on
        /// HistoryType and Instrument having been set by RequestBars.
        /// </summary>
        private void ApiOnAuthorized(object sender, EventArgs e)
        {
            Dictionary<string, WrpBarsRequest> dict;
            lock (_locker)
            {
                dict = new Dictionary<string, WrpBarsRequest>(_pendingBarsRequests);
            }
            foreach (var item in dict)
            {
                _api.RequestHistoryData(item.Value.Bars.FromDate, item.Value.Bars.ToDate, item.Value.HistoryType, item.Key, item.Value.Instrument.Value, item.Value.Instrument.Key, false);
            }
        }

        /// <summary>
        /// Order matters: report Disconnecting, clear _connected so the Closing handler lets the
        /// window close, close it on the UI thread, dispose the api, then report Disconnected.
        /// </summary>
        public void Disconnect()
        {
            UpdateStatusIndication(ConnectionStatus.Disconnecting, string.Empty);
            _connected = false;

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_settingsUi != null)
                {
                    _settingsUi.Close();
                    _settingsUi = null;
                }
            });
            UpdateLog(nameof(Disconnect), "Disconnecting ...");
            Dispose();

            UpdateStatusIndication(ConnectionStatus.Disconnected, string.Empty);
        }

        public void SubscribeMarketDepth(Instrument instrument, Action<int, string, Operation, MarketDataType, double, long, DateTime> callback)
        {
            //No Level2 data supported by this adapter
        }

        public void UnsubscribeMarketDepth(Instrument instrument)
        {
            //No Level2 data supported by this adapter
        }

        public void SubscribeNews()
        {
            //No News supported
        }

        public void UnsubscribeNews()
        {
            //No News supported
        }

        public void SubscribeHotlist(Hotlist hotlist, Action callback)
        {
            //No Hotlist supported
        }

        public void UnsubscribeHotlist(Hotlist hotlist)
        {
            //No Hotlist supported
        }

        public void RequestHotlistNames(Action<string[], ErrorCode, string> callback)
        {
            //No Hotlist supported
        }

        /// <summary>
        /// The request is stored before the api call so that the response, or ApiOnAuthorized, can
        /// find it. Only the Connecting status is refused; every other status goes ahead.
        /// </summary>
        public void RequestBars(IBars bars, Action<IBars, ErrorCode, string> callback, IProgress progress)
        {
            UpdateLog(nameof(RequestBars), $"RequestBars {bars.Instrument.FullName}");
            // The GUID links the asynchronous response to this request and is also the resend key.
            var state = Guid.NewGuid().ToString();
            var historyType = nimbleStream.DataStream.HistoryType.Daily;
            try
            {
                var barsInfo = new WrpBarsRequest { Bars = bars, BarsCallback = callback, Progress = progress };
                if (_connection.Status != ConnectionStatus.Connecting)
                {
                    lock (_locker)
                    {
                        _pendingBarsRequests.Add(state, barsInfo);
                    }

                    // Period types not listed here, such as Second or Range, keep the Daily
                    // default.
                    switch (bars.BarsPeriod.BarsPeriodType)
                    {
                        case BarsPeriodType.Tick:
                            historyType = nimbleStream.DataStream.HistoryType.Tick;
                            break;

                        case BarsPeriodType.Minute:
                            historyType = nimbleStream.DataStream.HistoryType.Minute;
                            break;

                        case BarsPeriodType.Day:
                            historyType = nimbleStream.DataStream.HistoryType.Daily;
                            break;

                        case BarsPeriodType.Week:
                            historyType = nimbleStream.DataStream.HistoryType.Weekly;
                            break;

                        case BarsPeriodType.Month:
                            historyType = nimbleStream.DataStream.HistoryType.Monthly;
                            break;

                            //Rest will default to daily
                    }

                    if (barsInfo.Progress != null)
                    {
                        // The progress is set up with a single step for the whole request.
                        barsInfo.Progress.SetUp(1, true);
                        barsInfo.Progress.Message = string.Format(System.Globalization.CultureInfo.InvariantCulture, VeltaLia.Resource.AdapterHistoricalLoadingMessage,
                            barsInfo.Bars.Instrument.FullName, barsInfo.Bars.FromDate.ToString(VeltaLia.Core.Globals.GeneralOptions.CurrentCulture.DateTimeFormat.ShortDatePattern, VeltaLia.Core.Globals.GeneralOptions.CurrentCulture),
                            barsInfo.Bars.ToDate.ToString(VeltaLia.Core.Globals.GeneralOptions.CurrentCulture.DateTimeFormat.ShortDatePattern, VeltaLia.Core.Globals.GeneralOptions.CurrentCulture));
                    }

                    // Key and Value are passed in the same order that ApiOnAuthorized uses when it
                    // resends.
                    var uiToMdSymbol = Helpers.InstrumentHelper.GetInstrument(barsInfo.Bars.Instrument);
                    barsInfo.HistoryType = historyType;
                    barsInfo.Instrument = uiToMdSymbol;
                    _api.RequestHistoryData(barsInfo.Bars.FromDate, barsInfo.Bars.ToDate, historyType, state, uiToMdSymbol.Value, uiToMdSymbol.Key, false);
                }
                else
                {
                    callback(null, ErrorCode.ConnectionLost, "No Connection");
                }
            }
            catch (Exception ex)
            {
                UpdateLog(nameof(RequestBars), ex.ToString());
                // Ends the request through the normal update path with an empty list, so the
                // caller still gets its callback. historyType is still Daily if the failure came
                // before the switch. If the entry was never added, the lookup fails and nothing is
                // called back.
                if (historyType == nimbleStream.DataStream.HistoryType.Tick)
                {
                    UpdateHistoricalTickData(new List<nimbleStream.DataStream.DS_HistoryTickResultItem>(), state);
                }
                else
                {
                    UpdateHistoricalOhlcData(historyType, new List<nimbleStream.DataStream.DS_HistoryOHLCResultItem>(), state);
                }
            }
        }

        /// <summary>
        /// Empty: the callback is never invoked.
        /// </summary>
        public void ResolveInstrument(Instrument instrument, Action<Instrument, ErrorCode, string> callback)
        {
        }

        public void SubscribeFundamentalData(Instrument instrument, Action<FundamentalDataType, object> callback)
        {
            //No FundamentalData supported by this adapter
        }

        /// <summary>
        /// Ignored while connecting, disconnecting or disconnected.
        /// </summary>
        public void SubscribeMarketData(Instrument instrument, Action<MarketDataType, double, long, DateTime, long> callback)
        {
            UpdateLog(nameof(SubscribeMarketData), instrument.FullName ?? string.Empty);
            try
            {
                if (_connection.Status != ConnectionStatus.Disconnected && _connection.Status != ConnectionStatus.Disconnecting && _connection.Status != ConnectionStatus.Connecting)
                {
                    var uiToMdSymbol = Helpers.InstrumentHelper.GetInstrument(instrument);
                    _l1Subs.TryGetValue(uiToMdSymbol.Value, out WrpL1Subscription l1sub);
                    if (l1sub == null)
                    {
                        // GetOrAdd makes two first subscriptions that race on one symbol share a
                        // single entry.
                        l1sub = _l1Subs.GetOrAdd(uiToMdSymbol.Value, new WrpL1Subscription { Instrument = instrument });
                    }

                    // Builds a new list from the old one plus this callback and swaps it in,
                    // instead of changing the list UpdateMarketData may be looping over.
                    l1sub.L1Callbacks = new WrpL1SubscriptionList(l1sub.L1Callbacks) { { instrument, callback } };
                    // The vendor subscribe call is made on every subscription, even when the
                    // symbol already has subscribers.
                    _api.SubscribeMarketData(uiToMdSymbol.Key, uiToMdSymbol.Value);
                }
            }
            catch (Exception ex)
            {
                UpdateLog(nameof(SubscribeMarketData), ex.ToString());
            }
        }

        public void UnsubscribeFundamentalData(Instrument instrument)
        {
            //No FundamentalData supported by this adapter
        }

        public void UnsubscribeMarketData(Instrument instrument)
        {
            UpdateLog(nameof(UnsubscribeMarketData), instrument.FullName ?? string.Empty);
            try
            {
                var uiToMdSymbol = Helpers.InstrumentHelper.GetInstrument(instrument);
                if (_l1Subs.TryGetValue(uiToMdSymbol.Value, out WrpL1Subscription value))
                {
                    // The callback list is replaced with a changed copy, as in
                    // SubscribeMarketData, so a running UpdateMarketData loop never sees it change.
                    // The vendor feed is dropped only when the last instrument using it is
                    // removed.
                    var callbacks = new WrpL1SubscriptionList(value.L1Callbacks);
                    var removed = callbacks.Remove(instrument);
                    value.L1Callbacks = callbacks;
                    if (removed && callbacks.Count == 0)
                    {
                        _api.UnsubscribeMarketData(uiToMdSymbol.Key, uiToMdSymbol.Value);
                        _ = _l1Subs.TryRemove(uiToMdSymbol.Value, out _);
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateLog(nameof(UnsubscribeMarketData), ex.ToString());
            }
        }

        /// <summary>
        /// Blocks until the dialog closes; _licTransfer is set only for that time, so
        /// ProcessDeactivationAnswer reaches the dialog only while it is open.
        /// </summary>
        internal void TransferLicense(string email = null)
        {
            _licTransfer = new SettingsUI.LicenseTransfer(_api, email);
            _licTransfer.ShowDialog();
            _licTransfer = null;
        }

        public void Cancel(Order[] orders)
        {
            //No Orders supported by this adapter
        }

        public void Change(Order[] orders)
        {
            //No Orders supported by this adapter
        }

        public void SubscribeAccount(Account account)
        {
            //No Account supported by this adapter
        }

        public void Submit(Order[] orders)
        {
            //No Orders supported by this adapter
        }

        public void UnsubscribeAccount(Account account)
        {
            //No Account supported by this adapter
        }

        #region IDisposable's region

        public void Dispose()
        {
            // Leaves _api null; Connect builds a new one.
            _api.Disconnect();
            _api = null;
        }

        #endregion IDisposable's region

        /// <summary>
        /// Only the Configure state is logged.
        /// </summary>
        protected override void OnStateChange()
        {
            if (State == State.Configure)
            {
                UpdateLog(nameof(OnStateChange), "State: Configure");
            }
        }

        #region Helpers

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            // The exception text and stack trace are logged as Base64 of their UTF-8 bytes, after
            // a timestamp.
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(ex + "stack: \n" + ex.StackTrace));
            VeltaLia.NinjaScript.NinjaScript.Log(string.Format("{0:F} -> {1}", DateTime.Now, encoded), LogLevel.Error);
        }

        /// <summary>
        /// The dialog runs on a new STA thread, which WPF windows need. Invalid input reopens it by
        /// calling itself, and each call starts another thread. Validation reads _info, the same
        /// object given to the window.
        /// </summary>
        private void InitRegistration()
        {
            var thread = new Thread(() =>
            {
                var window = new SettingsUI.RegisterApp(_info);
                window.ShowDialog();
                switch (window.OperationType)
                {
                    case SettingsUI.Helpers.OperationType.Register:
                        if (ValidFields(_info, window))
                        {
                            _api.RegisterRequest(_info);
                        }
                        else
                        {
                            InitRegistration();
                        }
                        break;

                    case SettingsUI.Helpers.OperationType.LicenseTransfer:
                        TransferLicense();
                        break;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Checks name, then email, then phone, stops at the first failure and shows one message
        /// for it.
        /// </summary>
        private bool ValidFields(LicenseInfo value, Window hostWindow)
        {
            var passed = true;
            if (string.IsNullOrEmpty(value.UserName))
            {
                passed = false;
                MessageBox.Show(hostWindow, "'Name' is a mandatory field", "Registration", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (!IsValidEmail(value.UserEmail))
            {
                passed = false;
                MessageBox.Show(hostWindow, "'Email' is a mandatory field", "Registration", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (!IsPhoneNumber(value.Phone))
            {
                passed = false;
                MessageBox.Show(hostWindow, "'Phone Number' is a mandatory field", "Registration", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return passed;
        }

        private static bool IsPhoneNumber(string number)
        {
            // Allows an optional leading plus, then digits, each followed by at most one hyphen,
            // with spaces around them: "+12 34-56" passes and "(12)" fails. The string "" also
            // passes, because the group may repeat zero times.
            return Regex.Match(number, @"^\+{0,1}(\s*\d\-{0,1}\s*)*$").Success;
        }

        /// <summary>
        /// The MailAddress constructor throws on null, empty or malformed input, which becomes
        /// false. The method is public because LicenseTransfer uses it too.
        /// </summary>
        public static bool IsValidEmail(string value)
        {
            try
            {
                _ = new MailAddress(value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Helpers
    }
}
