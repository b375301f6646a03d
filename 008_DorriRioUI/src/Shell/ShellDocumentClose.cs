using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;

namespace Dorririo.UI.Shell
{
    /// <summary>Shared close/dismiss policy for shell-hosted documents: data documents discard
/// only their own record's repository entries, keeping sibling tabs clean.</summary>
    public static class ShellDocumentClose
    {
        public static bool HasUnsavedChanges(IRepository repository)
        {
            if (repository == null) return false;
            return repository.HasChanges();
        }

        /// <summary>Save and verify the repository is clean afterwards. <paramref name="save"/> is
/// supplied by each card, which owns its own repository.</summary>
        public static async Task<bool> SaveAsync(IRepository repository, Func<Task> save)
        {
            // Nothing to save counts as success, so save is not called.
            if (!HasUnsavedChanges(repository)) return true;

            try
            {
                await save();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Shell save failed: " + ex.Message);
                return false;
            }

            // Success means the repository is clean afterwards, not just that save didn't throw; a
            // save that leaves changes behind returns false.
            return !HasUnsavedChanges(repository);
        }

        /// <summary>True when this repository has new, deleted, or changed <typeparamref name="T"/> items that the predicate owns.</summary>
        public static bool HasUnsavedChanges<T>(IRepository repository, Func<T, bool> owns) where T : class, IDocument
        {
            if (repository == null) return false;

            return repository.NewItems<T>().Any(owns) ||
                   repository.DeletedItems<T>().Any(owns) ||
                   repository.Items<T>().Any(d => d.HasChanges() && owns(d));
        }

        /// <summary>
        /// Dismiss one data document only: remove repository entries whose ownership matches
        /// <paramref name="owns"/>, evict them from the type cache, leave sibling tabs.
        /// </summary>
        public static void DiscardPending<T>(ILocator locator, IRepository repository, Func<T, bool> owns) where T : class, IDocument
        {
            // Materialised first, because removing entries below would change the collections
            // being enumerated.
            var newItems = repository.NewItems<T>().Where(owns).ToList();
            // Except keeps a new item that also reports changes from being removed twice.
            var mutated = repository.Items<T>().Where(d => d.HasChanges() && owns(d)).Except(newItems).ToList();

            foreach (T entity in newItems.Concat(repository.DeletedItems<T>().Where(owns)).Concat(mutated).ToList())
                repository.Remove(entity);

            if (locator.Current.GetService(typeof(ITypeCache<T>)) is ITypeCache<T> cache)
            {
                // Only evict when the cached entry found by id is the very same instance.
                foreach (var document in newItems.Concat(mutated))
                {
                    // The cache may hold a different instance under the same id, such as another
                    // tab's copy; that one is left alone.
                    if (cache.Find(document.Id) is T cached && ReferenceEquals(cached, document))
                        cache.Delete(cached);
                }
            }
        }

        public static async Task<bool> SaveAsync(Func<bool> hasUnsavedChanges, Func<Task> save)
        {
            // Same contract as the repository overload, but the caller decides what "unsaved"
            // means.
            if (!hasUnsavedChanges()) return true;

            try
            {
                await save();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Shell save failed: " + ex.Message);
                return false;
            }

            return !hasUnsavedChanges();
        }
    }
}
