/*
 * Turns loaded bids, award records and users into recap rows with resolved customer and estimator
 * names. Build looks up each award's bid among both bids and awardBids, so the bid ids that
 * MissingAwardBidIds reports can be linked only if they arrive through awardBids. Estimator and
 * Customer pick display values through fallback chains that end in the placeholder labels.
 */
using Cards.Documents;

namespace Dorririo.UI.Bids.Recap;

public static class BidRecapRowBuilder
{
    public const string UnassignedLabel = "Unassigned";
    public const string NoCustomerLabel = "No customer";

    /// <summary>
    /// Ids are compared ordinally, so case matters. Blank award bid ids are skipped, and a repeated
    /// id is returned once.
    /// </summary>
    public static IReadOnlyList<string> MissingAwardBidIds(
        IEnumerable<bid> bids,
        IEnumerable<jobExtra> awards)
    {
        HashSet<string> loaded = bids
            .Select(b => b.Id)
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .ToHashSet(StringComparer.Ordinal);
        return awards
            .Select(a => a.BidId)
            .Where(id => !string.IsNullOrWhiteSpace(id) && !loaded.Contains(id))
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    public static BidRecapData Build(
        DateTime from,
        DateTime to,
        IEnumerable<bid> bids,
        IEnumerable<jobExtra> awards,
        IEnumerable<bid> awardBids,
        IEnumerable<UserLink> users)
    {
        // The first display name for each user id wins. Users with a blank id or a blank name are
        // ignored.
        Dictionary<string, string> userNames = new(StringComparer.Ordinal);
        foreach (UserLink user in users)
        {
            if (!string.IsNullOrWhiteSpace(user?.Id) && !string.IsNullOrWhiteSpace(user.DisplayName))
                userNames.TryAdd(user.Id, user.DisplayName.Trim());
        }

        var bidList = bids.Where(b => b is not null).ToList();
        Dictionary<string, bid> byId = new(StringComparer.Ordinal);
        // A bid in bids wins over one in awardBids with the same id, because TryAdd keeps the
        // first entry.
        foreach (bid entity in bidList.Concat(awardBids.Where(b => b is not null)))
        {
            if (!string.IsNullOrWhiteSpace(entity.Id))
                byId.TryAdd(entity.Id, entity);
        }

        var bidRows = bidList
            .Select(b =>
            {
                (string estId, string estName) = Estimator(b.estimator, null, userNames);
                (string custId, string custName) = Customer(b.customer);
                return new BidRecapBid(
                    b.Id ?? "", b.number ?? "", b.name ?? "", custId, custName, estId, estName,
                    b.date, b.grandtotal, b.Status);
            })
            .ToList();

        var awardRows = awards
            .Where(a => a is not null)
            .Select(a =>
            {
                // An award with a blank or unknown BidId has no linked bid, so its customer
                // becomes NoCustomerLabel and its name comes from Scope.
                bid? linked = !string.IsNullOrWhiteSpace(a.BidId) && byId.TryGetValue(a.BidId, out var b)
                    ? b
                    : null;
                (string estId, string estName) = Estimator(a.estimator, linked?.estimator, userNames);
                (string custId, string custName) = Customer(linked?.customer);
                return new BidRecapAward(
                    a.Id ?? "", a.BidId, FirstText(a.BidNo, linked?.number),
                    FirstText(linked?.name, a.Scope),
                    custId, custName, estId, estName,
                    a.DateCreated, a.Price, a.jobno ?? "");
            })
            .ToList();

        return new BidRecapData(from, to, bidRows, awardRows);
    }

    /// <summary>
    /// primary is used only when its Id is non-blank; otherwise fallback is taken even if its Id is
    /// also blank. The name comes from userNames, then the owner's DisplayName, then the id itself.
    /// </summary>
    public static (string Id, string Name) Estimator(
        UserLink? primary,
        UserLink? fallback,
        IReadOnlyDictionary<string, string> userNames)
    {
        UserLink? owner = !string.IsNullOrWhiteSpace(primary?.Id) ? primary : fallback;
        string id = owner?.Id?.Trim() ?? "";
        if (id.Length == 0) return ("", UnassignedLabel);
        if (userNames.TryGetValue(id, out string? name)) return (id, name);
        return (id, FirstText(owner?.DisplayName, id));
    }

    /// <summary>
    /// The key is the trimmed Id. Without an Id, a synthetic key groups customers by upper-cased
    /// name, so Name " north " gives key "name:NORTH" and name "north".
    /// </summary>
    public static (string Id, string Name) Customer(businessRecord? customer)
    {
        if (customer is null) return ("", NoCustomerLabel);
        string name = FirstText(customer.Name, customer.Nickname);
        if (!string.IsNullOrWhiteSpace(customer.Id))
            return (customer.Id.Trim(), name.Length == 0 ? customer.Id.Trim() : name);
        return name.Length == 0 ? ("", NoCustomerLabel) : ("name:" + name.ToUpperInvariant(), name);
    }

    /// <summary>
    /// Returns the first non-blank value, trimmed, or an empty string when every value is null or
    /// blank.
    /// </summary>
    private static string FirstText(params string?[] values) =>
        values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v))?.Trim() ?? "";
}
