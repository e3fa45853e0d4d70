// Part of the stand-in for the VeltaLia platform (the host program), which is not rebuilt here.
// Connections, an in-memory instrument database and the enums the adapter exchanges with the platform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using VeltaLia.Adapter;
using VeltaLia.Core;
using VeltaLia.Data;

namespace VeltaLia.Cbi
{
    public enum ConnectionStatus
    {
        Disconnected, Connecting, Connected, ConnectionLost, Disconnecting
    }

    public enum ErrorCode
    {
        NoError, ConnectionLost, LogOnFailed, Panic
    }

    public enum LogLevel
    {
        Information, Warning, Error
    }

    public enum Provider
    {
        Unknown, Custom
    }

    public enum Mode
    {
        Live, Simulation
    }

    public enum Operation
    {
        Add, Update, Remove
    }

    public enum FundamentalDataType
    {
        Unknown
    }

    public enum InstrumentType
    {
        Unknown, Stock, Future, Option, Index
    }

    public enum OptionRight
    {
        Call, Put, Unknown
    }

    public enum Currency
    {
        Unknown, IndianRupee, UsDollar
    }

    public enum Exchange
    {
        Default, Nse
    }

    public class Hotlist
    {
    }

    public class Order
    {
    }

    public class Account
    {
    }

    public class ConnectOptions
    {
        public Provider Provider { get; set; }

        public Mode Mode { get; set; }

        public virtual Type AdapterClassType => null;

        public virtual bool IsDataProviderOnly => false;
    }

    // Base of an adapter's own options; the platform creates AdapterClassType from it.
    public abstract class CustomConnectOptions : ConnectOptions
    {
    }

    public class ConnectionTrace
    {
        public bool Test { get; set; }
    }

    public interface IConnection
    {
        ConnectOptions Options { get; }

        ConnectionStatus Status { get; }

        ConnectionTrace Trace { get; }

        void TraceCallback(string message);

        void ConnectionStatusCallback(ConnectionStatus status, ConnectionStatus priceStatus, ErrorCode errorCode, string nativeError);
    }

    // Keeps the status the adapter reports and prints status and trace lines.
    public class Connection : IConnection
    {
        public Connection(ConnectOptions options)
        {
            Options = options;
        }

        public event Action<ConnectionStatus, ErrorCode, string> StatusChanged;

        public ConnectOptions Options { get; }

        public IAdapter Adapter { get; private set; }

        public ConnectionStatus Status { get; private set; } = ConnectionStatus.Disconnected;

        public string StatusMessage { get; private set; }

        public ErrorCode ErrorCode { get; private set; }

        public ConnectionTrace Trace { get; } = new ConnectionTrace { Test = true };

        // The platform's part of connecting: create the adapter and hand it this connection.
        public void Connect()
        {
            Adapter = (IAdapter)Activator.CreateInstance(Options.AdapterClassType);
            Adapter.Connect(this);
        }

        public void TraceCallback(string message)
        {
            Console.WriteLine(message);
        }

        public void ConnectionStatusCallback(ConnectionStatus status, ConnectionStatus priceStatus, ErrorCode errorCode, string nativeError)
        {
            Status = status;
            ErrorCode = errorCode;
            StatusMessage = nativeError;
            var line = ("Status: " + status + " " + nativeError).TrimEnd();
            Console.WriteLine(errorCode == ErrorCode.NoError ? line : line + " (" + errorCode + ")");
            StatusChanged?.Invoke(status, errorCode, nativeError);
        }
    }

    public class Rollover
    {
        public DateTime ContractMonth { get; set; }

        public DateTime Date { get; set; }
    }

    public class MasterInstrument
    {
        private static int _lastId;

        public MasterInstrument()
        {
            Id = Interlocked.Increment(ref _lastId);
        }

        public int Id { get; }

        public string Name { get; set; }

        public string Description { get; set; }

        public InstrumentType InstrumentType { get; set; }

        public Currency Currency { get; set; }

        public ICollection<Exchange> Exchanges { get; } = new LockedCollection<Exchange>();

        public double TickSize { get; set; } = 0.01;

        public double PointValue { get; set; } = 1;

        public string[] ProviderNames { get; } = new string[32];

        public Uri Url { get; set; }

        public TradingHours TradingHours { get; set; }

        public XDocument UserData { get; set; }

        public ICollection<Rollover> RolloverCollection { get; } = new LockedCollection<Rollover>();

        public static MasterInstrument DbGet(string name, InstrumentType type)
        {
            return Database.Masters.FirstOrDefault(m => m.Name == name && m.InstrumentType == type);
        }

        public void DbAdd(bool save)
        {
            lock (Database.Sync)
            {
                if (!Database.Masters.Contains(this))
                {
                    Database.Masters.Add(this);
                }
            }
        }

        // Removes this master and its instruments.
        public void DbRemove()
        {
            lock (Database.Sync)
            {
                Database.Masters.Remove(this);
                foreach (var instrument in Database.Instruments.Where(i => i.MasterInstrument == this))
                {
                    Database.Instruments.Remove(instrument);
                }
            }
        }

        // Adds the instruments this master is missing: a future gets one per rollover contract
        // month, anything else one that never expires.
        public void CreateInstruments(double strike, OptionRight right)
        {
            lock (Database.Sync)
            {
                var expiries = InstrumentType == InstrumentType.Future
                    ? RolloverCollection.Select(r => r.ContractMonth).Distinct().ToList()
                    : new List<DateTime> { Globals.MaxDate };
                foreach (var expiry in expiries)
                {
                    if (!Database.Instruments.Any(i => i.MasterInstrument == this && i.Expiry == expiry && i.StrikePrice == strike && i.OptionRight == right))
                    {
                        Database.Instruments.Add(new Instrument { MasterInstrument = this, Expiry = expiry, StrikePrice = strike, OptionRight = right });
                    }
                }
            }
        }

        public double RoundToTickSize(double value)
        {
            if (TickSize <= 0)
            {
                return value;
            }
            return Math.Round(Math.Round(value / TickSize, MidpointRounding.AwayFromZero) * TickSize, 10);
        }
    }

    public class Instrument
    {
        private static int _lastId;

        public Instrument()
        {
            Id = Interlocked.Increment(ref _lastId);
        }

        public static IEnumerable<Instrument> All => Database.Instruments;

        public int Id { get; }

        public MasterInstrument MasterInstrument { get; set; }

        public DateTime Expiry { get; set; } = Globals.MaxDate;

        public OptionRight OptionRight { get; set; } = OptionRight.Unknown;

        public double StrikePrice { get; set; }

        // The master's name, plus " MM-yy" of the expiry for an instrument that expires.
        public string FullName
        {
            get
            {
                var name = MasterInstrument?.Name;
                return Expiry == Globals.MaxDate ? name : name + " " + Expiry.ToString("MM-yy", CultureInfo.InvariantCulture);
            }
        }

        public static Instrument DbGet(string name, InstrumentType type, Exchange exchange, DateTime expiry, double strike, OptionRight right)
        {
            return Database.Instruments.FirstOrDefault(i => i.MasterInstrument.Name == name && i.MasterInstrument.InstrumentType == type
                && i.Expiry == expiry && i.StrikePrice == strike && i.OptionRight == right);
        }

        public void DbRemove()
        {
            Database.Instruments.Remove(this);
        }
    }

    public class InstrumentList
    {
        public static ICollection<InstrumentList> All { get; } = new LockedCollection<InstrumentList>();

        public string Name { get; set; }

        public ICollection<Instrument> Instruments { get; } = new LockedCollection<Instrument>();
    }

    internal static class Database
    {
        internal static readonly object Sync = new object();
        internal static readonly LockedCollection<MasterInstrument> Masters = new LockedCollection<MasterInstrument>();
        internal static readonly LockedCollection<Instrument> Instruments = new LockedCollection<Instrument>();
    }

    // A list changed under one lock; enumerating it walks a copy, so other threads may change it
    // meanwhile.
    internal sealed class LockedCollection<T> : ICollection<T>
    {
        private readonly List<T> _items = new List<T>();

        public int Count => Locked(items => items.Count);

        public bool IsReadOnly => false;

        public void Add(T item) => Locked(items => items.Add(item));

        public bool Remove(T item) => Locked(items => items.Remove(item));

        public bool Contains(T item) => Locked(items => items.Contains(item));

        public void Clear() => Locked(items => items.Clear());

        public void CopyTo(T[] array, int arrayIndex) => Locked(items => items.CopyTo(array, arrayIndex));

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Locked(items => items.ToArray())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private TResult Locked<TResult>(Func<List<T>, TResult> read)
        {
            lock (Database.Sync)
            {
                return read(_items);
            }
        }

        private void Locked(Action<List<T>> change)
        {
            lock (Database.Sync)
            {
                change(_items);
            }
        }
    }
}
