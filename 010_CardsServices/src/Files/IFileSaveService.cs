using System.Threading;
using System.Threading.Tasks;

namespace Cards.Services.Files;

/// <summary>Saves a file to a location the user chose. Implemented per client.</summary>
public interface IFileSaveService
{
    /// <summary>Prompts the user to pick a save location and writes the file there.</summary>
    /// <param name="suggestedFileName">The default file name shown in the prompt; the user may change it.</param>
    /// <param name="content">The raw bytes to write.</param>
    /// <param name="contentType">The MIME type, eg "application/pdf".</param>
    Task<FileSaveResult> SaveAsync(string suggestedFileName, string contentType, byte[] content, CancellationToken ct = default);
}
