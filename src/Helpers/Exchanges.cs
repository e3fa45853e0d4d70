/*
 * Names the exchange code strings as constants so callers can compare against them without
 * repeating literals.
 */
namespace Helpers
{
    static class Exchanges
    {
        public const string BFO = "BFO";
        public const string NFO = "NFO";
        public const string MCX = "MCX";
        public const string CDS = "CDS";
        public const string NSE = "NSE";
        public const string NSE_IDX = "NSE_IDX";
    }
}
