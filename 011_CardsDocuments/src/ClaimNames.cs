/*
 * Gathers the claim-name constants in one place and exposes them twice: as plain strings and as
 * label/value pairs for display.
 */
using System.Collections.Generic;

namespace Cards.Documents
{
    public static class ClaimNames
    {
        public const string Email = "Email";
        public const string Cell = "Cell";
        public const string Role = "Role";
        public const string DepartmentFilter = "DepartmentFilter";
        
        public const string BirthDate = "BirthDate";
        public const string EmailVerified = "EmailVerified";
        public const string SendTexts = "SendTexts";

        /// <summary>XML Profile Phone Numbers</summary>
        public const string Phone = "Phone";
        /// <summary>XML Profile Phone Numbers</summary>
        public const string Fax = "Fax";

        /// <summary>
        /// These are declared after Phone and Fax but listed before DepartmentFilter in both
        /// iterators; the order callers see comes from the yield statements, not from declaration
        /// order.
        /// </summary>
        public const string DisplayName = "DisplayName";
        public const string EmployeeId = "EmployeeId";
        public const string EmployeeNumber = "EmployeeNumber";

        /// <summary>
        /// Gets all of the known types.
        /// </summary>
        public static IEnumerable<RoleType> AllTypes
        {
            // Each enumeration builds fresh RoleType objects. The first argument is a spaced label
            // and the second is the stored constant, for example "Birth Date" paired with
            // "BirthDate".
            get
            {
                // Email, Cell and Role have labels identical to their values, so the constant is
                // passed as both arguments.
                yield return new RoleType(Email, Email);
                yield return new RoleType(Cell, Cell);
                yield return new RoleType(Role, Role);
                yield return new RoleType("Birth Date", BirthDate);
                yield return new RoleType("Email Verified", EmailVerified);
                yield return new RoleType("Send Texts", SendTexts);
                yield return new RoleType(Phone, Phone);
                yield return new RoleType(Fax, Fax);
                yield return new RoleType("Employee Id", EmployeeId);
                yield return new RoleType("Employee Number", EmployeeNumber);
                yield return new RoleType("Display Name", DisplayName);
                yield return new RoleType("Department Filter", DepartmentFilter);
            }
        }

        /// <summary>
        /// Gets all known claim names.
        /// </summary>
        public static IEnumerable<string> All
        {
            // Yields the same twelve names in the same order as AllTypes, so a new constant must
            // be added to both iterators or the two lists drift apart.
            get
            {
                yield return Email;
                yield return Cell;
                yield return Role;
                
                yield return BirthDate;
                yield return EmailVerified;
                yield return SendTexts;
                yield return Phone;
                yield return Fax;
                yield return EmployeeId;
                yield return EmployeeNumber;
                yield return DisplayName;
                yield return DepartmentFilter;
            }
        }

    }
}
