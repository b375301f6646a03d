/*
 * Asynchronous save, force-save and delete of a document, each returning an HTTP status and
 * document; saves add a saved flag.
 */
using System.Net;

namespace Calteto.Repository
{
    public interface ISaveService
    {
        Task<(HttpStatusCode status, T doc, bool saved)> SaveDocument<T>(T doc);
        Task<(HttpStatusCode status, T doc, bool saved)> ForceSaveDocument<T>(T doc);
        Task<(HttpStatusCode status, T doc)> DeleteDocument<T>(T doc);
    }
}
