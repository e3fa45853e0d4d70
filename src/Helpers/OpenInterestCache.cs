/*
 * Stores integer values by instrument, bar period and bar time in nested dictionaries that are
 * created on demand. Add and Get build the time key the same way, so they meet only when the Bars
 * and the time match. Entries last for the whole process because the store is static.
 */
using VeltaLia.Data;
using System;
using System.Collections.Generic;

namespace Helpers
{
    public static class OpenInterestCache
    {
        private static Dictionary<string, Dictionary<string, Dictionary<string, int>>> _cache
            = new Dictionary<string, Dictionary<string, Dictionary<string, int>>>();

        public static void Add(Bars bars, DateTime dateTime, int value)
        {
            var valueCache = GetValueCache(bars);

            // Minute bars use the short general format, which has no seconds, so all times within
            // one minute share one slot; other period types use the default format.
            var dateKey = bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute
                ? string.Format("{0:g}", dateTime)
                : string.Format("{0}", dateTime);

            // Indexer assignment overwrites any earlier value stored under the same key.
            valueCache[dateKey] = value;
        }

        public static int Get(Bars bars, DateTime dateTime)
        {
            var valueCache = GetValueCache(bars);

            var dateKey = bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute
                ? string.Format("{0:g}", dateTime)
                : string.Format("{0}", dateTime);

            int value;

            if (valueCache.TryGetValue(dateKey, out value))
                return value;

            // A missing key yields 0, which cannot be told apart from a stored 0.
            return 0;
        }

        private static Dictionary<string, int> GetValueCache(Bars bars)
        {
            var instrumentFullName = bars.Instrument.FullName;

            if (!_cache.ContainsKey(instrumentFullName))
                _cache.Add(instrumentFullName, new Dictionary<string, Dictionary<string, int>>());

            var perInstrument = _cache[instrumentFullName];

            var barsPeriodName = string.Format("{0}-{1}", bars.BarsPeriod.BarsPeriodType, bars.BarsPeriod.Value);

            if (!perInstrument.ContainsKey(barsPeriodName))
                perInstrument.Add(barsPeriodName, new Dictionary<string, int>());

            return perInstrument[barsPeriodName];
        }
    }
}
