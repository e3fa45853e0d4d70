/*
 * Drives the adapter's market-data paths against the harness's five FUTIDX_NIFTY_MAR ticks:
 * realtime subscription and unsubscription, minute and tick history, the zero-volume filter, the
 * history handler fed by hand through a pending request, and requests made while not connected or
 * for an instrument no vendor instrument maps to. Request and Subscribe turn the adapter's
 * callbacks into a task and a queue. Take pulls a fixed number of updates and fails if any gap
 * between them reaches ten seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CynoLin.DataObjects;
using nimbleStream.DataStream;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;

namespace CynoLin.Tests
{
    public class MarketDataTests
    {
        /// <summary>
        /// Asks for one-unit bars over a two-day range and blocks up to 10 seconds for the
        /// callback; the returned bars hold whatever the adapter added, and error carries the
        /// callback's code.
        /// </summary>
        internal static Bars Request(Harness h, Instrument instrument, BarsPeriodType type, out ErrorCode error)
        {
            var bars = new Bars(instrument, new BarsPeriod { BarsPeriodType = type, Value = 1 }, new DateTime(2025, 3, 10), new DateTime(2025, 3, 11));
            var done = new TaskCompletionSource<ErrorCode>();
            // TrySetResult lets a second callback pass without throwing; only the first code
            // counts.
            h.Adapter.RequestBars(bars, (b, e, m) => done.TrySetResult(e), new Progress());
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)), "no bars callback");
            error = done.Task.Result;
            return bars;
        }

        private static BlockingCollection<(MarketDataType Type, double Price, long Size)> Subscribe(Harness h, Instrument instrument)
        {
            var updates = new BlockingCollection<(MarketDataType, double, long)>();
            h.Adapter.SubscribeMarketData(instrument, (type, price, size, time, _) => updates.Add((type, price, size)));
            return updates;
        }

        /// <summary>
        /// The 10-second wait applies to each item, not to the total; items beyond count stay in
        /// the queue for the next Take.
        /// </summary>
        private static List<(MarketDataType Type, double Price, long Size)> Take(BlockingCollection<(MarketDataType Type, double Price, long Size)> updates, int count)
        {
            var list = new List<(MarketDataType, double, long)>();
            while (list.Count < count && updates.TryTake(out var item, TimeSpan.FromSeconds(10)))
            {
                list.Add(item);
            }

            Assert.Equal(count, list.Count);
            return list;
        }

        [Fact]
        public void SubscribedInstrumentGetsEachTickUntilUnsubscribed()
        {
            using (var h = new Harness())
            {
                var instrument = h.Continue(h.OpenSettings(), "FUTIDX_NIFTY_MAR")[0];
                var updates = Subscribe(h, instrument);

                // The first tick is 22000 for quantity 10, bid 21999.95 for 5, ask 22000.05 for 7,
                // with open interest 1000, and it yields these nine updates in this order; daily
                // high, low and opening all equal that first trade.
                var first = Take(updates, 9);
                Assert.Equal(new[] { MarketDataType.OpenInterest, MarketDataType.DailyHigh, MarketDataType.DailyLow, MarketDataType.DailyVolume, MarketDataType.LastClose, MarketDataType.Opening, MarketDataType.Ask, MarketDataType.Bid, MarketDataType.Last }, first.Select(c => c.Type));
                Assert.Equal(new[] { 1000, 22000, 22000, 10, 0, 22000, 22000.05, 21999.95, 22000 }, first.Select(c => Math.Round(c.Price, 6)));
                Assert.Equal(new long[] { 1000, 0, 0, 10, 0, 0, 7, 5, 10 }, first.Select(c => c.Size));

                // 22010.02 is rounded to the 0.05 tick size.
                var second = Take(updates, 9);
                Assert.Equal(22010, Math.Round(second[8].Price, 6));

                h.Adapter.UnsubscribeMarketData(instrument);
                // The first pause lets updates already under way arrive; the feed server sends a
                // realtime result every 25 ms, so a live subscription would add more during the
                // next 500 ms.
                Thread.Sleep(100);
                var count = updates.Count;
                Thread.Sleep(500);
                Assert.Equal(count, updates.Count);
                // Read by reflection: the adapter's realtime subscription table must be empty
                // afterwards.
                Assert.Empty((System.Collections.IDictionary)typeof(NimbleMain).GetField("_l1Subs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.Adapter));
            }
        }

        [Fact]
        public void MinuteHistoryFillsBarsOldestFirstAndTickHistoryGivesOneBarPerTick()
        {
            using (var h = new Harness())
            {
                var instrument = h.Continue(h.OpenSettings(), "FUTIDX_NIFTY_MAR")[0];

                var bars = Request(h, instrument, BarsPeriodType.Minute, out var error);
                Assert.Equal(ErrorCode.NoError, error);
                // The five ticks fall into four minutes: 09:15 (two ticks) and 09:16 on the first
                // day, and 09:15 and 09:17 on the second.
                Assert.Equal(4, bars.Count);
                // Minute bars are stamped one second later.
                Assert.Equal(new DateTime(2025, 3, 10, 9, 15, 1), bars.GetTime(0));
                // History keeps 22010.02 unrounded, unlike the realtime Last price.
                Assert.Equal(new[] { 22000, 22010.02, 22000, 22010.02 }, new[] { bars.GetOpen(0), bars.GetHigh(0), bars.GetLow(0), bars.GetClose(0) });
                // 15 is the quantity 10 plus 5 of the two 09:15 ticks.
                Assert.Equal(15, bars.GetVolume(0));
                Assert.Equal(new DateTime(2025, 3, 11, 9, 17, 1), bars.GetTime(3));

                var ticks = Request(h, instrument, BarsPeriodType.Tick, out error);
                Assert.Equal(ErrorCode.NoError, error);
                // One bar per tick; bar 1 is the 09:15:40 tick, with ask 22010.1 and bid 22010.
                Assert.Equal(5, ticks.Count);
                Assert.Equal(new DateTime(2025, 3, 10, 9, 15, 40), ticks.GetTime(1));
                Assert.Equal(new[] { 22010.02, 22010.02, 22010.1, 22010 }, new[] { ticks.GetOpen(1), ticks.GetClose(1), ticks.GetAsk(1), ticks.GetBid(1) });
            }
        }

        [Fact]
        public void ZeroVolumeFilterDropsUpdatesAndBarsWithNoVolume()
        {
            using (var h = new Harness())
            {
                var instrument = h.Continue(h.OpenSettings(), "FUTIDX_NIFTY_MAR")[0];
                h.Adapter.UpdateSettings(true);

                // The zero-quantity 21990 tick at 09:16:10 is alone in its minute, so that bar
                // goes and three remain; tick history loses only that tick.
                Assert.Equal(3, Request(h, instrument, BarsPeriodType.Minute, out _).Count);
                Assert.Equal(4, Request(h, instrument, BarsPeriodType.Tick, out _).Count);

                // Thirty-six updates are four ticks of nine each; the Last prices skip 21990, and
                // 22010.02 arrives rounded.
                var lasts = Take(Subscribe(h, instrument), 36).Where(c => c.Type == MarketDataType.Last).Select(c => Math.Round(c.Price, 6));
                Assert.Equal(new double[] { 22000, 22010, 22050, 22070 }, lasts);
            }
        }

        /// <summary>
        /// A platform instrument that no vendor instrument maps to.
        /// </summary>
        private static Instrument Unmapped()
        {
            // DbGet reuses the master created by an earlier test; its empty Instruments user data
            // leaves it with no vendor mapping.
            var master = MasterInstrument.DbGet("UNMAPPED", InstrumentType.Stock);
            if (master == null)
            {
                master = new MasterInstrument { Name = "UNMAPPED", Description = "NSE", InstrumentType = InstrumentType.Stock, UserData = new XDocument(new XElement("Instruments")) };
                master.DbAdd(false);
                master.CreateInstruments(0, OptionRight.Unknown);
            }

            return Instrument.All.First(c => c.MasterInstrument == master);
        }

        [Fact]
        public void HistoryHandlerWidensCloseAndSkipsBarsWhoseOpenIsOutside()
        {
            using (var h = new Harness())
            {
                // The licence failure is awaited first, so the adapter has no feed connection
                // while the handler is driven by hand.
                h.WaitFor(ConnectionStatus.ConnectionLost);
                var bars = new Bars(Unmapped(), new BarsPeriod { BarsPeriodType = BarsPeriodType.Day, Value = 1 }, DateTime.MinValue, DateTime.MaxValue);
                ErrorCode? error = null;
                var pending = (Dictionary<string, WrpBarsRequest>)typeof(NimbleMain).GetField("_pendingBarsRequests", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.Adapter);
                // The handler finds the request by its key, and "state" is the same string passed
                // as the last argument below.
                pending.Add("state", new WrpBarsRequest { Bars = bars, BarsCallback = (b, e, m) => error = e });

                var day = new DateTime(2025, 3, 12);
                // Items arrive newest first. The newest opens at 14, above its high of 12, and is
                // skipped. The middle one closes at 8, below its low of 9, so its low widens to 8.
                // The oldest closes at 13, above its high of 12, so its high widens to 13.
                h.Adapter.UpdateHistoricalOhlcData(HistoryType.Daily, new List<DS_HistoryOHLCResultItem>
                {
                    new DS_HistoryOHLCResultItem { LastTradeTime = day, Open = 14, High = 12, Low = 9, Close = 11, TradedQty = 1 },
                    new DS_HistoryOHLCResultItem { LastTradeTime = day.AddDays(-1), Open = 10, High = 12, Low = 9, Close = 8, TradedQty = 1 },
                    new DS_HistoryOHLCResultItem { LastTradeTime = day.AddDays(-2), Open = 10, High = 12, Low = 9, Close = 13, TradedQty = 1 },
                }, "state");

                Assert.Equal(ErrorCode.NoError, error);
                Assert.Equal(2, bars.Count);
                // Bars are stored oldest first, so the oldest day is bar 0.
                Assert.Equal(day.AddDays(-2), bars.GetTime(0));
                Assert.Equal(13, bars.GetHigh(0));
                Assert.Equal(8, bars.GetLow(1));
            }
        }

        [Fact]
        public void RequestWhileConnectingOrForAnUnmappedInstrument()
        {
            using (var h = new Harness())
            {
                h.WaitFor(ConnectionStatus.ConnectionLost);
                // In the ConnectionLost state a request for an unmapped instrument ends with
                // NoError and no bars.
                var bars = Request(h, Unmapped(), BarsPeriodType.Minute, out var error);
                Assert.Equal(ErrorCode.NoError, error);
                Assert.Equal(0, bars.Count);

                // Forces the Connecting status by hand. The asserts right after RequestBars rely
                // on it answering ConnectionLost with "No Connection" before it returns, here with
                // a null progress.
                h.Connection.ConnectionStatusCallback(ConnectionStatus.Connecting, ConnectionStatus.Connecting, ErrorCode.NoError, string.Empty);
                string message = null;
                h.Adapter.RequestBars(bars, (b, e, m) => { error = e; message = m; }, null);
                Assert.Equal(ErrorCode.ConnectionLost, error);
                Assert.Equal("No Connection", message);
            }
        }
    }
}
