/*
 * Lazily converts sequences of contacts, businesses and communications into their record types.
 * Each element goes through its type's conversion operator. The work happens again on every
 * enumeration. A null source only throws once enumeration begins.
 */
using System.Collections.Generic;
using Cards.Documents;

namespace Cards.Documents
{
    public static class ContactsEX
    {
        public static IEnumerable<contactRecord> AsRecords(this IEnumerable<contact> contacts)
        {
            foreach (var contact in contacts)
            {
                // The cast runs contact's implicit operator, which in turn converts the contact's
                // communications through the communication overload below.
                yield return (contactRecord)contact;
            }
        }

        public static IEnumerable<businessRecord> AsRecords(this IEnumerable<business> businesses)
        {
            foreach (var business in businesses)
            {
                yield return (businessRecord)business;
            }
        }

        public static IEnumerable<communicationRecord> AsRecords(this IEnumerable<communication> communications)
        {
            foreach (var com in communications)
            {
                yield return (communicationRecord)com;
            }
        }
    }
}
