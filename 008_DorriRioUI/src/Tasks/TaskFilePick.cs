/*
 * Bundles a picked file's name, attachment type and raw bytes in one record.
 */
using Cards.Documents;

namespace Dorririo.UI.Tasks;

public sealed record TaskFilePick(
    string Name,
    AttachmentType Type,
    byte[] Data);
