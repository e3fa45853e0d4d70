/*
 * Holds one price record: open, high, low and close prices, volume and timestamp, each freely
 * settable.
 */
using System;

namespace CynoLin.DataClient
{
    internal class Record
    {
        public Record() { }

        public double Open { get; set; }

        public double High { get; set; }

        public double Low { get; set; }

        public double Close { get; set; }

        public long Volume { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
