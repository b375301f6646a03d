using System.Collections.Generic;

namespace Cards.Documents
{
    /// <summary>
    /// For use with claims to define what action a claim permits on a given document type.
    /// </summary>
    public static class Level
    {
        /// <summary>No claim to user profile data</summary>
        public const string None = "";
        /// <summary>Can retrieve the data</summary>
        public const string Read = "Read";
        /// <summary>Can update the data</summary>
        public const string Modify = "Modify";
        /// <summary>Can create new documents of the type</summary>
        public const string Create = "Create";
        /// <summary>Can create and modify documents</summary>
        public const string CreateModify = "Create/Modify";

        public static IEnumerable<string> Levels
        {
            get
            {
                // None is the empty string, so an unset claim level reads as no access rather than
                // failing to parse.
                yield return None;
                yield return Read;
                yield return Create;
                yield return Modify;
                yield return CreateModify;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match; null, "read" or any unknown text maps to NONE, so a typo
        /// grants nothing.
        /// </summary>
        public static AuthLevel GetAuthLevel(string level)
        {
            return level switch
            {
                CreateModify => AuthLevel.CREATEMODIFY,
                Create => AuthLevel.CREATE,
                Modify => AuthLevel.MODIFY,
                Read => AuthLevel.READ,
                _ => AuthLevel.NONE
            };
        }

        /// <summary>
        /// Inverse of GetAuthLevel for the four known levels; any other enum value becomes None
        /// (empty).
        /// </summary>
        public static string GetLevel(AuthLevel auth)
        {
            return auth switch
            {
                AuthLevel.READ => Read,
                AuthLevel.MODIFY => Modify,
                AuthLevel.CREATEMODIFY => CreateModify,
                AuthLevel.CREATE => Create,
                _ => None
            };
        }

    }
}
