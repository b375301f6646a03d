/*
 * Lets a DynamicQueryParameters<T> run itself. Every extension method casts the query's Context to
 * BaseHttpService2 and forwards to that service's DynamicQuery or DynamicQueryPartial. When
 * Context is anything else, including null, it throws instead. QueryService is where such queries
 * usually start: its Query<T> builds the parameters with the service itself as Context, so
 * Query<T>() followed by Execute() comes back to the same service. QueryService also exposes the
 * current user and that user's department filters through the locator.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;
using Calteto.Tools;
using System.Net.Http;
using System.Text.Json;
using AggregateException = System.AggregateException;

namespace Cards.Services;

public static class QueryServiceEx
{
    /// <summary>
    /// Returns the service's list unchanged. The overloads that take a URL forward it as well, and
    /// the two-type overloads read rows as TRES instead of T.
    /// </summary>
    public static async Task<IList<T>> Execute<T>(this DynamicQueryParameters<T> q)
    {
        var s = q.Context as BaseHttpService2;
        if (s != null)
            return await s.DynamicQuery<T>(q);
        throw new Exception("DynamicQueryParameters Execute Extension must have Context set to BaseHttp2Service");

    }

    public static async Task<IList<T>> Execute<T>(this DynamicQueryParameters<T> q, string URL)
    {
        var s = q.Context as BaseHttpService2;
        if (s != null)
            return await s.DynamicQuery<T>(q, URL);
        throw new Exception("DynamicQueryParameters Execute Extension must have Context set to BaseHttp2Service");

    }

    public static async Task<IList<TRES>> Execute<T,TRES>(this DynamicQueryParameters<T> q, string URL)
    {
        var s = q.Context as BaseHttpService2;
        if (s != null)
            return await s.DynamicQuery<T,TRES>(q, URL);
        throw new Exception("DynamicQueryParameters Execute Extension must have Context set to BaseHttp2Service");

    }

    /// <summary>
    /// Same as Execute&lt;T,TRES&gt;(q, URL) except that it passes false as the third argument of
    /// DynamicQuery.
    /// </summary>
    public static async Task<IList<TRES>> LooseExecute<T, TRES>(this DynamicQueryParameters<T> q, string URL)
    {
        var s = q.Context as BaseHttpService2;
        if (s != null)
            return await s.DynamicQuery<T, TRES>(q, URL, false);
        throw new Exception("DynamicQueryParameters Execute Extension must have Context set to BaseHttp2Service");

    }

    public static async Task<IList<TRES>> Execute<T, TRES>(this DynamicQueryParameters<T> q)
    {
        var s = q.Context as BaseHttpService2;
        if (s != null)
            return await s.DynamicQuery<T, TRES>(q);
        throw new Exception("DynamicQueryParameters Execute Extension must have Context set to BaseHttp2Service");

    }

    /// <summary>
    /// Returns the service's QueryResults object rather than a typed list.
    /// </summary>
    public static async Task<QueryResults> ExecutePartial<T>(this DynamicQueryParameters<T> q)
    {
        var s = q.Context as BaseHttpService2;
        if (s != null)
            return await s.DynamicQueryPartial<T>(q);
        throw new Exception("DynamicQueryParameters Execute Extension must have Context set to BaseHttp2Service");
    }

    /// <summary>
    /// Runs the full query and keeps only the first row. An empty result gives default(T), which is
    /// null for reference types.
    /// </summary>
    public static async Task<T> ExecuteOne<T>(this DynamicQueryParameters<T> q)
    {
        var s = q.Context as BaseHttpService2;
        if (s != null)
            return (await s.DynamicQuery<T>(q)).FirstOrDefault();

        throw new Exception("DynamicQueryParameters Execute Extension must have Context set to BaseHttp2Service");

    }
}

 public abstract class QueryService : BaseHttpService2
{
    public QueryService(ITokenProviderFactory factory, ILocator loc, bool standardscope = true) : base(factory, loc, standardscope) {}

    /// <summary>
    /// The new parameters carry this service as Context, which is the condition every
    /// QueryServiceEx method checks.
    /// </summary>
    public DynamicQueryParameters<T> Query<T>()
    {
        return new DynamicQueryParameters<T>(this);
    }

    /// <summary>
    /// Read from Locator.Current on each access, so it follows whichever user is current at that
    /// moment.
    /// </summary>
    public user User => Locator.Current.CurrentUser();

    public IEnumerable<string> DepartmentFilters => User.DepartmentFilters();

    /// <summary>
    /// Runs a query of this service (see <see cref="QueryServiceEx.Execute{T}(DynamicQueryParameters{T})"/>).
    /// </summary>
    protected Task<IList<T>> Execute<T>(DynamicQueryParameters<T> q) => q.Execute();

}
