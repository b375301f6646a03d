/*
 * Registers the Stimulsoft license key once per process and reports why it could not, without
 * throwing. TryRegister reads the configured key, inspects it, assigns it to the engine and checks
 * that the key's products cover this build. A lock serialises callers, and after one success a
 * static flag makes later calls return true at once. Any failure or exception gives false with one
 * of the two user messages, so callers can warn and still open reports.
 */
using Cards.Services;
using Stimulsoft.Base;
using Stimulsoft.Base.Licenses;

namespace Cards.Reports;

/// <summary>
/// First-use Stimulsoft activation that never throws. Operators get a repairable report-open message instead of a startup crash.
/// </summary>
public static class StimulsoftRegistration
{
    public const string MissingLicenseUserMessage =
        "The Stimulsoft license is not configured on this installation. Reports will still open, with a watermark. Contact your administrator.";

    public const string InvalidLicenseUserMessage =
        "The Stimulsoft license key on this installation is not valid. Reports will still open, with a watermark. Contact your administrator.";

    /// <summary>
    /// Set only after a successful check, so a failed registration is tried again on the next call.
    /// </summary>
    private static bool _isRegistered;
    private static readonly object Gate = new();

    public static bool TryRegister(out string userMessage)
    {
        lock (Gate)
        {
            if (_isRegistered)
            {
                userMessage = null;
                return true;
            }

            try
            {
                var prepared = StimulsoftLicenseKey.Inspect(ClientAppConfiguration.Get("stimulsoft-license-key"));
                if (prepared.Status != StimulsoftLicenseKeyStatus.Valid || string.IsNullOrEmpty(prepared.Key))
                {
                    // An Invalid status gives the invalid message; any other non-valid status, or
                    // an empty key, gives the missing message.
                    userMessage = prepared.Status == StimulsoftLicenseKeyStatus.Invalid
                        ? InvalidLicenseUserMessage
                        : MissingLicenseUserMessage;
                    return false;
                }

                // The key is assigned to the engine before the coverage check, so it stays set
                // even when that check fails.
                StiLicense.Key = prepared.Key;
                if (!CoversThisBuild(prepared.Key))
                {
                    userMessage = InvalidLicenseUserMessage;
                    return false;
                }

                _isRegistered = true;
                userMessage = null;
                return true;
            }
            catch (Exception)
            {
                userMessage = InvalidLicenseUserMessage;
                return false;
            }
        }
    }

    /// <summary>
    /// Checks whether the key's licensed report products cover this build.
    /// Any failure while reading the key counts as not covered.
    /// </summary>
    private static bool CoversThisBuild(string normalizedKey)
    {
        try
        {
            var license = StiLicenseKey.Get(normalizedKey);
            if (license is null)
            {
                return false;
            }

            // Each product is paired with its expiration date and a flag for whether it is one of
            // the two report product idents. A null product list is passed on as null.
            var products = license.Products?
                .Select(product => new StimulsoftLicensedProduct(
                    product.ExpirationDate,
                    product.Ident is StiProductIdent.ReportsDotNet or StiProductIdent.ReportsFramework))
                .ToArray();

            // The signature presence and the product list are judged against StiVersion.Created by
            // StimulsoftLicenseKey.CoversThisBuild.
            return StimulsoftLicenseKey.CoversThisBuild(license.Signature is not null, products, StiVersion.Created);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
