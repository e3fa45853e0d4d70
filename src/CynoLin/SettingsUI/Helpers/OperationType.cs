/*
 * Three operation kinds, with None as the default value 0.
 */
namespace CynoLin.SettingsUI.Helpers
{
    public enum OperationType
    {
        None,

        Register, LicenseTransfer
    }
}
