/*
 * Checks a configured Stimulsoft license key string and decides whether reports run licensed,
 * reporting a problem at most once per process. Inspect normalizes the raw value. It treats an
 * empty value or the example placeholder as Missing and text that is not base64 as Invalid, and
 * otherwise returns the normalized key as Valid. TryWarnOnce uses a process-wide interlocked flag,
 * so only its first caller writes a trace warning and a Raygun breadcrumb, both built by
 * WarningText. CoversThisBuild separately checks a signed product list for a WPF-reports product
 * that expires after the build date.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Mindscape.Raygun4Net;
using Mindscape.Raygun4Net.Breadcrumbs;

namespace Cards.Services;

/// <summary>
/// One licensed product as read by CoversThisBuild: its expiry and whether it includes WPF reports.
/// </summary>
public readonly struct StimulsoftLicensedProduct
{
    public StimulsoftLicensedProduct(DateTime expiration, bool coversWpfReports)
    {
        Expiration = expiration;
        CoversWpfReports = coversWpfReports;
    }

    public DateTime Expiration { get; }
    public bool CoversWpfReports { get; }
}

public readonly struct StimulsoftLicensePreparation
{
    public StimulsoftLicensePreparation(StimulsoftLicenseKeyStatus status, string? key)
    {
        Status = status;
        // The key is kept only for Valid, so Missing and Invalid never carry key text.
        Key = status == StimulsoftLicenseKeyStatus.Valid ? key : null;
    }

    public StimulsoftLicenseKeyStatus Status { get; }
    public string? Key { get; }

    public override string ToString() => Status.ToString();
}

public static class StimulsoftLicenseKey
{
    public const string MissingLicenseUserMessage =
        "The Stimulsoft license is not configured on this installation. Reports will still open, with a watermark. Contact your administrator.";

    public const string InvalidLicenseUserMessage =
        "The Stimulsoft license key on this installation is not valid. Reports will still open, with a watermark. Contact your administrator.";

    /// <summary>
    /// Compared after normalization, so this value with any spacing or letter case counts as
    /// Missing.
    /// </summary>
    public const string ExamplePlaceholder = "<Stimulsoft license key>";
    /// <summary>
    /// 0 until the first failure report claims it, then 1 for the rest of the process; shared
    /// across threads.
    /// </summary>
    private static int _failureReported;

    public static StimulsoftLicensePreparation Inspect(string? raw)
    {
        var normalized = Normalize(raw);
        if (normalized.Length == 0 || IsPlaceholder(normalized))
            return new StimulsoftLicensePreparation(StimulsoftLicenseKeyStatus.Missing, null);

        // This is a format check only: the string must decode as base64, and nothing is verified
        // about its contents.
        if (!IsValidBase64(normalized))
            return new StimulsoftLicensePreparation(StimulsoftLicenseKeyStatus.Invalid, null);

        return new StimulsoftLicensePreparation(StimulsoftLicenseKeyStatus.Valid, normalized);
    }

    /// <summary>True only for the first caller per process.</summary>
    public static bool TryConsumeFailureReport() => Interlocked.Exchange(ref _failureReported, 1) == 0;

    /// <summary>
    /// Trace warning and a non-fatal Raygun breadcrumb, at most once per process.
    /// Emit to the breadcrumb store because the watermark hides every symptom the user can see.
    /// </summary>
    public static bool TryWarnOnce(string userMessage)
    {
        if (!TryConsumeFailureReport())
            return false;

        // The detail carries the environment name and app folder so the log shows where
        // configuration was read.
        var detail = WarningText(
            userMessage,
            DesktopEnvironment.Active.Name,
            AppContext.BaseDirectory);

        // Stays off the errors stream: a bad or missing key is a watermark, not a crash.
        try
        {
            Trace.TraceWarning(detail);
            RaygunBreadcrumbs.Record(new RaygunBreadcrumb { Message = detail, Category = "configuration" });
        }
        catch (Exception recordEx)
        {
            Trace.TraceWarning("Stimulsoft license breadcrumb was not recorded: " + recordEx.Message);
        }

        return true;
    }

    /// <summary>
    /// Any message other than MissingLicenseUserMessage, compared ordinally, is reported as not
    /// valid; only the secrets file's presence is checked, never its contents.
    /// </summary>
    internal static string WarningText(string userMessage, string environmentName, string appFolder)
    {
        var kind = string.Equals(userMessage, MissingLicenseUserMessage, StringComparison.Ordinal)
            ? "missing"
            : "not valid";
        var secretsFile = File.Exists(Path.Combine(appFolder, "appsettings.ReleaseSecrets.json"))
            ? "present"
            : "not found";
        return $"Stimulsoft license {kind}; reports open with a watermark. "
             + $"Configuration key stimulsoft-license-key, "
             + $"environment {environmentName}, "
             + $"appsettings.ReleaseSecrets.json {secretsFile} in the app folder.";
    }

    public static bool CoversThisBuild(bool hasSignature,
        IReadOnlyList<StimulsoftLicensedProduct>? products, DateTime buildCreated)
    {
        // A missing signature or a null list means not covered, and an empty list also yields
        // false.
        if (!hasSignature || products == null)
            return false;

        foreach (var product in products)
        {
            // Expiry must be strictly later than the build time; an expiry equal to buildCreated
            // does not cover it.
            if (product.CoversWpfReports && product.Expiration > buildCreated)
                return true;
        }

        return false;
    }

    /// <summary>Reset the once-per-process flag. Tests only.</summary>
    internal static void ResetFailureReportForTests() => Interlocked.Exchange(ref _failureReported, 0);

    private static string Normalize(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return string.Empty;

        // Unwrap quotes around the whole value so commented quote marks do not join the key.
        var text = StripWrappingQuotes(raw.Trim());
        var builder = new StringBuilder(text.Length);
        foreach (var ch in text)
        {
            // Drops whitespace anywhere in the value and Unicode format characters such as
            // zero-width spaces, so a key that is wrapped over lines or pasted becomes one string.
            if (!char.IsWhiteSpace(ch) && char.GetUnicodeCategory(ch) != UnicodeCategory.Format)
                builder.Append(ch);
        }

        return builder.ToString();
    }

    private static string StripWrappingQuotes(string text)
    {
        while (text.Length >= 2 && IsWrappingQuote(text[0]) && IsWrappingQuote(text[^1]))
            text = text[1..^1].Trim();
        return text;
    }

    private static bool IsWrappingQuote(char ch) => ch is '"' or '\'' or '«' or '»' or '‘' or '’' or '“' or '”';

    private static bool IsPlaceholder(string normalized) =>
        string.Equals(normalized, "<Stimulsoftlicensekey>", StringComparison.OrdinalIgnoreCase);

    private static bool IsValidBase64(string value)
    {
        // Base64 text has a length that is a multiple of 4, so other lengths are rejected before
        // decoding.
        if (value.Length == 0 || value.Length % 4 != 0)
            return false;

        try
        {
            // The decoded bytes are discarded; only a FormatException matters.
            _ = Convert.FromBase64String(value);
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
