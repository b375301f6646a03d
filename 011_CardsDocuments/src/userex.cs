/*
 * Extension members that answer authorization questions for a user from its UserType and its
 * "Role" claims. Claims are read through GetClaims. A claim grants a role only if its Level is a
 * read level and the readonly group for the requested role accepts its Value. IsAuthorized also
 * requires a real, active user and lets administrators and super users through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;
using Calteto.Services;

namespace Cards.Documents
{
    public static class userEX
    {
        private static user? _none;

        public static bool IsReal(this user? u)
        {
            if (u != null && !String.IsNullOrWhiteSpace(u.Id) && u.Id != "none")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An extension block adds EmployeeNumber as a property on user; it returns the Value of
        /// the first claim named "EmployeeNumber", or an empty string when there is none.
        /// </summary>
        extension(user u)
        {
            /// <summary>
            /// A convenience property that will retrieve the EmployeeNumber claim,
            /// instead of searching the claims collection.
            /// </summary>
            public string EmployeeNumber
            {
                get
                {
                    return u.Claims.FirstOrDefault(c => c.Name == "EmployeeNumber")?.Value ?? String.Empty;
                }
            }
        }
        

        public static bool CanViewJobs(this user u)
        {
            return CardsAuthorization.IsAuthorized(u, RoleTypes.Jobs);
        }

        public static bool CanViewBids(this user u)
        {
            return CardsAuthorization.IsAuthorized(u, RoleTypes.Bids);
        }

        public static bool CanViewShippers(this user u)
        {
            return CardsAuthorization.IsAuthorized(u, RoleTypes.Shippers);
        }

        public static bool CanViewPOs(this user u)
        {
            return CardsAuthorization.IsAuthorized(u, RoleTypes.PurchaseOrders);
        }

        public static bool CanViewWOs(this user u)
        {
            return CardsAuthorization.IsAuthorized(u, RoleTypes.WorkOrders);
        }

        public static void AddClaim(this user u, Claim c)
        {
            u.Claims.Add(c);
        }

        public static void RemoveClaim(this user u, Claim c)
        {
            if (u.Claims.Contains(c))
            {
                u.Claims.Remove(c);
            }
        }

        public static bool IsAdministrator(this user u)
        {
            // IsSuperUser includes this check, so every administrator is also treated as a super
            // user.
            return (u.UserType == UserType.ADMIN) || (u.UserType == UserType.COMPANYADMIN) || u.IsInRole(RoleTypes.Administrator);
        }

        public static bool IsSuperUser(this user u)
        {
            return (u.UserType == UserType.SUPER) || u.IsInRole(RoleTypes.Super) || u.IsAdministrator();
        }

        /// <summary>
        /// A claim with Level "Create" fails IsReadLevel, so it does not satisfy IsInRole even
        /// though IsInCreateRole accepts it; "Read", "Modify" and "Create/Modify" all pass.
        /// </summary>
        public static bool IsInRole(this user u, string role)
        {
            return u.GetClaims().Any(c => c.Name == "Role" && IsRoleReadLevel(role, c.Value) && u.IsReadLevel(c.Level));
        }

        public static bool IsInViewRole(this user u, string role)
        {
            // Unlike IsInRole, the claim value must equal the role exactly, with no readonly-group
            // widening.
            return u.GetClaims().Any(c => c.Name == "Role" && c.Value == role && u.IsReadLevel(c.Level));
        }

        public static IEnumerable<Claim> GetClaims(this user u)
        {
            if (u == null)
            {
                return Enumerable.Empty<Claim>();
            }

            try
            {
                // When the copied list is empty, the code looks up the "Claims" property and then
                // the "claims" property through GetPropertyNameValue, using the first item of the
                // result if it is a claim sequence.
                IEnumerable<Claim>? cl = u.Claims.ToList();
                if (cl != null && !cl.Any())
                {
                    cl = u.GetPropertyNameValue("Claims").Item1 as IEnumerable<Claim>;
                }

                if (cl != null && !cl.Any())
                {
                    cl = u.GetPropertyNameValue("claims").Item1 as IEnumerable<Claim>;
                }

                return cl ?? Enumerable.Empty<Claim>();
            }
            catch (Exception e)
            {
                // The error is sent without awaiting, and the caller receives an empty sequence.
                ErrorServiceFactory.Current.SendAsync(e);
            }

            return Enumerable.Empty<Claim>();
        }

        public static bool IsAuthorized(this user u, params string[] roles)
        {
            // This call resolves to the static userEX method (real and active), not the user
            // property of the same name, and it handles a null user, so the member calls below
            // never see null.
            if(IsAuthenticated(u))
            {
                if (u.IsAdministrator() || u.IsSuperUser())
                {
                    return true;
                }
                // With no roles passed, only administrators and super users are authorized.
                foreach (string r in roles)
                {
                    if (u.IsInRole(r))
                    {
                        return true;
                    }
                }
            }

            return false;

        }

        public static IEnumerable<string> DepartmentFilters(this user u)
        {
            if (u == null)
            {
                return Enumerable.Empty<string>();
            }

            // Yields lazily the values of the user's "DepartmentFilter" claims.
            return u.GetClaims().Where(c => c.Name == "DepartmentFilter").Select(c => c.Value);
        }

        public static bool IsInEditRole(this user u, string role)
        {
            return u.GetClaims().Any(c => c.Name == "Role" && c.Value == role && u.IsEditLevel(c.Level));
        }

        public static bool IsEditLevel(this user u, string level)
        {
            // Only the exact, case-sensitive strings "Create/Modify" and "Modify" count as edit
            // levels.
            if (level == "Create/Modify" ||
                    level == "Modify")
            {
                return true;
            }

            return false;
        }

        public static bool IsInCreateRole(this user u, string role)
        {
            return u.GetClaims().Any(c => c.Name == "Role" && c.Value == role && c.Level.IsCreateLevel());
        }

        public static bool IsAuthenticated(this user u)
        {
            if (u.IsReal() && u.IsActive)
            {
                return true;
            }

            return false;
        }

        public static bool IsReadLevel(this user u, string level)
        {
            if (level == "Read" || u.IsEditLevel(level))
            {
                return true;
            }

            return false;
        }

        public static bool IsRoleReadLevel(string role, string userrole)
        {
            // role is the requested role and userrole is the claim value; the readonly group for
            // role decides whether that claim value gives read access.
            return CardsAuthorization.GetReadonlyGroup(role).CanRead(userrole);
        }

        internal static bool IsCreateLevel(this string level)
        {
            if (level == "Create" || level == "Create/Modify")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// IsReal rejects this placeholder by its Id, so any user with Id "none" is treated the
        /// same way.
        /// </summary>
        public static user? None()
        {
            if (_none == null)
            {
                _none = new user() { Id = "none", DisplayName = "NO USER" };
            }
            return _none;
        }
    }
}
