/*
 * Saves a byte array to a file the user picks. The dialog runs on the UI thread, and the bytes are
 * written asynchronously after it closes. The result reports Canceled, Saved with the path, or
 * Failed with the path and the error message.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Cards.Services.Files;
using Microsoft.Win32;

namespace DorriRio.Services
{
    /// <summary>Asks where to save with the Windows save dialog, then writes the bytes there.</summary>
    public class WpfFileSaveService : IFileSaveService
    {
        public async Task<FileSaveResult> SaveAsync(string suggestedFileName, string contentType, byte[] content, CancellationToken ct = default)
        {
            // The dialog is created and shown through the dispatcher; its result is the chosen
            // path, or null when the user cancels.
            var path = await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var extension = Path.GetExtension(suggestedFileName);
                var dialog = new SaveFileDialog
                {
                    FileName = suggestedFileName,
                    Filter = string.IsNullOrEmpty(extension)
                        ? "All files (*.*)|*.*"
                        : $"{contentType} (*{extension})|*{extension}|All files (*.*)|*.*"
                };
                return dialog.ShowDialog(Application.Current.MainWindow) == true ? dialog.FileName : null;
            });
            if (path == null) return FileSaveResult.Canceled;

            try
            {
                await File.WriteAllBytesAsync(path, content, ct);
                return new FileSaveResult(FileSaveStatus.Saved, path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return new FileSaveResult(FileSaveStatus.Failed, path, ex.Message);
            }
        }
    }
}
