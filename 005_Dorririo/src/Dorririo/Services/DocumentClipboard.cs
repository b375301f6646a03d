using Calteto.Repository;

namespace DorriRio.Services
{
    /// <summary>
    /// The document clipboard as a service: copies and cuts documents to the Windows clipboard as
    /// JSON and pastes them back (MyClipboard does the work).
    /// </summary>
    public class DocumentClipboard
    {
        public void Copy(IDocument doc) => MyClipboard.Copy(doc);

        public void Cut(IDocument doc) => MyClipboard.Cut(doc);

        public MyClipboard.ClipboardContents Paste() => MyClipboard.Paste();

        public T Paste<T>() where T : class, IDocument => MyClipboard.Paste<T>();
    }
}
