/*
 * Whether a license key is missing, invalid, or valid.
 */
namespace Cards.Services
{
    public enum StimulsoftLicenseKeyStatus
    {
        Missing, Invalid, Valid
    }
}
