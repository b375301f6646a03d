/*
 * Stores one document per company that holds the standard requirement rows in an observable
 * collection owned by the document. The document Id is built from the company id. UseCompanyId
 * fills in CompanyId and Id when they are missing, and Pick chooses the document that matches a
 * company from a loaded set. After deserialization, EnsureItems runs so that Items is never left
 * null.
 */
namespace Cards.Documents;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Repository;

[SyncGroup("Jobs", true)]
[CardsAuth("Administrator")]
public class StandardJobRequirements : TDocument
{
    private ObservableDocumentCollection<StandardJobRequirement> _items;
    /// <summary>
    /// Passing this makes the document the owner of the collection it creates.
    /// </summary>
    public StandardJobRequirements() => _items = new(this);

    public ObservableDocumentCollection<StandardJobRequirement> Items { get => _items; set => SetCollection(ref _items, value); }

    /// <summary>Ensures <see cref="Items"/> is available on legacy documents or partial deserialize paths.</summary>
    public void EnsureItems()
    {
        // Replaces the collection only when it is absent, so rows already loaded are kept.
        if (_items is null)
        {
            Items = new(this);
        }
    }

    /// <summary>
    /// The id is the company id plus a fixed suffix, so company "c1" gives "c1-standard-reqs".
    /// </summary>
    public static string DocumentId(string companyId) => $"{companyId}-standard-reqs";

    public void UseCompanyId(string companyId)
    {
        // Fills CompanyId only when it is empty, so an existing company is never overwritten, and
        // an empty argument changes nothing.
        if (string.IsNullOrEmpty(CompanyId) && !string.IsNullOrEmpty(companyId))
        {
            CompanyId = companyId;
        }

        // Runs after the CompanyId step so that a company set just above is used to build the Id.
        // An Id that already exists is kept.
        if (string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(CompanyId))
        {
            Id = DocumentId(CompanyId);
        }
    }

    public static StandardJobRequirements? Pick(IEnumerable<StandardJobRequirements> rows, string? companyId)
    {
        ArgumentNullException.ThrowIfNull(rows);

        // Materializes the input once, so the id search and the fallback do not enumerate a lazy
        // sequence twice.
        var list = rows as IList<StandardJobRequirements> ?? rows.ToList();
        if (!string.IsNullOrEmpty(companyId))
        {
            var id = DocumentId(companyId);
            var match = list.FirstOrDefault(item => item.Id == id);
            if (match is not null)
            {
                return match;
            }
        }

        // With no id match, or no companyId, this returns the first row of whatever company it
        // belongs to, or null when the input is empty.
        return list.FirstOrDefault();
    }

    protected override void InternalOnDeserialized()
    {
        base.InternalOnDeserialized();
        // Runs after the base hook so that a document read without an Items property still has an
        // owned, empty collection.
        EnsureItems();
    }
}
