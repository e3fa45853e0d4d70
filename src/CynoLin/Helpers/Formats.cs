/*
 * Date patterns for expiries, plus the underscore runs that replace spaces, minus signs and
 * ampersands in symbols.
 */
namespace CynoLin.Helpers
{
  internal class Formats
  {
    internal const string DATE = "ddMMMyyyy";
    internal const string SHORT_YEAR = "ddMMMyy";
    internal const string MM_YY = "MM-yy";
    internal const string SpaceReplacePattern = "_";
    internal const string MinusReplacePattern = "__";
    internal const string AmpersandReplacePattern = "___";
  }
}
