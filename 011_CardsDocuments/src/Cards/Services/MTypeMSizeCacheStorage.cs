using Calteto.Repository;
using Cards.Documents;
using System.Collections.Generic;
using System;

namespace Cards.Services;

/// <summary>
/// Serializable catalog snapshot. Stamp and CompanyId are not required, so either may be null.
/// </summary>
public class MTypeCacheStorage
{
    public required DateTime TimeStamp { get; init; }
    public required List<mtype> MTypes { get; init; }
    public required List<msize> Msizes { get; init; }
    /// <summary>
    /// Fingerprint of the catalog contents this snapshot was built from.
    /// </summary>
    public CatalogStamp? Stamp { get; init; }
    /// <summary>
    /// Company the snapshot belongs to.
    /// </summary>
    public string? CompanyId { get; init; }

    // Withers return a copy with the stamp or the company replaced.
    public MTypeCacheStorage WithStamp(CatalogStamp stamp) =>
        new() { TimeStamp = TimeStamp, MTypes = MTypes, Msizes = Msizes, Stamp = stamp, CompanyId = CompanyId };
    /// <summary>
    /// The copy reuses the same MTypes and Msizes list objects, so a change to a list shows in both
    /// snapshots.
    /// </summary>
    public MTypeCacheStorage WithCompany(string companyId) =>
        new() { TimeStamp = TimeStamp, MTypes = MTypes, Msizes = Msizes, Stamp = Stamp, CompanyId = companyId };
}

/// <summary>
/// Fingerprint of a catalog snapshot: the fetch time in UTC, the type and size
/// counts, and the latest document timestamp in Unix seconds.
/// </summary>
public sealed record CatalogStamp(
    DateTime FetchedAtUtc,
    int TypeCount,
    int SizeCount,
    long MaxUnixTimestamp)
{
    /// <summary>
    /// An Unspecified time is taken as UTC without shifting, and a Local time is converted. For
    /// example, 10:00 Unspecified stays 10:00 UTC, while 10:00 Local at UTC+2 becomes 08:00 UTC.
    /// </summary>
    public static CatalogStamp From(MTypeCacheStorage snapshot, DateTime fetchedAtUtc)
        => new(
            fetchedAtUtc.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(fetchedAtUtc, DateTimeKind.Utc)
                : fetchedAtUtc.ToUniversalTime(),
            snapshot.MTypes.Count,
            snapshot.Msizes.Count,
            MaxUnix(snapshot));

    /// <summary>
    /// Returns 0 when both lists are null or empty, or when no document has a timestamp set.
    /// </summary>
    static long MaxUnix(MTypeCacheStorage snapshot)
    {
        long max = 0;
        Consider(snapshot.MTypes);
        Consider(snapshot.Msizes);
        return max;

        // Takes IEnumerable<IDocument>, so mtype and msize lists pass in only because both types
        // implement IDocument.
        void Consider(IEnumerable<IDocument> docs)
        {
            if (docs is null) return;
            foreach (var doc in docs)
            {
                if (doc is null) continue;
                var ts = doc.timestamp;
                // A default (unset) timestamp is skipped rather than counted.
                if (ts == default) continue;
                // Same rule as From: an Unspecified time is read as UTC, not local.
                if(ts.Kind == DateTimeKind.Unspecified)
                {
                    ts = DateTime.SpecifyKind(ts, DateTimeKind.Utc);
                }
                // Whole seconds only. For example, 1970-01-01 00:01:00.900 UTC gives 60.
                var u = new DateTimeOffset(ts.ToUniversalTime()).ToUnixTimeSeconds();
                if (u > max) max = u;
            }
        }
    }
}
