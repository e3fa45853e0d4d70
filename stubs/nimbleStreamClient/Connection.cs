// Stand-in for the vendor's feed server (one client connection); not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using nimbleStream.DataStream;

namespace nimbleStreamClient
{
    /// <summary>A client's socket, the lock that serializes writes to it, and its subscriptions.</summary>
    internal sealed class Connection
    {
        private readonly object _writeLock = new object();
        private readonly StreamWriter _writer;
        private readonly Dictionary<string, StopFlag> _subscriptions = new Dictionary<string, StopFlag>();

        public Connection(TcpClient tcp)
        {
            Tcp = tcp;
            _writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false));
        }

        public TcpClient Tcp { get; }

        /// <summary>Writes one answer; a client that is gone is ignored.</summary>
        public void Send(string type, int id, object data, string comment = null)
        {
            JObject message = new JObject();
            message["type"] = type;
            message["id"] = id;
            if (comment != null)
            {
                message["comment"] = comment;
            }
            message["data"] = Protocol.ToToken(data);
            try
            {
                Protocol.Write(_writer, _writeLock, message);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
        }

        /// <summary>Sends the results from a background loop, unless the instrument is already being sent.</summary>
        public void Subscribe(string exchange, string instrument, List<DS_RealtimeResult> results, int pauseMs)
        {
            string key = Key(exchange, instrument);
            StopFlag flag = new StopFlag();
            lock (_subscriptions)
            {
                if (_subscriptions.ContainsKey(key))
                {
                    return;
                }
                _subscriptions.Add(key, flag);
            }
            FeedServer.StartThread(() =>
            {
                foreach (DS_RealtimeResult result in results)
                {
                    // Checked under the write lock, so nothing goes out once Unsubscribe returned.
                    lock (_writeLock)
                    {
                        if (flag.Stopped)
                        {
                            return;
                        }
                        Send("RealtimeResult", 0, result);
                    }
                    Thread.Sleep(pauseMs);
                }
                lock (_subscriptions)
                {
                    StopFlag current;
                    if (_subscriptions.TryGetValue(key, out current) && current == flag)
                    {
                        _subscriptions.Remove(key);
                    }
                }
            });
        }

        public void Unsubscribe(string exchange, string instrument)
        {
            StopFlag flag;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(Key(exchange, instrument), out flag))
                {
                    return;
                }
                _subscriptions.Remove(Key(exchange, instrument));
            }
            lock (_writeLock)
            {
                flag.Stopped = true;
            }
        }

        /// <summary>Stops all subscriptions and closes the socket.</summary>
        public void Close()
        {
            lock (_subscriptions)
            {
                foreach (StopFlag flag in _subscriptions.Values)
                {
                    flag.Stopped = true;
                }
                _subscriptions.Clear();
            }
            Tcp.Close();
        }

        private static string Key(string exchange, string instrument)
        {
            return (exchange + "|" + instrument).ToUpperInvariant();
        }

        private sealed class StopFlag
        {
            public volatile bool Stopped;
        }
    }
}
