/*
 * Holds one material's cut data as a sub-document. It records which material and nest the data
 * belongs to, how many pieces are wanted and how many are cut, and the length and raw weight. It
 * also links to a remnant inventory entry and a purchase-order item by string id.
 */
using Calteto.Documents;

namespace Cards.Documents;

/// <summary>
/// Tracks the cut quantities of a stock material and the remnant left over.
/// </summary>
public class CutStatus : SubDocument
{
    string _materialId;
    MaterialType _materialType;
    string _nestId;
    /// <summary>
    /// quan and cutQuan are independent plain ints, and nothing here keeps cutQuan at or below quan
    /// or above zero.
    /// </summary>
    int _quan;
    int _cutQuan;
    string _remnantInventoryId;
    string _poitemId;

    public string MaterialId { get => _materialId; set => Set(ref _materialId, value); }

    public string remnantInventoryId { get => _remnantInventoryId; set => Set(ref _remnantInventoryId, value); }

    public string poitemId { get => _poitemId; set => Set(ref _poitemId, value); }

    int _length;
    public int length { get => _length; set => Set(ref _length , value); }

    decimal _rawWeight;
    public decimal rawWeight { get => _rawWeight; set => Set(ref _rawWeight , value); }

    public MaterialType MaterialType
    { get { return _materialType; }
        set { Set(ref _materialType, value); }
    }

    public string NestId
    {
        get { return _nestId; }
        set { Set(ref _nestId, value); }
    }

    public int quan
    {
        get { return _quan; }
        set { Set(ref _quan, value); }
    }

    public int cutQuan
    {
        get { return _cutQuan; }
        set { Set(ref _cutQuan, value); }
    }
}
