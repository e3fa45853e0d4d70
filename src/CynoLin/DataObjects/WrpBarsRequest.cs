/*
 * Groups what one bars request carries: the target bars, a callback receiving them with an error
 * code and message, progress, history type and an instrument pair.
 */
using VeltaLia.Cbi;
using VeltaLia.Core;
using VeltaLia.Data;
using System;
using System.Collections.Generic;

namespace CynoLin.DataObjects
{
    internal class WrpBarsRequest
    {
        public IBars Bars { get; set; }
        public Action<IBars, ErrorCode, string> BarsCallback { get; set; }
        public IProgress Progress { get; set; }
        public nimbleStream.DataStream.HistoryType HistoryType { get; set; }
        public KeyValuePair<string, string> Instrument { get; set; }
    }
}
