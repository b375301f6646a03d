/*
 * Resets documents so they are stored as new ones: a new id, an empty ETag and current UTC
 * timestamps. The main-document variant also stamps company and creator from the user, clears
 * SelfLink and calls ClearRepositories.
 */
using System;
using System.Reflection.Emit;
using System.Text.Json;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Calteto.Repository
{
    static public class IDocumentExtensions
    {
        /// <summary>
        /// The user must not be null, since CompanyId and Email are read from it directly.
        /// </summary>
        public static void SetMainAsNew(this IMainDocument doc, IUser user)
        {
            doc.SetNewId();
            doc.ETag = string.Empty;
            doc.timestamp = DateTime.UtcNow;
            doc.createdOn = DateTime.UtcNow;
            doc.CompanyId = user.CompanyId;
            doc.createdBy = user.Email;
            doc.createdById = user?.Id;
            doc.SelfLink = string.Empty;

            doc.ClearRepositories();
        }

        public static void SetAsNew(this IDocument doc)
        {
            if (doc != null)
            {
                doc.SetNewId();
                doc.ETag = string.Empty;
                doc.timestamp = DateTime.UtcNow;
                doc.createdOn = DateTime.UtcNow;
            }
        }
    }
}
