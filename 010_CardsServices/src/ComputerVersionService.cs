/*
 * Reports this computer's software version to the server and lets administrators list recorded
 * versions or delete one.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Documents;

namespace Cards.Services
{
    public class ComputerVersionService : BaseHttpService2
    {
        public ComputerVersionService(ITokenProviderFactory factory, ILocator loc, bool standardScope = true) : base(factory, loc, standardScope)
        {
        }
        public readonly string PostVersionURL = BaseURL + "MyVersion";
        public async Task<bool> SetCurrentVersion(string version)
        {
            // The machine name identifies the computer; the result is only whether the HTTP status
            // indicated success.
            var myV = new ComputerVersion();
            myV.Computer = Environment.MachineName;
            myV.Version = version;
            var res = await PostAsJsonAsync(PostVersionURL, myV);
            return res.IsSuccessStatusCode;
        }
        public async Task<IEnumerable<ComputerVersion>> GetVersions()
        {
            // A missing or non-administrator user gets an empty array and no query is run.
            var u = User();
            if (u != null && u.IsAdministrator())
                return await Query().Execute();
            return Array.Empty<ComputerVersion>();
        }
        public async Task<bool> DeleteVersion(ComputerVersion version)
        {
            // A null version or blank Id returns false without calling DeleteAsync.
            if (version == null || string.IsNullOrWhiteSpace(version.Id))
                return false;
            return await DeleteAsync(version);
        }
        DynamicQueryParameters<ComputerVersion> Query()
        {
            return new DynamicQueryParameters<ComputerVersion>(this);

        }

      }
}
