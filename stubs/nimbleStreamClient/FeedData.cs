// Stand-in for the vendor's feed server (its data and what it computes from it); not the real
// server. instruments.csv: Exchange,Identifier,Name,Product,Expiry,ProductMonth,IndexName,
// StrikePrice,OptionType. ticks.csv: Exchange,Identifier,Time,Price,Qty,Bid,BidQty,Ask,AskQty,
// OpenInterest (Time yyyy-MM-dd HH:mm:ss). Plain comma split, no quoting; columns found by header.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using nimbleStream.DataStream;

namespace nimbleStreamClient
{
    internal sealed class FeedData
    {
        private readonly List<KeyValuePair<string, DS_InstrumentsResultItem>> _instruments = new List<KeyValuePair<string, DS_InstrumentsResultItem>>();
        private readonly List<Tick> _ticks = new List<Tick>();

        internal static FeedData Load(string folder)
        {
            FeedData data = new FeedData();
            foreach (Func<string, string> row in ReadCsv(Path.Combine(folder, "instruments.csv")))
            {
                string strike = row("StrikePrice");
                data._instruments.Add(new KeyValuePair<string, DS_InstrumentsResultItem>(row("Exchange"), new DS_InstrumentsResultItem
                {
                    Identifier = row("Identifier"),
                    Name = row("Name"),
                    Product = row("Product"),
                    Expiry = row("Expiry"),
                    ProductMonth = row("ProductMonth"),
                    IndexName = row("IndexName"),
                    StrikePrice = strike.Length == 0 ? 0 : double.Parse(strike, CultureInfo.InvariantCulture),
                    OptionType = row("OptionType")
                }));
            }
            foreach (Func<string, string> row in ReadCsv(Path.Combine(folder, "ticks.csv")))
            {
                data._ticks.Add(new Tick
                {
                    Exchange = row("Exchange"),
                    Identifier = row("Identifier"),
                    Time = DateTime.ParseExact(row("Time"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    Price = Number(row("Price")),
                    Qty = (long)Number(row("Qty")),
                    Bid = Number(row("Bid")),
                    BidQty = (long)Number(row("BidQty")),
                    Ask = Number(row("Ask")),
                    AskQty = (long)Number(row("AskQty")),
                    OpenInterest = (long)Number(row("OpenInterest"))
                });
            }
            return data;
        }

        /// <summary>The distinct exchanges of instruments.csv, in file order.</summary>
        internal IEnumerable<string> Exchanges()
        {
            return _instruments.Select(i => i.Key).Distinct();
        }

        internal IEnumerable<DS_InstrumentsResultItem> Instruments(string exchange)
        {
            return _instruments.Where(i => Same(i.Key, exchange)).Select(i => i.Value);
        }

        /// <summary>The instrument's ticks in time order (file order among equal times).</summary>
        internal List<Tick> Ticks(string exchange, string identifier)
        {
            return _ticks.Where(t => Same(t.Exchange, exchange) && Same(t.Identifier, identifier)).OrderBy(t => t.Time).ToList();
        }

        /// <summary>
        /// Bars bucketed by period start: open first price, high max, low min, close last price,
        /// quantity summed, open interest of the last tick. Newest bar first.
        /// </summary>
        internal static List<DS_HistoryOHLCResultItem> Bars(List<Tick> ticks, HistoryType periodicity)
        {
            List<DS_HistoryOHLCResultItem> bars = new List<DS_HistoryOHLCResultItem>();
            DS_HistoryOHLCResultItem bar = null;
            foreach (Tick tick in ticks)
            {
                DateTime start = PeriodStart(tick.Time, periodicity);
                if (bar == null || bar.LastTradeTime != start)
                {
                    bar = new DS_HistoryOHLCResultItem { LastTradeTime = start, Open = tick.Price, High = tick.Price, Low = tick.Price };
                    bars.Add(bar);
                }
                bar.High = Math.Max(bar.High, tick.Price);
                bar.Low = Math.Min(bar.Low, tick.Price);
                bar.Close = tick.Price;
                bar.TradedQty += tick.Qty;
                bar.OpenInterest = tick.OpenInterest;
            }
            bars.Reverse();
            return bars;
        }

        /// <summary>
        /// The instrument's ticks as realtime results, in time order, with the day's open, high,
        /// low and volume so far and the last price of the previous date with ticks as Close.
        /// </summary>
        internal List<DS_RealtimeResult> RealtimeResults(string exchange, string identifier)
        {
            List<DS_RealtimeResult> results = new List<DS_RealtimeResult>();
            DS_RealtimeResult previous = null;
            double previousClose = 0;
            foreach (Tick tick in Ticks(exchange, identifier))
            {
                bool sameDay = previous != null && previous.LastTradeTime.Date == tick.Time.Date;
                if (previous != null && !sameDay)
                {
                    previousClose = previous.LastTradePrice;
                }
                DS_RealtimeResult result = new DS_RealtimeResult
                {
                    InstrumentIdentifier = tick.Identifier,
                    LastTradeTime = tick.Time,
                    LastTradePrice = tick.Price,
                    LastTradeQty = tick.Qty,
                    BuyPrice = tick.Bid,
                    BuyQty = tick.BidQty,
                    SellPrice = tick.Ask,
                    SellQty = tick.AskQty,
                    OpenInterest = tick.OpenInterest,
                    Open = sameDay ? previous.Open : tick.Price,
                    High = sameDay ? Math.Max(previous.High, tick.Price) : tick.Price,
                    Low = sameDay ? Math.Min(previous.Low, tick.Price) : tick.Price,
                    TotalQtyTraded = (sameDay ? previous.TotalQtyTraded : 0) + tick.Qty,
                    Close = previousClose
                };
                results.Add(result);
                previous = result;
            }
            return results;
        }

        private static DateTime PeriodStart(DateTime time, HistoryType periodicity)
        {
            switch (periodicity)
            {
                case HistoryType.Minute:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
                case HistoryType.Hourly:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
                case HistoryType.Daily:
                    return time.Date;
                case HistoryType.Weekly:
                    return time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
                case HistoryType.Monthly:
                    return new DateTime(time.Year, time.Month, 1);
                default:
                    throw new ArgumentException("Unsupported periodicity " + periodicity);
            }
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static double Number(string text)
        {
            return text.Length == 0 ? 0 : double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>Each data row as a lookup by column name; a missing file gives no rows.</summary>
        private static IEnumerable<Func<string, string>> ReadCsv(string path)
        {
            if (!File.Exists(path))
            {
                yield break;
            }
            string[] lines = File.ReadAllLines(path);
            if (lines.Length == 0)
            {
                yield break;
            }
            List<string> header = lines[0].Split(',').Select(h => h.Trim()).ToList();
            foreach (string line in lines.Skip(1).Where(l => l.Trim().Length > 0))
            {
                string[] fields = line.Split(',');
                yield return name =>
                {
                    int index = header.FindIndex(h => string.Equals(h, name, StringComparison.OrdinalIgnoreCase));
                    return index >= 0 && index < fields.Length ? fields[index].Trim() : string.Empty;
                };
            }
        }

        internal sealed class Tick
        {
            public string Exchange;
            public string Identifier;
            public DateTime Time;
            public double Price;
            public long Qty;
            public double Bid;
            public long BidQty;
            public double Ask;
            public long AskQty;
            public long OpenInterest;
        }
    }
}
