// Stand-in for the vendor's client library (nimbleStreamClient.Client); not the real library.
// Only the members CynoLin calls. It talks to the stand-in FeedServer (see Protocol.cs); results
// come back as events raised on the client's reader thread.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using nimbleStream.DataStream;

namespace nimbleStreamClient
{
    public delegate void ResultEventHandler<T>(object sender, T result);

    public delegate void HistoryResultEventHandler<T>(object sender, T result, string userComment);

    public class Client
    {
        private const int ConnectTimeoutMs = 5000;
        private readonly object _sessionLock = new object();
        private Session _session;
        private int _lastId;

        /// <param name="reserved">CynoLin passes false; the stand-in does not use it.</param>
        public Client(bool reserved)
        {
        }

        public event EventHandler BeginConnect;
        public event EventHandler ConnectComple;
        public event EventHandler ConnectFailed;
        public event ResultEventHandler<DS_AuthenticateResult> AuthenticateResult;
        public event ResultEventHandler<DS_RequestError> RequestErrorResult;
        public event ResultEventHandler<DS_ServerInfoResult> ServerInfoResult;
        public event ResultEventHandler<DS_ExchangesResult> ExchangesResult;
        public event ResultEventHandler<DS_InstrumentsResult> InstrumentsResult;
        public event HistoryResultEventHandler<DS_HistoryOHLCResult> HistoryOHLCResult;
        public event HistoryResultEventHandler<DS_HistoryTickResult> HistoryTickResult;
        public event ResultEventHandler<DS_RealtimeResult> RealtimeResult;
        public event ResultEventHandler<DS_LastExchangeMessagesResult> LastExchangeMessagesResult;
        public event ResultEventHandler<DS_LastMarketMessagesResult> LastMarketMessagesResult;
        public event ResultEventHandler<DS_ApplicationAccessResult> ApplicationAccessResult;
        public event ResultEventHandler<DS_RegisterApplicationResult> RegisterApplicationResult;
        public event ResultEventHandler<DS_DeactivateApplicationResult> DeactivateApplicationResult;
#pragma warning disable 0067 // CynoLin attaches handlers to these; the stand-in never raises them.
        public event EventHandler Reconnecting;
        public event ResultEventHandler<DS_LimitationResult> LimitationResult;
        public event ResultEventHandler<DS_LastQuoteResult> LastQuoteResult;
        public event ResultEventHandler<DS_LastQuoteArrayResult> LastQuoteArrayResult;
        public event ResultEventHandler<DS_LastExchangeMessagesResultItem> LastExchangeMessagesItemResult;
        public event ResultEventHandler<DS_LastMarketMessagesResultItem> LastMarketMessagesItemResult;
#pragma warning restore 0067

        /// <summary>
        /// Raises BeginConnect, then connects on a background thread, which raises ConnectComple
        /// or ConnectFailed and then reads results until Disconnect. An earlier connection is
        /// closed first.
        /// </summary>
        public void ConnectAsync(string host, int port)
        {
            Disconnect();
            Session session = new Session();
            lock (_sessionLock)
            {
                _session = session;
            }
            Raise("BeginConnect", () => BeginConnect?.Invoke(this, EventArgs.Empty));
            Thread reader = new Thread(() => Run(session, host, port));
            reader.IsBackground = true;
            reader.Name = "nimbleStreamClient reader";
            reader.Start();
        }

        /// <summary>
        /// Closes the socket and stops the reader without raising events. Safe to call from an
        /// event handler on the reader thread; it does not wait for the reader.
        /// </summary>
        public void Disconnect()
        {
            Session session;
            lock (_sessionLock)
            {
                session = _session;
                _session = null;
            }
            if (session != null)
            {
                session.Closed = true;
                session.Tcp.Close();
            }
        }

        public void Authenticate(string key)
        {
            Send("Authenticate", "key", key);
        }

        public void GetServerInfo()
        {
            Send("GetServerInfo");
        }

        public void GetApplicationAccessEnhanced(string appId, string hardwareId, string brokerName, string appName)
        {
            Send("GetApplicationAccessEnhanced", "appId", appId, "hardwareId", hardwareId, "brokerName", brokerName, "appName", appName);
        }

        public void RegisterApplicationEnhanced(string userName, string userEmail, string phone, string appId, string hardwareId, string brokerName, string appName)
        {
            Send("RegisterApplicationEnhanced", "userName", userName, "userEmail", userEmail, "phone", phone,
                "appId", appId, "hardwareId", hardwareId, "brokerName", brokerName, "appName", appName);
        }

        public void DeactivateApplication(string userEmail, string appName)
        {
            Send("DeactivateApplication", "userEmail", userEmail, "appName", appName);
        }

        public void GetExchanges()
        {
            Send("GetExchanges");
        }

        /// <summary>The five filters and the flag are not supported by the stand-in (CynoLin passes none).</summary>
        public void GetInstruments(string exchange, string filter1, string filter2, string filter3, string filter4, string filter5, bool flag, string userComment)
        {
            Send("GetInstruments", "exchange", exchange);
        }

        public void GetLastExchangesMessage(string exchange, string userComment)
        {
            Send("GetLastExchangesMessage", "exchange", exchange);
        }

        public void GetLastMarketMessage(string exchange, string userComment)
        {
            Send("GetLastMarketMessage", "exchange", exchange);
        }

        /// <summary>unsubscribe false starts the instrument's realtime results, true stops them.</summary>
        public void SubscribeRealtime(string exchange, string instrumentIdentifier, bool unsubscribe)
        {
            Send("SubscribeRealtime", "exchange", exchange, "instrument", instrumentIdentifier, "unsubscribe", unsubscribe);
        }

        /// <summary>
        /// Answered by HistoryTickResult (Tick) or HistoryOHLCResult, carrying userComment. The two
        /// ints and the flag are not used by the stand-in (CynoLin passes 1, 0 and false).
        /// </summary>
        public void GetHistory(string exchange, string instrumentIdentifier, HistoryType periodicity, int option1, int option2, DateTime from, DateTime to, string userComment, bool flag)
        {
            Send("GetHistory", "exchange", exchange, "instrument", instrumentIdentifier, "periodicity", periodicity.ToString(),
                "from", from, "to", to, "userComment", userComment);
        }

        /// <summary>Sends one request; without an open connection it is dropped, as nothing could answer it.</summary>
        private void Send(string type, params object[] namesAndValues)
        {
            Session session;
            lock (_sessionLock)
            {
                session = _session;
            }
            if (session == null || session.Closed || session.Writer == null)
            {
                Console.Error.WriteLine("nimbleStreamClient: not connected, " + type + " dropped");
                return;
            }
            JObject message = new JObject();
            message["type"] = type;
            message["id"] = Interlocked.Increment(ref _lastId);
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                message[(string)namesAndValues[i]] = Protocol.ToToken(namesAndValues[i + 1]);
            }
            try
            {
                Protocol.Write(session.Writer, session.WriteLock, message);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                Console.Error.WriteLine("nimbleStreamClient: " + type + " not sent: " + ex.Message);
            }
        }

        private void Run(Session session, string host, int port)
        {
            try
            {
                Task connect = session.Tcp.ConnectAsync(host, port);
                if (!connect.Wait(ConnectTimeoutMs))
                {
                    throw new TimeoutException("connect timed out");
                }
                session.Writer = new StreamWriter(session.Tcp.GetStream(), new UTF8Encoding(false));
            }
            catch (Exception)
            {
                session.Tcp.Close();
                if (!session.Closed)
                {
                    Raise("ConnectFailed", () => ConnectFailed?.Invoke(this, EventArgs.Empty));
                }
                return;
            }
            if (session.Closed)
            {
                return;
            }
            Raise("ConnectComple", () => ConnectComple?.Invoke(this, EventArgs.Empty));
            try
            {
                StreamReader reader = new StreamReader(session.Tcp.GetStream(), new UTF8Encoding(false));
                string line;
                while (!session.Closed && (line = reader.ReadLine()) != null)
                {
                    Dispatch(line);
                }
                if (!session.Closed)
                {
                    Console.Error.WriteLine("nimbleStreamClient: the server closed the connection");
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                if (!session.Closed)
                {
                    Console.Error.WriteLine("nimbleStreamClient: connection lost: " + ex.Message);
                }
            }
        }

        private void Dispatch(string line)
        {
            JObject message;
            try
            {
                message = Protocol.Parse(line);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("nimbleStreamClient: unreadable message from the server: " + ex.Message);
                return;
            }
            string type = (string)message["type"];
            string comment = (string)message["comment"];
            switch (type)
            {
                case "AuthenticateResult": On(type, message, AuthenticateResult); break;
                case "RequestError": On(type, message, RequestErrorResult); break;
                case "ServerInfoResult": On(type, message, ServerInfoResult); break;
                case "ExchangesResult": On(type, message, ExchangesResult); break;
                case "InstrumentsResult": On(type, message, InstrumentsResult); break;
                case "HistoryOHLCResult": Raise(type, () => HistoryOHLCResult?.Invoke(this, Data<DS_HistoryOHLCResult>(message), comment)); break;
                case "HistoryTickResult": Raise(type, () => HistoryTickResult?.Invoke(this, Data<DS_HistoryTickResult>(message), comment)); break;
                case "RealtimeResult": On(type, message, RealtimeResult); break;
                case "LastExchangeMessagesResult": On(type, message, LastExchangeMessagesResult); break;
                case "LastMarketMessagesResult": On(type, message, LastMarketMessagesResult); break;
                case "ApplicationAccessResult": On(type, message, ApplicationAccessResult); break;
                case "RegisterApplicationResult": On(type, message, RegisterApplicationResult); break;
                case "DeactivateApplicationResult": On(type, message, DeactivateApplicationResult); break;
                default:
                    Console.Error.WriteLine("nimbleStreamClient: unknown message from the server: " + type);
                    break;
            }
        }

        private void On<T>(string type, JObject message, ResultEventHandler<T> handler)
        {
            Raise(type, () => handler?.Invoke(this, Data<T>(message)));
        }

        private static T Data<T>(JObject message)
        {
            return Protocol.Get<T>(message, "data");
        }

        /// <summary>
        /// A handler that throws is reported on Console.Error and the connection keeps reading.
        /// </summary>
        private static void Raise(string name, Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("nimbleStreamClient: a " + name + " handler threw: " + ex);
            }
        }

        private sealed class Session
        {
            public readonly TcpClient Tcp = new TcpClient();
            public readonly object WriteLock = new object();
            public volatile StreamWriter Writer;
            public volatile bool Closed;
        }
    }
}
