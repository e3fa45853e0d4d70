/*
 * Plots open interest in its own panel. Historical bars read their values from OpenInterestCache
 * by bar time. Live open-interest ticks write straight into the current bar. A zero value counts
 * as absent and is filled from the previous bar. The generated section below lets other scripts
 * get a shared instance for each input series.
 */
#region Using declarations

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.NinjaScript;
using System.Windows.Media;

#endregion //Using declarations

namespace VeltaLia.NinjaScript.Indicators
{
    public class NimbleOpenInterestIndicator : Indicator
    {
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = @"Adds Open Interst to chart.";
                Name = "NimbleOpenInterestIndicator";
                // With OnEachTick, OnBarUpdate runs on each live tick, so the carry-forward check
                // repeats until a real value arrives.
                Calculate = Calculate.OnEachTick;
                IsOverlay = false;
                DisplayInDataBox = true;
                DrawOnPricePanel = true;
                DrawHorizontalGridLines = true;
                DrawVerticalGridLines = true;
                PaintPriceMarkers = true;
                ScaleJustification = ScaleJustification.Right;
                IsSuspendedWhileInactive = true;
                AddPlot(Brushes.Orange, "Open Interest");
            }
            else if (State == State.Historical)
            {
                ClearOutputWindow();
            }
        }

        protected override void OnMarketData(MarketDataEventArgs marketDataUpdate)
        {
            if (marketDataUpdate.MarketDataType == MarketDataType.OpenInterest)
            {
                // For this update type, Volume carries the open-interest figure, and it overwrites
                // the current bar's plot value.
                Value[0] = marketDataUpdate.Volume;
            }
        }

        protected override void OnBarUpdate()
        {
            if (State == State.Historical)
            {
                double openInterest = Helpers.OpenInterestCache.Get(Bars, Time[0]);
                // A cache miss returns 0, so the previous bar's value is reused; the first bar has
                // no previous bar and keeps 0.
                if (openInterest == 0 && CurrentBar > 0) openInterest = Value[1];
                Value[0] = openInterest;
            }
            else
            {
                // A new live bar starts at 0 until an open-interest tick arrives, so the previous
                // value is carried forward meanwhile; the first bar has none and keeps 0.
                if (Value[0] == 0 && CurrentBar > 0)
                    Value[0] = Value[1];
            }
        }

        public override string FormatPriceMarker(double price)
        {
            // N0 shows the axis marker as a whole number with group separators.
            return price.ToString("N0");
        }
    }
}

#region NinjaScript generated code. Neither change nor remove.

namespace VeltaLia.NinjaScript.Indicators
{
    public class Indicator : VeltaLia.Gui.NinjaScript.IndicatorRenderBase
    {
        private NimbleOpenInterestIndicator[] cacheNimbleOpenInterestIndicator;
        public NimbleOpenInterestIndicator NimbleOpenInterestIndicator()
        {
            return NimbleOpenInterestIndicator(Input);
        }

        public NimbleOpenInterestIndicator NimbleOpenInterestIndicator(ISeries<double> input)
        {
            // Returns an existing instance whose input matches; otherwise CacheIndicator creates
            // one and stores it in the array passed by reference.
            if (cacheNimbleOpenInterestIndicator != null)
                for (int idx = 0; idx < cacheNimbleOpenInterestIndicator.Length; idx++)
                    if (cacheNimbleOpenInterestIndicator[idx] != null && cacheNimbleOpenInterestIndicator[idx].EqualsInput(input))
                        return cacheNimbleOpenInterestIndicator[idx];
            return CacheIndicator<NimbleOpenInterestIndicator>(new NimbleOpenInterestIndicator(), input, ref cacheNimbleOpenInterestIndicator);
        }
    }
}

#endregion
