/*
 * Lightweight record that identifies a user by Id, email and display name, and is comparable by
 * Id.
 */
using System;
using Calteto.Repository;

namespace Cards.Documents
{
    public record UserLink: IComparable, IGlueTarget, IHaveId
    {
        public string Id { get; init; } = default!;
        public string Email { get; init; } = default!;
        public string DisplayName { get; init; } = default!;

        /// <summary>
        /// A null Id always returns -1. With a UserLink argument, the two Ids are compared as
        /// strings; any other argument goes to string.CompareTo(object), which accepts only a
        /// string or null.
        /// </summary>
        public int CompareTo(object? obj)
        {
            if (Id != null)
            {
                if (obj is UserLink o && Id != null)
                {
                    return Id.CompareTo(o.Id);
                }
                else
                {
                    return Id.CompareTo(obj);
                }
            }
            else
            {
                return -1;
            }
        }

        public override string ToString()
        {
            return DisplayName ?? Email ?? string.Empty;
        }
    }
}
