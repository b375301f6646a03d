/*
 * Wraps the system clipboard: text, data by format name and an image check, plus clearing and
 * flushing; GetText may return null.
 */
namespace Calteto.Repository
{
    public interface ISystemClipboardService
    {
        void SetText(string text);
        string? GetText();
        void SetData(string format, object data);
        void Clear();
        bool ContainsImage();
        bool ContainsData(string format);
        bool ContainsText();
        void Flush();
        object GetData(string format);
    }
}
