/*
 * Keeps the level-one market data callbacks for each instrument, sorted by instrument Id through
 * the comparer, so lookups and enumeration follow Id order.
 */
using VeltaLia.Cbi;
using VeltaLia.Data;
using System;
using System.Collections.Generic;

namespace CynoLin.DataObjects
{
    public class WrpL1SubscriptionList : SortedList<Instrument, Action<MarketDataType, double, long, DateTime, long>>
    {
        public WrpL1SubscriptionList() : base(new WrpL1SubscriptionListComparer()) { }
        public WrpL1SubscriptionList(WrpL1SubscriptionList values) : base(values, new WrpL1SubscriptionListComparer()) { }
    }
}
