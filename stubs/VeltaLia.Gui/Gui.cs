// Part of the stand-in for the VeltaLia platform (the host program), which is not rebuilt here.
// The platform's window base and the chart indicator base, with a small driver for the latter.
// Only NTWindow and the AddPlot signature name WPF types: WPF does not load outside Windows.
using System;
using System.Globalization;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.NinjaScript;

namespace VeltaLia.Gui.Tools
{
    public class NTWindow : System.Windows.Window
    {
        public string Caption { get; set; }
    }
}

namespace VeltaLia.Gui.Chart
{
    public enum ScaleJustification
    {
        Left, Right, Overlay
    }
}

namespace VeltaLia.Gui.NinjaScript
{
    // An indicator is itself a series of its plotted values, so it can be another one's input.
    public class IndicatorRenderBase : ISeries<double>
    {
        public IndicatorRenderBase()
        {
            Value = new Series<double>(() => CurrentBar);
            Time = new Series<DateTime>(() => CurrentBar, index => Bars.GetTime(index));
            Input = new Series<double>(() => CurrentBar, index => Bars.GetClose(index));
        }

        public string Description { get; set; }

        public string Name { get; set; }

        public Calculate Calculate { get; set; }

        public bool IsOverlay { get; set; }

        public bool DisplayInDataBox { get; set; }

        public bool DrawOnPricePanel { get; set; }

        public bool DrawHorizontalGridLines { get; set; }

        public bool DrawVerticalGridLines { get; set; }

        public bool PaintPriceMarkers { get; set; }

        public ScaleJustification ScaleJustification { get; set; }

        public bool IsSuspendedWhileInactive { get; set; }

        public State State { get; protected set; }

        public Bars Bars { get; private set; }

        public int CurrentBar { get; private set; } = -1;

        public Series<double> Value { get; }

        public ISeries<DateTime> Time { get; }

        public ISeries<double> Input { get; private set; }

        public double this[int barsAgo] => Value[barsAgo];

        public bool EqualsInput(ISeries<double> input)
        {
            return ReferenceEquals(Input, input);
        }

        public virtual string FormatPriceMarker(double price)
        {
            return price.ToString(CultureInfo.CurrentCulture);
        }

        // Runs OnBarUpdate once per bar (oldest first) in State.Historical, then moves to
        // State.Realtime. OnStateChange is not called.
        public void Run(Bars bars)
        {
            Bars = bars;
            CurrentBar = -1;
            Value.Clear();
            State = State.Historical;
            UpdateBars();
            State = State.Realtime;
        }

        // Runs OnBarUpdate for each bar added to Bars since the last one, as live bars arrive.
        public void UpdateBars()
        {
            for (var i = CurrentBar + 1; i < Bars.Count; i++)
            {
                CurrentBar = i;
                Value.Grow(i + 1);
                OnBarUpdate();
            }
        }

        public void Update(MarketDataEventArgs marketDataUpdate)
        {
            OnMarketData(marketDataUpdate);
        }

        // The plotted value of a bar by absolute index, 0 being the first bar.
        public double GetValue(int barIndex)
        {
            return Value.GetValueAt(barIndex);
        }

        protected void AddPlot(System.Windows.Media.Brush brush, string name)
        {
        }

        protected void ClearOutputWindow()
        {
        }

        protected T CacheIndicator<T>(T indicator, ISeries<double> input, ref T[] cache) where T : IndicatorRenderBase
        {
            indicator.Input = input;
            var length = cache == null ? 0 : cache.Length;
            Array.Resize(ref cache, length + 1);
            cache[length] = indicator;
            return indicator;
        }

        protected virtual void OnStateChange()
        {
        }

        protected virtual void OnBarUpdate()
        {
        }

        protected virtual void OnMarketData(MarketDataEventArgs marketDataUpdate)
        {
        }
    }
}
