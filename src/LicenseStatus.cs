/*
 * Defines five license states, including a separate Unknown value.
 */
namespace SmartMixDirector
{
    public enum LicenseStatus
    {
        Unactivated,
        Trial,
        Lite,
        Standard,
        Unknown
    }
}
