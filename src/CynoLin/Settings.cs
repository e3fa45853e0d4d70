/*
 * Fixed vendor and connection constants: branding names, support contacts, the license file name,
 * the data-provider host and port, and the provider value registered with the platform.
 */
using VeltaLia.Cbi;

namespace CynoLin
{
  internal class Settings
  {
    public static readonly Provider REGISTERED_PROVIDER_VALUE = (Provider)1002;
    public const string WEB_SITE = "vendor.example";
    public const string EMAIL = "support@vendor.example";
    public const string VENDOR_NAME = "Sample Vendor";
    public const string VENDOR_LICENCE = "VENDOR_LICENCE_PLACEHOLDER";
    public const string BRAND_NAME = "Sample Vendor CynoLin";
    public const string PRODUCT_NAME = "nimbleStreamNT";
    public const string FUNDAMENTALDATA_NAME = "DEB";
    public const string LICENSE_INFO_FILENAME = "info.lcs";
    public const string DATAPROVIDER_HOST = "stream.vendor.example";
    public const int DATAPROVIDER_PORT = 4525;
    public const string AppName = "CynoLin";
    public const string BrokerName = "beltatix";
  }
}
