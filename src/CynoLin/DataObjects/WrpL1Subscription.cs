using VeltaLia.Cbi;
using VeltaLia.Data;
using System;
using System.Collections.Generic;

namespace CynoLin.DataObjects
{
    internal class WrpL1Subscription
    {
        public Instrument Instrument { get; set; }
        /// <summary>
        /// Callbacks keyed by instrument; SortedList needs Instrument to be comparable and rejects
        /// duplicate keys.
        /// </summary>
        public SortedList<Instrument, Action<MarketDataType, double, long, DateTime, long>> L1Callbacks = new SortedList<Instrument, Action<MarketDataType, double, long, DateTime, long>>(); //adapter driver listener
    }
}
