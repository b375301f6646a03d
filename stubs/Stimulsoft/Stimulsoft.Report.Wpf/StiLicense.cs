// Stand-in for the Stimulsoft licensing types (Stimulsoft.Base: StiLicense, StiLicenseKey, StiProductIdent,
// StiVersion). This stand-in reads no licence key: StiLicenseKey.Get gives null for every key, so no key
// is ever valid and every report renders unlicensed, with its watermark line.
using System.IO;

namespace Stimulsoft.Base
{
    public static class StiLicense
    {
        /// <summary>The key last set; it is kept, and never makes a report licensed.</summary>
        public static string? Key { get; set; }
    }

    public static class StiVersion
    {
        /// <summary>When this engine was built.</summary>
        public static DateTime Created { get; } = File.GetLastWriteTimeUtc(typeof(StiVersion).Assembly.Location);
    }
}

namespace Stimulsoft.Base.Licenses
{
    public enum StiProductIdent
    {
        ReportsDotNet,
        ReportsFramework,
    }

    public class StiLicenseProduct
    {
        public DateTime ExpirationDate { get; init; }
        public StiProductIdent Ident { get; init; }
    }

    public class StiLicenseKey
    {
        public IReadOnlyList<StiLicenseProduct>? Products { get; init; }
        public string? Signature { get; init; }

        /// <summary>The stand-in can read no key, so there is never a licence to return.</summary>
        public static StiLicenseKey? Get(string key) => null;
    }
}
