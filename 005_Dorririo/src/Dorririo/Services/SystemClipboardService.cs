/*
 * Forwards each clipboard call unchanged to WPF's static Clipboard, so callers depend on an
 * interface. Only SetText and GetText adjust values.
 */
using System.Windows;
using Calteto.Repository;

namespace DorriRio.Services
{
    /// <summary>The Windows clipboard, through WPF's Clipboard.</summary>
    public class SystemClipboardService : ISystemClipboardService
    {
        /// <summary>
        /// A null text is written as an empty string.
        /// </summary>
        public void SetText(string text) => Clipboard.SetText(text ?? string.Empty);

        /// <summary>
        /// Returns null rather than an empty string when the clipboard holds no text.
        /// </summary>
        public string? GetText() => Clipboard.ContainsText() ? Clipboard.GetText() : null;

        public void SetData(string format, object data) => Clipboard.SetData(format, data);

        public void Clear() => Clipboard.Clear();

        public bool ContainsImage() => Clipboard.ContainsImage();

        public bool ContainsData(string format) => Clipboard.ContainsData(format);

        public bool ContainsText() => Clipboard.ContainsText();

        public void Flush() => Clipboard.Flush();

        public object GetData(string format) => Clipboard.GetData(format);
    }
}
