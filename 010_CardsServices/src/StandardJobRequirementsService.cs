/*
 * Loads the standard job requirements for the current company. Load runs an unfiltered query and
 * lets StandardJobRequirements.Pick choose by company id. The document found, or else a New one
 * stamped with the company id, has EnsureItems called on it before it is returned. Nothing is
 * saved here.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Threading.Tasks;
using Calteto.Repository;

namespace Cards.Services
{
    public class StandardJobRequirementsService : QueryService<StandardJobRequirements>
    {
        public StandardJobRequirementsService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

        public virtual async Task<StandardJobRequirements> Load()
        {
            var companyId = Locator.GetCompanyId();
            var docs = await Query().Execute();
            var doc = StandardJobRequirements.Pick(docs, companyId);
            if (doc != null)
            {
                doc.EnsureItems();
                return doc;
            }

            // HERE IF NOT FOUND
            return New();
        }

        public StandardJobRequirements New()
        {
            var nn = new StandardJobRequirements();
            nn.UseCompanyId(Locator.GetCompanyId());
            nn.EnsureItems();
            return nn;
        }
    }
}
