/*
 * Runs the open-interest indicator over minute bars filled from the feed data and over live bars,
 * then checks its per-input caching on a host indicator and its price-marker text. A separate test
 * checks the DateTime rounding helpers on whole hours.
 */
using System;
using System.Globalization;
using Helpers;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.NinjaScript.Indicators;
using Xunit;

namespace CynoLin.Tests
{
    public class IndicatorTests
    {
        [Fact]
        public void IndicatorShowsHistoricalAndLiveOpenInterest()
        {
            using (var h = new Harness())
            {
                var instrument = h.Continue(h.OpenSettings(), "FUTIDX_NIFTY_MAR")[0];
                var bars = MarketDataTests.Request(h, instrument, BarsPeriodType.Minute, out _);
                // The first minute bar holds the 09:15:05 and 09:15:40 ticks, so the cache keeps
                // the later open interest, 1100, not 1000.
                Assert.Equal(1100, OpenInterestCache.Get(bars, bars.GetTime(0)));

                var indicator = new NimbleOpenInterestIndicator();
                indicator.Run(bars);
                // The last bar has no open interest, so the one before carries over.
                Assert.Equal(new double[] { 1100, 1100, 1200, 1200 }, new[] { indicator.GetValue(0), indicator.GetValue(1), indicator.GetValue(2), indicator.GetValue(3) });

                // Open interest travels in the Volume field; the live update overwrites the value
                // of the newest bar, index 3.
                indicator.Update(new MarketDataEventArgs { MarketDataType = MarketDataType.OpenInterest, Volume = 1500 });
                Assert.Equal(1500, indicator.GetValue(3));

                // Live bars with no history: the first has no previous value, a later one carries it.
                var live = new Bars(instrument, bars.BarsPeriod, bars.FromDate, bars.ToDate);
                var liveIndicator = new NimbleOpenInterestIndicator();
                liveIndicator.Run(live);
                live.Add(1, 1, 1, 1, bars.ToDate, 1, 1, 1);
                liveIndicator.UpdateBars();
                Assert.Equal(0, liveIndicator.GetValue(0));
                liveIndicator.Update(new MarketDataEventArgs { MarketDataType = MarketDataType.OpenInterest, Volume = 1500 });
                live.Add(1, 1, 1, 1, bars.ToDate.AddMinutes(1), 1, 1, 1);
                liveIndicator.UpdateBars();
                Assert.Equal(1500, liveIndicator.GetValue(1));

                var host = new Indicator();
                // The host hands back one cached instance per input: the same input gives the same
                // object, and a different input gives a new one.
                Assert.Same(host.NimbleOpenInterestIndicator(indicator), host.NimbleOpenInterestIndicator(indicator));
                Assert.NotSame(host.NimbleOpenInterestIndicator(indicator), host.NimbleOpenInterestIndicator(new Indicator()));

                // Compared with current-culture N0 text so the check holds in any culture: 1234.6
                // rounds to 1235, shown with that culture's group separator.
                Assert.Equal(1235.ToString("N0", CultureInfo.CurrentCulture), indicator.FormatPriceMarker(1234.6));
            }
        }

        [Fact]
        public void DateRounding()
        {
            var time = new DateTime(2025, 3, 10, 7, 30, 0, DateTimeKind.Utc);
            var hour = TimeSpan.FromHours(1);
            Assert.Equal(new DateTime(2025, 3, 10, 8, 0, 0), time.RoundUp(hour));
            // DateTime equality compares ticks and ignores Kind, so Kind needs its own check;
            // rounding keeps Utc.
            Assert.Equal(DateTimeKind.Utc, time.RoundUp(hour).Kind);
            // 08:00 is already on the hour, so RoundUp leaves it unchanged.
            Assert.Equal(new DateTime(2025, 3, 10, 8, 0, 0), time.AddMinutes(30).RoundUp(hour));
            Assert.Equal(new DateTime(2025, 3, 10, 7, 0, 0), time.AddMinutes(29).RoundDown(hour));
            // Exactly half rounds down.
            Assert.Equal(new DateTime(2025, 3, 10, 7, 0, 0), time.RoundToNearest(hour));
            // 07:31 is past the half hour, so it goes up to 08:00.
            Assert.Equal(new DateTime(2025, 3, 10, 8, 0, 0), time.AddMinutes(1).RoundToNearest(hour));
        }
    }
}
