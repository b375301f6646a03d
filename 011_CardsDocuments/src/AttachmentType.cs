namespace Cards.Documents;

public enum AttachmentType
{
    /// <summary>
    /// The values follow declaration order, from 0 to 3.
    /// </summary>
    PDF,
    JPG,
    PNG,
    File,
    /// <summary>The spellings of the four kinds above that the desktop and web code use.</summary>
    Pdf = PDF,
    Jpeg = JPG,
    Png = PNG,
    Other = File,
    /// <summary>The kinds the desktop's clipboard, signature and preview code adds, from 4 on.</summary>
    Image,
    SierraImage,
    Signature,
    Photo,
    ODSFormat
}
