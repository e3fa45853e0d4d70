/*
 * Wraps the nimbleStream Client for the NimbleMain adapter. InitConnection builds a fresh Client,
 * attaches handlers to its result events and connects asynchronously to the stored host and port;
 * CloseConnection detaches them and drops the Client. When the connection completes, the code
 * either asks the adapter to check the license or authenticates with the stored key, and a
 * successful authentication replays the remembered realtime subscriptions. Exchange and instrument
 * lists from the server fill the LocalInstrumentsStorage cache, which GetInstrument uses to turn
 * UI symbols back into exchange and identifier pairs. History, quote, license and error results
 * are forwarded to the adapter or raised as events.
 */
#region Using Directives

using nimbleStreamClient;
using CynoLin.Cache;
using CynoLin.Helpers;
using VeltaLia.Cbi;
using nimbleStream.DataStream;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CynoLin;


#endregion

namespace CynoLin.DataClient
{
    public sealed class ProviderApi
    {
        private readonly NimbleMain _adapter;
        /// <summary>
        /// Created anew by each InitConnection and set to null by CloseConnection, so the request
        /// methods below expect a connection to have been opened first.
        /// </summary>
        private Client _client;
        private readonly LocalInstrumentsStorage _instrumentsInfo;
        /// <summary>
        /// Set on the first successful authentication so ShowInfoWindow runs once; only a failed
        /// authentication clears it, not CloseConnection.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Filled from the ServerInfoResult answer just before ServerInfoChanged is raised.
        /// </summary>
        internal string _serverID;
        /// <summary>
        /// Latched to true by InstrumentsInitiated and never reset here; once true, each successful
        /// authentication reports Connected directly.
        /// </summary>
        private bool _instrumentsInitiated;

        public event EventHandler Authorized;

        /// <summary>
        /// Set by SetEndpoint just before it reconnects, used by client_ConnectComple, and emptied
        /// by CloseConnection.
        /// </summary>
        private string _authenticationKey = string.Empty;
        /// <summary>
        /// True means a completed connection hands off to the adapter's license check instead of
        /// authenticating; SetEndpoint turns it off, which also makes CloseConnection report
        /// Disconnected and clear the instrument cache.
        /// </summary>
        private bool _isCheckLicense = true;
        private string _host = "feed-server.example";
        /// <summary>
        /// Replaced, together with _host, by SetEndpoint.
        /// </summary>
        private int _port = Settings.DATAPROVIDER_PORT;
        /// <summary>
        /// Guards only _realtimeSubscriptions, which is touched from caller threads and from the
        /// authentication handler.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Keyed by exchange and instrument joined with no separator, so exchange "A" with
        /// instrument "B1" gives "AB1"; the tuple keeps both parts so the subscription can be sent
        /// again after re-authentication.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, string>> _realtimeSubscriptions = new Dictionary<string, Tuple<string, string>>();

        /// <summary>
        /// Only stores the adapter and creates the instrument cache; no connection is made until
        /// Connect.
        /// </summary>
        public ProviderApi(NimbleMain adapter)
        {
            this._adapter = adapter;
            this._instrumentsInfo = new LocalInstrumentsStorage();
        }

        #region Public

        internal void Connect()
        {
            InitConnection();
        }

        internal void Disconnect()
        {
            CloseConnection();
        }

        /// <summary>
        /// The answer arrives in client_ApplicationAccessResult.
        /// </summary>
        internal void ApplicationAccess(LicenseInfo info)
        {
            _client.GetApplicationAccessEnhanced(info.AppId, info.HardwareID, info.BrokerName, info.AppName);
        }

        internal void Authenticate(string key)
        {
            _client.Authenticate(key);
        }

        /// <summary>
        /// The answer arrives in client_RegisterApplicationResult.
        /// </summary>
        internal void RegisterRequest(LicenseInfo info)
        {
            _client.RegisterApplicationEnhanced(info.UserName, info.UserEmail, info.Phone, info.AppId, info.HardwareID, info.BrokerName, "CynoLin");
        }

        /// <summary>
        /// The answer arrives in ClientOnDeactivateApplicationResult.
        /// </summary>
        internal void DeactivateRequest(string email)
        {
            _client.DeactivateApplication(email, "CynoLin");
        }

        /// <summary>
        /// Resolves the UI symbol through GetInstrument and subscribes with the resulting exchange
        /// and identifier.
        /// </summary>
        internal void SubscribeMarketData(string uiSymbol)
        {
            KeyValuePair<string, string> tmp = GetInstrument(uiSymbol);
            SubscribeMarketData(tmp.Key, tmp.Value);
        }

        /// <summary>
        /// The pair is recorded before the request so client_AuthenticateResult can replay it; a
        /// repeated call leaves the dictionary unchanged but still sends the request again.
        /// </summary>
        internal void SubscribeMarketData(string exchange, string instrument)
        {
            string id = exchange + instrument;
            lock (_locker)
            {
                if (!_realtimeSubscriptions.ContainsKey(id))
                    _realtimeSubscriptions.Add(id, new Tuple<string, string>(exchange, instrument));
            }
            // The final flag is false here; UnsubscribeMarketData sends the same call with true to
            // stop the feed.
            _client.SubscribeRealtime(exchange, instrument, false);
        }

        internal void UnsubscribeMarketData(string uiSymbol)
        {
            KeyValuePair<string, string> tmp = GetInstrument(uiSymbol);
            UnsubscribeMarketData(tmp.Key, tmp.Value);
        }

        /// <summary>
        /// Removing the pair first keeps a later re-authentication from subscribing it again.
        /// </summary>
        internal void UnsubscribeMarketData(string exchange, string instrument)
        {
            string id = exchange + instrument;
            lock (_locker)
            {
                if (_realtimeSubscriptions.ContainsKey(id))
                    _realtimeSubscriptions.Remove(id);
            }
            _client.SubscribeRealtime(exchange, instrument, true);
        }

        /// <summary>
        /// With isOptionalName the UI symbol is resolved into exchange and identifier through
        /// GetInstrument; otherwise uiSymbol and exchange go to the server as given. The state
        /// string comes back as userComment in the history handlers.
        /// </summary>
        internal void RequestHistoryData(DateTime start, DateTime end, HistoryType periodicity, string state, string uiSymbol, string exchange = null, bool isOptionalName = false)
        {
            if (isOptionalName)
            {
                var names = GetInstrument(uiSymbol);
                exchange = names.Key;
                uiSymbol = names.Value;
            }

            // A reversed range is swapped rather than rejected.
            if (start > end)
            {
                DateTime tmp = end;
                end = start;
                start = tmp;
            }

            if (!string.IsNullOrEmpty(uiSymbol) && !string.IsNullOrEmpty(exchange))
            {
                // The range is widened by a day on each side, less one minute at the end: a start
                // of day D and an end of day E at midnight become D-1 00:00 to E 23:59.
                _client.GetHistory(exchange, uiSymbol, periodicity, 1, 0, start.AddDays(-1), end.AddDays(1).AddMinutes(-1), state, false);
            }
            else
            {
                // An empty result is still delivered under the same state, so the caller receives
                // an answer even when nothing was requested; periodicity None selects the tick
                // path.
                _adapter.UpdateLog("RequestHistory", "Wrong symbol name", false);
                if (periodicity == HistoryType.None)
                    _adapter.UpdateHistoricalTickData(new List<DS_HistoryTickResultItem>(), state);
                else
                    _adapter.UpdateHistoricalOhlcData(periodicity, new List<DS_HistoryOHLCResultItem>(), state);
            }
        }

        /// <summary>
        /// The answer arrives in client_ExchangesResult.
        /// </summary>
        internal void LoadExchanges()
        {
            _client.GetExchanges();
        }

        /// <summary>
        /// The answer arrives in client_InstrumentsResult for that exchange.
        /// </summary>
        internal void LoadInstruments(string exchange)
        {
            _client.GetInstruments(exchange, null, null, null, null, null, false, "");
        }

        /// <summary>
        /// Builds a UI symbol as the instrument's TradeSymbol followed by its expiry in MM-yy form,
        /// the suffix GetInstrument strips off and parses.
        /// </summary>
        private string GetUiSymbol(string exchange, string identifier)
        {
            var val = _instrumentsInfo.Value.FirstOrDefault(e => e.Exchange == exchange)?.Instruments.
                FirstOrDefault(c => c.Identifier == identifier);
            return val?.TradeSymbol + InstrumentHelper.ParseDate(val?.Expiry).ToString("MM-yy");
        }

        /// <summary>
        /// Reloads each cached exchange's instrument list and passes it to
        /// NTDbHelper.UpdateInstruments.
        /// </summary>
        internal void UpdateInstruments()
        {
            foreach (LocalInstruments lis in _instrumentsInfo.Value)
            {
                lis.LoadInstruments();
                NTDbHelper.UpdateInstruments(lis);
            }
        }

        /// <summary>
        /// Expects "host:port". Disconnect runs first and uses _client, so a client must exist.
        /// With no colon nothing else happens; a port that does not parse leaves _host changed,
        /// _port at 0 and no reconnect. "h:9000" sets host h and port 9000, stores the key, turns
        /// off the license check and reconnects.
        /// </summary>
        internal void SetEndpoint(string infoStreamApiEndPoint, string streamApiKey)
        {
            Disconnect();
            string[] infAr = infoStreamApiEndPoint.Split(':');
            if (infAr.Length > 1)
            {
                this._host = infAr[0];
                this._port = 0;
                if (int.TryParse(infAr[1], out this._port))
                {
                    _authenticationKey = streamApiKey;
                    _isCheckLicense = false;
                    Connect();
                }
            }
        }


        /// <summary>
        /// Reports Connected only the first time; afterwards client_AuthenticateResult reports it
        /// on each successful authentication.
        /// </summary>
        internal void InstrumentsInitiated()
        {
            if (!_instrumentsInitiated)
            {
                _instrumentsInitiated = true;
                _adapter.UpdateStatusIndication(ConnectionStatus.Connected, string.Empty, false);
            }
        }

        #endregion 

        #region Events
        internal delegate void ExchangesResult(List<LocalInstruments> Exchanges);
        internal event ExchangesResult ExchangeLoaded;
        /// <summary>
        /// Raised with null event args after _serverID is updated.
        /// </summary>
        internal event EventHandler ServerInfoChanged;

        private void OnExchangesLoaded(List<LocalInstruments> Exchanges)
        {
            ExchangeLoaded?.Invoke(Exchanges);
        }


        internal delegate void InstrumentsLoad(string exchange);
        internal event InstrumentsLoad InstrumentsLoaded;

        private void OnInstrumentsLoaded(string exchange)
        {
            InstrumentsLoaded?.Invoke(exchange);
        }

        internal delegate void ServerError(string message);
        internal event ServerError OnServerError;

        private void OnServerEror(string message)
        {
            OnServerError?.Invoke(message);
        }
        #endregion 

        /// <summary>
        /// Handlers are attached before ConnectAsync so that events raised during connection reach
        /// them; client_ConnectComple then continues with license checking or authentication.
        /// </summary>
        private void InitConnection()
        {
            _adapter.UpdateStatusIndication(ConnectionStatus.Connecting, "Initialization of connection ...", false);
            _client = new Client(false);

            _client.BeginConnect += client_BeginConnect;
            _client.ConnectFailed += client_ConnectFailed;
            _client.Reconnecting += client_Reconnecting;
            _client.ConnectComple += client_ConnectComple;
            _client.AuthenticateResult += client_AuthenticateResult;
            _client.RequestErrorResult += client_RequestErrorResult;
            _client.ExchangesResult += client_ExchangesResult;
            _client.HistoryOHLCResult += client_HistoryOHLCResult;
            _client.HistoryTickResult += client_HistoryTickResult;
            _client.InstrumentsResult += client_InstrumentsResult;
            _client.LastExchangeMessagesItemResult += client_LastExchangeMessagesItemResult;
            _client.LastMarketMessagesItemResult += client_LastMarketMessagesItemResult;
            _client.LastExchangeMessagesResult += client_LastExchangeMessagesResult;
            _client.LastMarketMessagesResult += client_LastMarketMessagesResult;
            _client.LastQuoteResult += client_LastQuoteResult;
            _client.LastQuoteArrayResult += client_LastQuoteArrayResult;
            _client.RealtimeResult += client_RealtimeResult;
            _client.LimitationResult += client_LimitationResult;
            _client.ApplicationAccessResult += client_ApplicationAccessResult;
            _client.RegisterApplicationResult += client_RegisterApplicationResult;
            _client.DeactivateApplicationResult += ClientOnDeactivateApplicationResult;
            _client.ServerInfoResult += OnServerInfoResult;
            _client.ConnectAsync(_host, _port);
        }

        /// <summary>
        /// Detaching every handler keeps a discarded client from calling back into this object
        /// after a later InitConnection replaces it.
        /// </summary>
        private void CloseConnection()
        {
            _client.BeginConnect -= client_BeginConnect;
            _client.ConnectFailed -= client_ConnectFailed;
            _client.Reconnecting -= client_Reconnecting;
            _client.ConnectComple -= client_ConnectComple;
            _client.AuthenticateResult -= client_AuthenticateResult;
            _client.RequestErrorResult -= client_RequestErrorResult;
            _client.ExchangesResult -= client_ExchangesResult;
            _client.HistoryOHLCResult -= client_HistoryOHLCResult;
            _client.HistoryTickResult -= client_HistoryTickResult;
            _client.InstrumentsResult -= client_InstrumentsResult;
            _client.LastExchangeMessagesItemResult -= client_LastExchangeMessagesItemResult;
            _client.LastMarketMessagesItemResult -= client_LastMarketMessagesItemResult;
            _client.LastExchangeMessagesResult -= client_LastExchangeMessagesResult;
            _client.LastMarketMessagesResult -= client_LastMarketMessagesResult;
            _client.LastQuoteResult -= client_LastQuoteResult;
            _client.LastQuoteArrayResult -= client_LastQuoteArrayResult;
            _client.RealtimeResult -= client_RealtimeResult;
            _client.LimitationResult -= client_LimitationResult;
            _client.ApplicationAccessResult -= client_ApplicationAccessResult;
            _client.RegisterApplicationResult -= client_RegisterApplicationResult;
            _client.DeactivateApplicationResult -= ClientOnDeactivateApplicationResult;
            _client.ServerInfoResult -= OnServerInfoResult;
            _client.Disconnect();
            _client = null;
            _authenticationKey = string.Empty;

            // Only when the license check is off is Disconnected reported and the exchange cache
            // emptied.
            if (!_isCheckLicense)
            {
                _adapter.UpdateStatusIndication(ConnectionStatus.Disconnected, string.Empty, false);
                _instrumentsInfo.Value.Clear();

            }
        }

        /// <summary>
        /// Turns a UI symbol into (exchange, identifier). For "ABC_XYZ 03-24", the five-character
        /// suffix is parsed with the MM-yy format as March 2024 and removed, leaving "ABC_XYZ". The
        /// exchange is "XYZ", and the identifier is taken from the first instrument whose
        /// TradeSymbol is "ABC_XYZ" and whose ProductMonth has the same year and month.
        /// </summary>
        private KeyValuePair<string, string> GetInstrument(string uiSymbol)
        {
            DateTime tradeExpiration = DateTime.MinValue;
            // Without a trailing digit, tradeExpiration stays DateTime.MinValue for the year and
            // month comparison below.
            if (char.IsDigit(uiSymbol.Last()))
            {
                tradeExpiration = InstrumentHelper.ParseDate(uiSymbol.Substring(uiSymbol.Length - 5), "MM-yy");
                uiSymbol = uiSymbol.Remove(uiSymbol.Length - 5).Trim();
            }

            string[] tmpUiSymbol = uiSymbol.Split('_');
            string exch = string.Empty;
            string identif = string.Empty;
            // The exchange is the text after the last underscore; with no underscore both parts
            // stay empty, which RequestHistoryData treats as a wrong symbol.
            if (tmpUiSymbol.Length >= 2)
            {
                exch = tmpUiSymbol[tmpUiSymbol.Length - 1];
                if (_instrumentsInfo?.Value != null)
                {
                    var tmp = _instrumentsInfo.Value.FirstOrDefault(x => x.Exchange == exch);
                    if (tmp != null)
                    {
                        // The whole remaining symbol, exchange suffix included, is compared with
                        // TradeSymbol; an unmatched symbol leaves the identifier empty.
                        var instr = tmp.Instruments.GroupBy(x => x.TradeSymbol).FirstOrDefault(c => c.Key == uiSymbol);
                        if (instr != null)
                        {
                            foreach (InstrumentInfo info in instr)
                            {
                                var expirDate = InstrumentHelper.ParseDate(info.ProductMonth);
                                if (tradeExpiration.Year == expirDate.Year && tradeExpiration.Month == expirDate .Month)
                                {
                                    identif = info.Identifier;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return new KeyValuePair<string, string>(exch, identif);
        }

        private void ClientOnDeactivateApplicationResult(object sender, DS_DeactivateApplicationResult value)
        {
            _adapter.ProcessDeactivationAnswer(value.Message);
        }

        /// <summary>
        /// Copies the server's license answer into a LicenseInfo, including the stream endpoint and
        /// key, and passes it to the adapter with any error message.
        /// </summary>
        private void client_ApplicationAccessResult(object sender, DS_ApplicationAccessResult value)
        {
            LicenseInfo info = new LicenseInfo
            {
                UserName = value.UserName,
                UserEmail = value.UserEmail,
                Phone = value.PhoneNumber,
                Enabled = value.Enabled,
                Activated = value.Activated,
                Premium = value.Premium,
                LicenseExpiration = value.LicenseExpiration,
                StreamApiEndPoint = value.StreamAPIEndpoint,
                StreamApiKey = value.StreamAPIKey
            };

            _adapter.UpdateLicense(info, value.ErrorMessage);
        }

        /// <summary>
        /// Realtime updates are routed by the instrument identifier the server reports.
        /// </summary>
        private void client_RealtimeResult(object sender, DS_RealtimeResult value)
        {
            _adapter.UpdateMarketData(value.InstrumentIdentifier, value);
        }

        private void client_LimitationResult(object sender, DS_LimitationResult value)
        {

        }

        private void client_RegisterApplicationResult(object sender, DS_RegisterApplicationResult value)
        {
            _adapter.RegisterAnswer(value.Message);
        }

        private void client_LastQuoteResult(object sender, DS_LastQuoteResult value)
        {

        }

        private void client_LastQuoteArrayResult(object sender, DS_LastQuoteArrayResult value)
        {

        }

        /// <summary>
        /// Only the first result item is logged.
        /// </summary>
        private void client_LastMarketMessagesResult(object sender, DS_LastMarketMessagesResult value)
        {
            var resultItem = value.Result.FirstOrDefault();
            if (resultItem != null)
                _adapter.UpdateLog(string.Empty, $"{resultItem.ServerTime}|{value.Request.Exchange}|{resultItem.SessionID}|{resultItem.MarketType}");
        }

        /// <summary>
        /// Only the first result item is logged.
        /// </summary>
        private void client_LastExchangeMessagesResult(object sender, DS_LastExchangeMessagesResult value)
        {
            var resultItem = value.Result.FirstOrDefault();
            if (resultItem != null)
                _adapter.UpdateLog(string.Empty, $"{resultItem.ServerTime}|{value.Request.Exchange}|{resultItem.Identifier}|{resultItem.Message}");
        }

        private void client_LastMarketMessagesItemResult(object sender, DS_LastMarketMessagesResultItem value)
        {
            _adapter.UpdateLog(string.Empty, $"{value.ServerTime}|{value.Exchange}|{value.SessionID}|{value.MarketType}");
        }

        private void client_LastExchangeMessagesItemResult(object sender, DS_LastExchangeMessagesResultItem value)
        {
            _adapter.UpdateLog(string.Empty, $"{value.ServerTime}|{value.Exchange}|{value.Identifier}|{value.Message}");
        }

        /// <summary>
        /// Rebuilds one exchange's instrument list from the server answer while keeping the user's
        /// enabled flags, then saves it and raises InstrumentsLoaded.
        /// </summary>
        private void client_InstrumentsResult(object sender, DS_InstrumentsResult value)
        {
            // An exchange missing from the cache gets a new LocalInstruments carrying the
            // requested exchange name.
            LocalInstruments instr = _instrumentsInfo.Value.FirstOrDefault(c => c.Exchange.Equals(value.Request.Exchange)) ??
                                                     new LocalInstruments { Exchange = value.Request.Exchange };

            // Snapshot of the enabled entries before the list is replaced; new entries match them
            // on identifier, name, expiry and trade symbol.
            List<InstrumentInfo> enabled = instr.Instruments.Where(c => c.IsEnabled).ToList();

            // Guards tmp and backAdj, which the parallel loop bodies share; because of the
            // parallel loop, the order of entries in tmp is not fixed.
            object locker = new object();
            List<InstrumentInfo> tmp = new List<InstrumentInfo>();

            Dictionary<string, bool> backAdj = null;
            // Back-adjusted entries are added only for these three exchanges; backAdj stays null
            // for the others.
            if (value.Request.Exchange == "NFO" || value.Request.Exchange == "MCX" || value.Request.Exchange == "CDS")
                backAdj = new Dictionary<string, bool>();

            System.Threading.Tasks.Parallel.ForEach(value.Result, val =>
            {
                string tradeSym = InstrumentHelper.GetUiSymbol(val, value.Request.Exchange);
                var inst = new InstrumentInfo
                {
                    Identifier = val.Identifier,
                    Name = val.Name,
                    TradeSymbol = tradeSym,
                    Expiry = val.Expiry,
                    IndexName = val.IndexName,
                    StrikePrice = val.StrikePrice,
                    OptionType = val.OptionType,
                    IsEnabled = false,
                    Product = string.IsNullOrEmpty(val.Product) ? val.Identifier : val.Product,
                    ProductMonth = val.ProductMonth
                };

                lock (locker)
                {
                    bool isEnable = enabled.Any(c => c.Identifier == val.Identifier && c.Name == val.Name && c.Expiry == val.Expiry && c.TradeSymbol == tradeSym);
                    inst.IsEnabled = isEnable;

                    tmp.Add(inst);
                    // backAdj lets each distinct product add its entries only once, however many
                    // contracts share it.
                    if (backAdj != null && !string.IsNullOrEmpty(val.Product) && !backAdj.ContainsKey(val.Product))
                    {
                        backAdj.Add(val.Product, false);
                        // Three entries per product, with counter 1 to 3 passed to
                        // InstrumentHelper.GetUiBackAdjusted for the identifier and trade symbol.
                        for (int counter = 1; counter <= 3; counter++)
                        {
                            var tmpAdj = InstrumentHelper.GetUiBackAdjusted(val.Product, counter);
                            inst = new InstrumentInfo
                            {
                                Identifier = tmpAdj.Key,
                                Name = val.Name,
                                TradeSymbol = tmpAdj.Value,
                                IsEnabled = false,
                                Product = val.Product,
                                BackAdjusted = true
                            };
                            // Expiry is left out of this match because back-adjusted entries carry
                            // none.
                            isEnable = enabled.Any(c => c.Identifier == inst.Identifier && c.Name == inst.Name && c.TradeSymbol == inst.TradeSymbol);
                            inst.IsEnabled = isEnable;
                            tmp.Add(inst);
                        }
                    }
                }
            });

            // The old collection is emptied before the new ObservableCollection replaces it, so
            // anything still bound to the old one sees it cleared.
            instr.Instruments.Clear();
            instr.Instruments = new System.Collections.ObjectModel.ObservableCollection<InstrumentInfo>(tmp);
            instr.Save();
            OnInstrumentsLoaded(instr.Exchange);
        }

        /// <summary>
        /// userComment carries back the state passed to GetHistory in RequestHistoryData.
        /// </summary>
        private void client_HistoryTickResult(object sender, DS_HistoryTickResult value, string userComment)
        {
            _adapter.UpdateHistoricalTickData(value.Result, userComment);
        }

        /// <summary>
        /// The periodicity is taken from the echoed request so the adapter can tell bar sizes
        /// apart.
        /// </summary>
        private void client_HistoryOHLCResult(object sender, DS_HistoryOHLCResult value, string userComment)
        {
            _adapter.UpdateHistoricalOhlcData(value.Request.Periodicity, value.Result, userComment);
        }

        /// <summary>
        /// Rebuilds the exchange cache from the server's list. Each exchange also triggers
        /// last-message requests, whose answers are logged by the handlers above; then each entry
        /// runs LoadInstruments and ExchangeLoaded receives the whole list.
        /// </summary>
        private void client_ExchangesResult(object sender, DS_ExchangesResult value)
        {
            _instrumentsInfo.Value.Clear();

            // Entries with the value "DEB" are dropped before anything is requested or cached.
            value.Result.RemoveAll(c => c.Value.Equals("DEB"));

            foreach (DS_StringType item in value.Result)
            {
                _client.GetLastExchangesMessage(item.Value, "");
                _client.GetLastMarketMessage(item.Value, "");
                _instrumentsInfo.Value.Add(new LocalInstruments { Exchange = item.Value });
            }
            _instrumentsInfo.Value.ForEach(c => c.LoadInstruments());

            OnExchangesLoaded(_instrumentsInfo.Value);
        }

        private void OnServerInfoResult(object sender, DS_ServerInfoResult value)
        {
            _serverID = value.ServerID;
            ServerInfoChanged?.Invoke(this, null);
        }

        /// <summary>
        /// One specific duplicate-session message also opens a modal message box; every error is
        /// logged with its packet id and raised through OnServerError.
        /// </summary>
        private void client_RequestErrorResult(object sender, DS_RequestError value)
        {
            if (value.Message == "Access Denied. Key already in use by other session.")
                MessageBox.Show(value.Message, "Nimble Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            var errorMessage = $"Server returned error for last request [{value.PaketID}]: {value.Message}";

            _adapter.UpdateLog("Internal error", errorMessage);
            OnServerEror(errorMessage);
        }

        /// <summary>
        /// On success, Connected is reported only if instruments were already initiated; otherwise
        /// InstrumentsInitiated reports it later.
        /// </summary>
        private void client_AuthenticateResult(object sender, DS_AuthenticateResult value)
        {
            if (value.Complete)
            {
                if (_instrumentsInitiated)
                    _adapter.UpdateStatusIndication(ConnectionStatus.Connected, string.Empty, false);

                if (!_isConnected)
                {
                    _adapter.ShowInfoWindow();
                    _isConnected = true;
                }
                Authorized?.Invoke(this, EventArgs.Empty);

                // The subscriptions are copied under the lock and replayed outside it, so the
                // network calls do not hold the lock and the dictionary is not enumerated while
                // SubscribeMarketData touches it.
                List<Tuple<string, string>> back = new List<Tuple<string, string>>();
                lock (_locker)
                {
                    back.AddRange(_realtimeSubscriptions.Values);
                }

                foreach (Tuple<string, string> tuple in back)
                {
                    SubscribeMarketData(tuple.Item1, tuple.Item2);
                }
            }
            else
            {
                string message = "Authentication failed with message: " + value.Message;
                _adapter.UpdateStatusIndication(ConnectionStatus.Disconnected, message, true);
                _isConnected = false;
            }
        }

        /// <summary>
        /// Server info is requested on every completed connection; with the license check on, this
        /// returns before authenticating and leaves the next step to the adapter.
        /// </summary>
        private void client_ConnectComple(object sender, EventArgs e)
        {
            _client.GetServerInfo();

            if (_isCheckLicense)
            {
                _adapter.CheckLicense(true);
                return;
            }

            Authenticate(_authenticationKey);
        }

        private void client_Reconnecting(object sender, EventArgs e)
        {

        }

        private void client_ConnectFailed(object sender, EventArgs e)
        {
            _adapter.UpdateStatusIndication(ConnectionStatus.ConnectionLost, "Connect Failed. Check connection IP and PORT.", false);
        }


        private void client_BeginConnect(object sender, EventArgs e)
        {


        }

    }
}
