/*
 * Orders instruments by their Id alone, so two instruments sharing an Id count as one key.
 */
using System;
using System.Collections.Generic;
using VeltaLia.Data;
using VeltaLia.Cbi;

namespace CynoLin.DataObjects
{
    public class WrpL1SubscriptionListComparer : IComparer<Instrument>
    {
        public int Compare(Instrument x, Instrument y)
        {
            return x.Id.CompareTo(y.Id);
        }
    }
}
