// Part of the stand-in for the VeltaLia platform (the host program), which is not rebuilt here.
// Global settings and the one platform text the adapter reads.
using System;
using System.Globalization;

namespace VeltaLia.Core
{
    public static class Globals
    {
        public static readonly DateTime MaxDate = new DateTime(2099, 12, 1);

        public static GeneralOptions GeneralOptions { get; } = new GeneralOptions();

        public static DateTime ToApplicationTime(DateTime time)
        {
            return time;
        }
    }

    public class GeneralOptions
    {
        public CultureInfo CurrentCulture => CultureInfo.CurrentCulture;
    }
}

namespace VeltaLia
{
    public static class Resource
    {
        // {0} instrument, {1} from date, {2} to date.
        public static string AdapterHistoricalLoadingMessage => "Loading {0} data from {1} to {2} ...";
    }
}
