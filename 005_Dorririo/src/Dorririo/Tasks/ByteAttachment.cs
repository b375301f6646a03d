/*
 * Pairs raw attachment bytes with an optional, nullable attachment type.
 */
using Cards.Documents;

namespace DorriRio.Tasks;

/// <summary>
/// Record equality compares the byte array by reference, not contents.
/// </summary>
public record ByteAttachment
(byte[] data, AttachmentType? type);
