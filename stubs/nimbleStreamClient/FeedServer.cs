// Stand-in for the vendor's feed server; not the real server. Tests start it in-process on
// 127.0.0.1; every answer is computed from its data folder (see FeedData.cs). Wire format: see
// Protocol.cs. One thread per connection and one per realtime subscription.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using nimbleStream.DataStream;

namespace nimbleStreamClient
{
    public sealed class FeedServer : IDisposable
    {
        private const int RealtimePauseMs = 25;
        private const string Refusal = "Refused: this feed server stand-in grants no licences, registrations or transfers.";
        private readonly string _dataFolder;
        private readonly string _streamKey;
        private readonly string _serverId;
        private readonly List<Connection> _connections = new List<Connection>();
        private FeedData _data;
        private TcpListener _listener;
        private volatile bool _stopped;

        public FeedServer(string dataFolder, string streamKey, string serverId)
        {
            _dataFolder = dataFolder;
            _streamKey = streamKey;
            _serverId = serverId;
        }

        public int Port { get; private set; }

        /// <summary>Reads the data folder, listens on 127.0.0.1 (0 = a free port), returns the port.</summary>
        public int Start(int port = 0)
        {
            if (_listener != null)
            {
                throw new InvalidOperationException("The feed server is already started.");
            }
            _data = FeedData.Load(_dataFolder);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            StartThread(AcceptLoop);
            return Port;
        }

        /// <summary>Stops listening, ends all subscriptions and closes every client connection.</summary>
        public void Dispose()
        {
            _stopped = true;
            _listener?.Stop();
            lock (_connections)
            {
                _connections.ForEach(c => c.Close());
                _connections.Clear();
            }
        }

        internal static void StartThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                Connection connection;
                try
                {
                    connection = new Connection(_listener.AcceptTcpClient());
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                lock (_connections)
                {
                    _connections.Add(connection);
                    if (_stopped)
                    {
                        connection.Close();
                    }
                }
                StartThread(() => Serve(connection));
            }
        }

        private void Serve(Connection connection)
        {
            try
            {
                StreamReader reader = new StreamReader(connection.Tcp.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        Handle(connection, line);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
            }
            connection.Close();
            lock (_connections)
            {
                _connections.Remove(connection);
            }
        }

        /// <summary>Answers one request; a malformed, failing or unknown one gets a RequestError.</summary>
        private void Handle(Connection connection, string line)
        {
            int id = 0;
            try
            {
                JObject request = Protocol.Parse(line);
                id = Protocol.Get<int>(request, "id");
                string type = Protocol.Get<string>(request, "type");
                string exchange = Protocol.Get<string>(request, "exchange");
                string instrument = Protocol.Get<string>(request, "instrument");
                switch (type)
                {
                    case "Authenticate":
                        bool good = Protocol.Get<string>(request, "key") == _streamKey;
                        connection.Send("AuthenticateResult", id, new DS_AuthenticateResult { Complete = good, Message = good ? "Authenticated" : "Invalid key" });
                        break;
                    case "GetApplicationAccessEnhanced":
                        connection.Send("ApplicationAccessResult", id, new DS_ApplicationAccessResult { Activated = false, Enabled = false, ErrorMessage = Refusal });
                        break;
                    case "RegisterApplicationEnhanced":
                        connection.Send("RegisterApplicationResult", id, new DS_RegisterApplicationResult { Message = Refusal });
                        break;
                    case "DeactivateApplication":
                        connection.Send("DeactivateApplicationResult", id, new DS_DeactivateApplicationResult { Message = Refusal });
                        break;
                    case "GetServerInfo":
                        connection.Send("ServerInfoResult", id, new DS_ServerInfoResult { ServerID = _serverId });
                        break;
                    case "GetExchanges":
                        DS_ExchangesResult exchanges = new DS_ExchangesResult();
                        exchanges.Result.AddRange(_data.Exchanges().Select(e => new DS_StringType { Value = e }));
                        connection.Send("ExchangesResult", id, exchanges);
                        break;
                    case "GetInstruments":
                        DS_InstrumentsResult instruments = new DS_InstrumentsResult();
                        instruments.Request.Exchange = exchange;
                        instruments.Result.AddRange(_data.Instruments(exchange));
                        connection.Send("InstrumentsResult", id, instruments);
                        break;
                    case "GetLastExchangesMessage":
                        DS_LastExchangeMessagesResult exchangeMessages = new DS_LastExchangeMessagesResult();
                        exchangeMessages.Request.Exchange = exchange;
                        connection.Send("LastExchangeMessagesResult", id, exchangeMessages);
                        break;
                    case "GetLastMarketMessage":
                        DS_LastMarketMessagesResult marketMessages = new DS_LastMarketMessagesResult();
                        marketMessages.Request.Exchange = exchange;
                        connection.Send("LastMarketMessagesResult", id, marketMessages);
                        break;
                    case "GetHistory":
                        AnswerHistory(connection, id, request, exchange, instrument);
                        break;
                    case "SubscribeRealtime":
                        if (Protocol.Get<bool>(request, "unsubscribe"))
                        {
                            connection.Unsubscribe(exchange, instrument);
                        }
                        else
                        {
                            connection.Subscribe(exchange, instrument, _data.RealtimeResults(exchange, instrument), RealtimePauseMs);
                        }
                        break;
                    default:
                        connection.Send("RequestError", id, new DS_RequestError { PaketID = id, Message = "Unknown request: " + type });
                        break;
                }
            }
            catch (Exception ex)
            {
                connection.Send("RequestError", id, new DS_RequestError { PaketID = id, Message = "Bad request: " + ex.Message });
            }
        }

        /// <summary>Tick gives the ticks in [from, to]; other periodicities give bars, newest first.</summary>
        private void AnswerHistory(Connection connection, int id, JObject request, string exchange, string instrument)
        {
            HistoryType periodicity = Protocol.Get<HistoryType>(request, "periodicity");
            DateTime from = Protocol.Get<DateTime>(request, "from");
            DateTime to = Protocol.Get<DateTime>(request, "to");
            string comment = Protocol.Get<string>(request, "userComment");
            DS_HistoryRequest echo = new DS_HistoryRequest { Exchange = exchange, InstrumentIdentifier = instrument, Periodicity = periodicity };
            List<FeedData.Tick> ticks = _data.Ticks(exchange, instrument).Where(t => t.Time >= from && t.Time <= to).ToList();
            if (periodicity == HistoryType.Tick)
            {
                DS_HistoryTickResult result = new DS_HistoryTickResult { Request = echo };
                result.Result.AddRange(ticks.Select(t => new DS_HistoryTickResultItem
                {
                    LastTradeTime = t.Time,
                    LastTradePrice = t.Price,
                    TradedQty = t.Qty,
                    BuyPrice = t.Bid,
                    SellPrice = t.Ask
                }));
                connection.Send("HistoryTickResult", id, result, comment);
            }
            else
            {
                DS_HistoryOHLCResult result = new DS_HistoryOHLCResult { Request = echo };
                result.Result.AddRange(FeedData.Bars(ticks, periodicity));
                connection.Send("HistoryOHLCResult", id, result, comment);
            }
        }
    }
}
