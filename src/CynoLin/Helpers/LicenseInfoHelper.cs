/*
 * Masks an id to its first and last four characters around "-XXXX-"; an id shorter than four
 * characters throws.
 */
namespace CynoLin.Helpers
{
  public static class LicenseInfoHelper
  {
    public static string GetHiddenAppId(string id)
    {
      var first = id.Substring(0, 4);
      var last = id.Substring(id.Length - 4);
      return first + "-XXXX-" + last;
    }
  }
}
