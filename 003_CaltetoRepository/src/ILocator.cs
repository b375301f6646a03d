/*
 * Central access point holding the current IServiceProvider and a settable system date that can be
 * cleared; it resolves repositories by key or anew, per-type document caches and keyed instances,
 * and forwards errors given as exceptions or text.
 */
using Microsoft.Extensions.DependencyInjection;
using Calteto.Documents;

namespace Calteto.Repository;

public interface ILocator
{
    IServiceProvider Current { get; set; }
    DateTime SystemDate { get; set; }
    void ClearSystemDate();
    IRepository ExactRepository(string key);
    ITypeCache<T> GetCache<T>() where T : class, IDocument;
    T GetInstance<T>(string key) where T : class;
    IRepository NewRepository();
    IRepository Repository(string key = null);
    Task SendError(Exception ex);
    Task SendErrorAsync(string ex);
    Task SendErrorAsync(Exception ex);
}
