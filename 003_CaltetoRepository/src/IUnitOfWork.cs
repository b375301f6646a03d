/*
 * Declares the type-agnostic contract for a unit of work over one document type. Callers can
 * track, query, delete and save items, or subscribe to them, without knowing that type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calteto.Data;
using Calteto.Documents;

namespace Calteto.Repository
{
  public interface IUnitOfWork : IHaveLocator
  {
    Type DocumentType { get; }
    void Clear();
    void AcceptChanges();

    void ClearCache();
    bool HasChanges();
    IEnumerable<DocumentChange> Changes();

    Task SaveChanges();
    /// <summary>
    /// Takes a non-generic sequence so callers holding only this interface can save a subset.
    /// UnitOfWork&lt;T&gt; keeps just the entries of its own type.
    /// </summary>
    Task SaveChanges(System.Collections.IEnumerable items);
    IDocument? StoreItemETag(object item);
    object? StoreItem(object item);
    object? StoreNewItem(object item);
    IEnumerable<IDocument> Items();
    IDocument? Item(string? id);
    void Delete(object item);

    DynamicSet<T>? Connect<T>() where T : class;
    DynamicSet<T>? CacheConnect<T>() where T : class;
    DynamicSet<object>? DynamicCacheConnect();
    void ClearUnnecessary();
  }

}
