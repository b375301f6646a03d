/*
 * Declares a typed clipboard whose paste results are IPaste sequences; IPaste<T> adds typed
 * enumeration over the untyped IPaste, which carries the Cut flag, so PasteLast can return an
 * untyped sequence.
 */
using Cards.Documents;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace Cards.Services
{
    public interface IInternalClipboardService
    {
        void Copy<T>(IEnumerable<T> items);
        void CopyItem<T>(T item);
        void Cut<T>(IEnumerable<T> items);
        IPaste<T> Paste<T>();
        IPaste<T> PasteItem<T>();
        IPaste PasteLast();
        void Clear();
    }

    public interface IPaste: IEnumerable
    {
        bool Cut { get; }
    }

    /// <summary>
    /// The pasted items of one type.
    /// </summary>
    public interface IPaste<T> : IPaste, IEnumerable<T>
    {
    }
}
