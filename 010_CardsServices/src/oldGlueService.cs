/*
 * Builds and runs queries over DocumentGlue records, which link one document (LinkFromId) to
 * another (LinkToId) and may carry a label and a description. Query(label) sets the base label
 * filter, and the search methods add a description match and a LinkToId prefix taken from the type
 * name of T. SearchUserGlue delegates to SearchDocumentGlue, using the current User as the source
 * document. Sync for these records is grouped under the DocumentGlue name and includes the company
 * id.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Documents.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services
{
    public class oldGlueService : SyncQueryService<DocumentGlue>
    {

        public oldGlueService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
        {

        }

        /// <summary>
        /// Finds glue whose Glue.LinkToId matches any id among the given documents.
        /// </summary>
        public async Task<IEnumerable<DocumentGlue>> LoadGlue(IEnumerable<IDocument> docs)
        {
            var ids = docs.Select(d => d.Id);
            var q = Query();
            q.ArrayContains(ids, "Glue.LinkToId");
            return await QueryServiceEx.Execute(q);
        }

        public DynamicQueryParameters<DocumentGlue> Query(string label)
        {
            var q = Query();
            var glabel = label;
            // With no label, the query matches unlabelled glue, meaning a label that is undefined,
            // null or "GeneralGlue"; otherwise it requires that exact label.
            if (glabel.NotEmpty())
                q.Add(g => g.Label == glabel);
            else
                q.Add(g => g.Label.Not_Defined() || g.Label.Is_Null() || g.Label == "GeneralGlue");
            return q;
        }

        public async Task<IEnumerable<DocumentGlue>> SearchGlue<T>(string search = null, string label = null) where T : IDocument
        {
            var q = Query(label);
            var type = typeof(T).Name;
            if (search.NotEmpty())
                q.AddContains("Description", search);
            // The target is filtered by type name only: with T named Note, only glue whose
            // LinkToId begins with "Note" matches.
            q.AddStartsWith("LinkToId", type);
            return await QueryServiceEx.Execute(q);
        }

        public async Task<IEnumerable<DocumentGlue>> SearchDocumentGlue<T>(IDocument item, string search = null, string label = null) where T : IDocument
        {
            // A null item returns an empty result without running a query.
            if (item != null)
            {
                var u = item;
                var q = Query(label);
                q.Add(g => g.LinkFromId == u.Id);
                var type = typeof(T).Name;
                if (search.NotEmpty())
                    q.AddContains("Description", search);
                // LinkFromId must equal item.Id, and LinkToId must begin with the name of T.
                q.AddStartsWith("LinkToId", type);
                return await QueryServiceEx.Execute(q);
            }
            return Enumerable.Empty<DocumentGlue>();
        }

        public async Task<IEnumerable<DocumentGlue>> SearchUserGlue<T>(string search = null, string label = null) where T : IDocument
        {
            // With no current user the result is empty; otherwise the user acts as the source
            // document of the link.
            var u = User;
            if (u != null)
                return await SearchDocumentGlue<T>(u, search, label);
            return Enumerable.Empty<DocumentGlue>();
        }

        /// <summary>
        /// Groups sync for these records under the DocumentGlue name and includes the company id.
        /// </summary>
        protected override GroupSync GetGroupSync()
        {
            return new GroupSync
            {
                GroupName = nameof(DocumentGlue),
                IncludeCompanyId = true,
            };
        }
    }
}
