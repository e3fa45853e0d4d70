/*
 * Rounds a DateTime to a multiple of a TimeSpan using tick arithmetic and keeps its Kind; a zero
 * span throws on the modulus.
 */
using System;

namespace Helpers
{
    public static class DateTimeExtensions
    {
        public static DateTime RoundUp(this DateTime dt, TimeSpan d)
        {
            var delta = (dt.Ticks % d.Ticks);
            // With 10:07 and a five-minute span, delta is two minutes, so the result is 10:10;
            // exact multiples stay unchanged.
            var roundTicks = delta != 0 ? d.Ticks - delta : 0;
            return new DateTime(dt.Ticks + roundTicks, dt.Kind);
        }

        public static DateTime RoundDown(this DateTime dt, TimeSpan d)
        {
            var delta = dt.Ticks % d.Ticks;
            return new DateTime(dt.Ticks - delta, dt.Kind);
        }

        public static DateTime RoundToNearest(this DateTime dt, TimeSpan d)
        {
            var delta = dt.Ticks % d.Ticks;
            // The comparison is strict, so an exact halfway remainder rounds down.
            bool roundUp = delta > d.Ticks / 2;
            var offset = roundUp ? d.Ticks : 0;

            return new DateTime(dt.Ticks + offset - delta, dt.Kind);
        }
    }
}
