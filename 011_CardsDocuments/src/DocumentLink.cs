/*
 * Compares links by Id alone. Equals matches any IDocument with an equal Id, and the operators and
 * hash code follow it.
 */
using System;
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents
{
    // Base for names on other documents
    public class DocumentLink : SubDocument
    {
        public override bool Equals(object obj)
        {
            if (obj is IDocument t)
                return Id?.Equals(t.Id) ?? false;

                return false;
        }

        public static bool operator ==(DocumentLink x, DocumentLink y) =>
            x is null ? y is null : x.Equals(y);

        public static bool operator !=(DocumentLink x, DocumentLink y) =>
            !(x is null ? y is null : x.Equals(y));

        public override int GetHashCode() =>
            Id?.GetHashCode() ?? 0;
    }
}
