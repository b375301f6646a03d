namespace Cards.Documents;

public enum AttachmentType
{
    /// <summary>
    /// The values follow declaration order, from 0 to 3.
    /// </summary>
    PDF,
    JPG,
    PNG,
    File
}
