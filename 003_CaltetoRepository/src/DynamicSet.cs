/*
 * Wraps a DynamicData change-set stream keyed by string. Each filter, transform or merge returns a
 * new wrapper over the derived stream, and subscribing passes straight through to the wrapped
 * stream.
 */
using DynamicData;
using System;
using System.Reactive.Linq;

namespace Calteto.Repository
{
    public class DynamicSet<T> : IDynamicSet<T>, IObservable<IChangeSet<T, string>>
    {
        IObservable<IChangeSet<T, string>> _observable;

        public DynamicSet(IObservable<IChangeSet<T, string>> obs)
        {
            _observable = obs;
        }

        public IDisposable Subscribe(IObserver<IChangeSet<T, string>> observer)
        {
            return _observable.Subscribe(observer);
        }

        public DynamicSet<K> Transform<K>() where K : class
        {
            // Casts only when T is assignable to K, for example a document type viewed as
            // IDocument; otherwise it returns an empty set.
            if (typeof(K).IsAssignableFrom(typeof(T)))
            {
               return Transform<K>(t => t as K);
            }
            return DynamicSet<K>.Empty();
        }

        public DynamicSet<T> Combine(DynamicSet<T> set)
        {
            var combined = _observable.Merge(set._observable);
            return new DynamicSet<T>(combined);
        }

        /// <summary>
        /// Merging interleaves the change sets of all the streams. With no sets passed, the result
        /// wraps this same stream.
        /// </summary>
        public DynamicSet<T> MergeAll(params DynamicSet<T>[] sets)
        {
            IObservable<IChangeSet<T, string>> combined = this;
            foreach(var set in sets)
            {
                combined = combined.Merge(set);
            }
            return new DynamicSet<T>(combined);
        }

        /// <summary>
        /// Each T shares one static subject that nothing here emits on, so subscribers to Empty
        /// receive no change sets.
        /// </summary>
        private static readonly System.Reactive.Subjects.Subject<IChangeSet<T, string>> _empty = new();
        public static DynamicSet<T> Empty()
        {
            return new DynamicSet<T>(_empty);
        }

        public DynamicSet<T> Filter(Func<T, bool> filter)
        {
            var filter2 = _observable.Filter(filter);

            return new DynamicSet<T>(filter2);
        }

        public DynamicSet<K> Transform<K>(Func<T, K> transformer)
        {
            return new DynamicSet<K>(_observable.Transform(transformer));
        }
    }
}
