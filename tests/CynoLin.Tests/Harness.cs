using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using CynoLin;
using CynoLin.Cache;
using CynoLin.ConnectObjects;
using CynoLin.DataClient;
using CynoLin.SettingsUI.ViewModels;
using nimbleStreamClient;
using VeltaLia.Cbi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CynoLin.Tests
{
    /// <summary>
    /// Starts the adapter as the platform does and takes it behind the licence check: the adapter's
    /// ProviderApi is pointed at a local feed server with its key, as an accepted licence does.
    /// </summary>
    internal sealed class Harness : IDisposable
    {
        internal const string Key = "stream-key";
        internal const string ServerId = "SRV-7";

        /// <summary>
        /// The adapter's files land here: the config folder is its subfolder, and the adapter's
        /// Windows paths become file names beside it.
        /// </summary>
        internal static readonly string Root = Directory.CreateTempSubdirectory("cynolin").FullName;

        private readonly BlockingCollection<(ConnectionStatus Status, ErrorCode Error, string Message)> _statuses = new BlockingCollection<(ConnectionStatus, ErrorCode, string)>();

        [ModuleInitializer]
        internal static void PointConfigAtTemp()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
        }

        internal Harness()
        {
            foreach (var file in Directory.GetFiles(Root))
            {
                File.Delete(file);
            }

            var data = Directory.CreateDirectory(Path.Combine(Root, "data")).FullName;
            File.WriteAllText(Path.Combine(data, "instruments.csv"),
                "Exchange,Identifier,Name,Product,Expiry,ProductMonth,IndexName,StrikePrice,OptionType\n" +
                "NFO,FUTIDX_NIFTY_MAR,NIFTY,NIFTY,27MAR2025,MAR2025,,,\n" +
                "NFO,FUTIDX_NIFTY_APR,NIFTY,NIFTY,24APR2025,APR2025,,,\n" +
                "NFO,OPTIDX_NIFTY_22000CE,NIFTY,NIFTY,27MAR2025,MAR2025,,22000,CE\n" +
                "NSE,INFY,INFY,,,,,,\n" +
                "DEB,DEBT1,DEBT1,,,,,,\n");
            File.WriteAllText(Path.Combine(data, "ticks.csv"),
                "Exchange,Identifier,Time,Price,Qty,Bid,BidQty,Ask,AskQty,OpenInterest\n" +
                "NFO,FUTIDX_NIFTY_MAR,2025-03-10 09:15:05,22000,10,21999.95,5,22000.05,7,1000\n" +
                "NFO,FUTIDX_NIFTY_MAR,2025-03-10 09:15:40,22010.02,5,22010,3,22010.1,4,1100\n" +
                "NFO,FUTIDX_NIFTY_MAR,2025-03-10 09:16:10,21990,0,21989.95,2,21990.05,2,1100\n" +
                "NFO,FUTIDX_NIFTY_MAR,2025-03-11 09:15:20,22050,8,22049.95,1,22050.05,1,1200\n" +
                "NFO,FUTIDX_NIFTY_MAR,2025-03-11 09:17:30,22070,4,22069.95,1,22070.05,1,0\n");

            Server = new FeedServer(data, Key, ServerId);
            Server.Start();
            Connection = new Connection(new NimbleStreamNtOptions());
            Connection.StatusChanged += (status, error, message) => _statuses.Add((status, error, message));
            Connection.Connect();
        }

        internal FeedServer Server { get; }

        internal Connection Connection { get; }

        internal NimbleMain Adapter => (NimbleMain)Connection.Adapter;

        internal ProviderApi Api => (ProviderApi)typeof(NimbleMain).GetField("_api", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Adapter);

        internal LicenseInfo Info { get; } = new LicenseInfo { UserName = "Asha Rao", UserEmail = "asha@example.com", AppId = "ABCD1234WXYZ", LicenseExpiration = new DateTime(2027, 1, 31) };

        /// <summary>
        /// Waits for the next reported status that is the one asked for and returns it.
        /// </summary>
        internal (ConnectionStatus Status, ErrorCode Error, string Message) WaitFor(ConnectionStatus status)
        {
            while (_statuses.TryTake(out var item, TimeSpan.FromSeconds(10)))
            {
                if (item.Status == status)
                {
                    return item;
                }
            }

            throw new TimeoutException($"no {status} status");
        }

        /// <summary>
        /// What an accepted licence does: the stream server's endpoint and key.
        /// </summary>
        internal void SetEndpoint(string key = Key)
        {
            WaitFor(ConnectionStatus.ConnectionLost);
            Api.SetEndpoint("127.0.0.1:" + Server.Port, key);
        }

        /// <summary>
        /// Authenticates and opens the settings window's view model once its instruments are in.
        /// </summary>
        internal SettingsViewModel OpenSettings()
        {
            SetEndpoint();
            Until(() => Api._serverID != null);
            var vm = new SettingsViewModel(Adapter, Info, Api);
            Until(() => vm.Exchanges != null && !vm.IsLoading);
            return vm;
        }

        internal static InstrumentInfo Find(SettingsViewModel vm, string identifier)
        {
            return vm.Exchanges.SelectMany(c => c.Instruments).First(c => c.Identifier == identifier);
        }

        /// <summary>
        /// Enables the instruments in the settings window, presses Continue and returns the platform
        /// instruments created for them.
        /// </summary>
        internal Instrument[] Continue(SettingsViewModel vm, params string[] identifiers)
        {
            var symbols = identifiers.Select(c => Find(vm, c)).Select(c => { c.IsEnabled = true; return c.TradeSymbol; }).ToList();
            vm.ContinueCommand.Execute(null);
            WaitFor(ConnectionStatus.Connected);
            return symbols.Select(s => Instrument.All.First(c => c.MasterInstrument.Name == s)).ToArray();
        }

        internal static void Until(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)), "timed out");
        }

        public void Dispose()
        {
            if (Api != null)
            {
                Adapter.Dispose();
            }

            Server.Dispose();
        }
    }
}
