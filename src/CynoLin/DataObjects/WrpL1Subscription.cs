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
        /// Callbacks keyed by instrument, ordered by instrument Id; duplicate keys are rejected.
        /// </summary>
        public WrpL1SubscriptionList L1Callbacks = new WrpL1SubscriptionList(); //adapter driver listener
    }
}
