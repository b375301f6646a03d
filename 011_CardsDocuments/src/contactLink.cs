/*
 * Defines a lightweight contact record and a link sub-document that points at a contact by Id and
 * caches its name for display and sorting. A link built from a contact copies the Id and name
 * once, and later changes to the contact are not followed. Two links are equal only when both Id
 * and Name match, while the hash uses Id alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Calteto.Tools;

namespace Cards.Documents
{
    public record contactRecord(string Id, string Name, IEnumerable<communicationRecord> communications)
    {
        /// <summary>
        /// Empty has a null Id and Name but an empty, non-null communications list.
        /// </summary>
        public static contactRecord Empty() => new(null, null, Array.Empty<communicationRecord>());

        public override string ToString() => Name ?? string.Empty;
    }

    // Pull together all the names of contacts we hit.
    public class contactLink : DocumentLink, IComparable
    {
        // The cached display name.
        string name;

        string _description;

        contact _contact;

        public contactLink() { }

        public contactLink(contact c) 
        { 
            Id = c?.Id; 
            Name = c?.name;
        }

        public string Name { get => name; set => Set(ref name, value); }

        public string Description { get => _description; set => Set(ref _description, value); }

        public override bool Equals(object obj)
        {
            if (obj is contactLink t)
                return t.Id == Id && t.Name == Name;

            return base.Equals(obj);
        }

        public override int GetHashCode() =>
            Id?.GetHashCode() ?? 0;

        public override string ToString() => Name;

        public static implicit operator contactLink(contact b) 
        {
            return new contactLink(b);
        }

        /// <summary>
        /// A detached copy: Id + Name only.
        /// </summary>
        public contactLink Copy() => new() { Id = Id, Name = Name };

        public override int CompareTo(object obj)
        {
            // A link with a null name sorts before everything, even another link with a null name.
            if (obj is contactLink c)
                return name?.CompareTo(c.name) ?? -1;
            return name?.CompareTo(obj.ToString()) ?? -1;
        }
    }
}
