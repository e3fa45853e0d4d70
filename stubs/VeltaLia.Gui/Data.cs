// Part of the stand-in for the VeltaLia platform (the host program), which is not rebuilt here.
// Bars, progress, trading hours and market data as the platform hands them to the adapter.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
    public enum MarketDataType
    {
        Ask, Bid, Last, DailyHigh, DailyLow, DailyVolume, LastClose, Opening, OpenInterest
    }

    public enum BarsPeriodType
    {
        Tick, Volume, Range, Second, Minute, Day, Week, Month
    }

    public class BarsPeriod
    {
        public BarsPeriodType BarsPeriodType { get; set; }

        public int Value { get; set; }
    }

    public interface IBars
    {
        Instrument Instrument { get; }

        BarsPeriod BarsPeriod { get; }

        DateTime FromDate { get; }

        DateTime ToDate { get; }

        void Add(double open, double high, double low, double close, DateTime time, long volume, double ask, double bid);
    }

    // Keeps the bars in the order they are added; index 0 is the first one added.
    public class Bars : IBars
    {
        private readonly List<Bar> _bars = new List<Bar>();

        public Bars(Instrument instrument, BarsPeriod barsPeriod, DateTime fromDate, DateTime toDate)
        {
            Instrument = instrument;
            BarsPeriod = barsPeriod;
            FromDate = fromDate;
            ToDate = toDate;
        }

        public Instrument Instrument { get; }

        public BarsPeriod BarsPeriod { get; }

        public DateTime FromDate { get; }

        public DateTime ToDate { get; }

        public int Count
        {
            get
            {
                lock (_bars)
                {
                    return _bars.Count;
                }
            }
        }

        public void Add(double open, double high, double low, double close, DateTime time, long volume, double ask, double bid)
        {
            lock (_bars)
            {
                _bars.Add(new Bar { Open = open, High = high, Low = low, Close = close, Time = time, Volume = volume, Ask = ask, Bid = bid });
            }
        }

        public double GetOpen(int index) => Get(index).Open;

        public double GetHigh(int index) => Get(index).High;

        public double GetLow(int index) => Get(index).Low;

        public double GetClose(int index) => Get(index).Close;

        public DateTime GetTime(int index) => Get(index).Time;

        public long GetVolume(int index) => Get(index).Volume;

        public double GetAsk(int index) => Get(index).Ask;

        public double GetBid(int index) => Get(index).Bid;

        private Bar Get(int index)
        {
            lock (_bars)
            {
                return _bars[index];
            }
        }

        private struct Bar
        {
            public double Open;
            public double High;
            public double Low;
            public double Close;
            public DateTime Time;
            public long Volume;
            public double Ask;
            public double Bid;
        }
    }

    public class MarketDataEventArgs : EventArgs
    {
        public MarketDataType MarketDataType { get; set; }

        public double Price { get; set; }

        public long Volume { get; set; }

        public DateTime Time { get; set; }
    }

    public class Session
    {
        public DayOfWeek BeginDay { get; set; }

        public DayOfWeek EndDay { get; set; }

        public int BeginTime { get; set; }

        public int EndTime { get; set; }

        public DayOfWeek TradingDay { get; set; }
    }

    public class TradingHours
    {
        private static readonly Dictionary<string, TradingHours> Saved = new Dictionary<string, TradingHours>();

        public string Name { get; set; }

        public Collection<Session> Sessions { get; set; } = new Collection<Session>();

        public string TimeZone { get; set; }

        public static TradingHours Get(string name)
        {
            lock (Saved)
            {
                Saved.TryGetValue(name, out var hours);
                return hours;
            }
        }

        // Stores this template under its name, so Get finds it.
        public void SnapShotPersist(bool save)
        {
            lock (Saved)
            {
                Saved[Name] = this;
            }
        }
    }

    public interface IProgress
    {
        string Message { get; set; }

        void SetUp(int maximum, bool allowCancel);

        void PerformStep();
    }

    // Counts the steps performed and keeps the last message.
    public class Progress : IProgress
    {
        private int _steps;

        public string Message { get; set; }

        public int Maximum { get; private set; }

        public int Steps => _steps;

        public void SetUp(int maximum, bool allowCancel)
        {
            Maximum = maximum;
        }

        public void PerformStep()
        {
            Interlocked.Increment(ref _steps);
        }
    }
}
