using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Cards.Documents;

/// <summary>
/// A material test report (mill cert) attached to received stock.
///
/// Pieces share reports by reference (inventory.mtrAttachmentIds) instead of
/// each piece holding its own copy.
/// </summary>
[SyncGroup("Inventory", true)]
public class materialTestReport : TDocument
{
    /// <summary>
    /// Fields start empty rather than null, so HeatMatches sees a blank heat as claiming every
    /// heat.
    /// </summary>
    private string _description = string.Empty;
    private string _blobId = string.Empty;
    private string _heatnumber = string.Empty;
    private AttachmentType _attachmentType;

    /// <summary>Human-readable label shown in lists, e.g. "Heat H-1234".</summary>
    public string Description
    {
        get => _description; set => Set(ref _description, value);
    }

    /// <summary>Id of the blob holding the cert's bytes.</summary>
    public string blobId
    {
        get => _blobId; set => Set(ref _blobId, value);
    }

    /// <summary>The heat the cert claims, for matching against a piece's heat.</summary>
    public string heatnumber
    {
        get => _heatnumber; set => Set(ref _heatnumber, value);
    }

    /// <summary>The attachment's type.</summary>
    public AttachmentType AttachmentType
    {
        get => _attachmentType;
        set => Set(ref _attachmentType, value);
    }
}
