/*
 * Requests JobWIP rows for a date from the JobWIP endpoint under BaseURL and deserializes the JSON
 * reply into a list.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calteto.Repository;
using System.Text.Json;
using System.Net.Http;
using Calteto.Services;
using Calteto.Tools;

namespace Cards.Services
{
    public class JobWIPService : BaseHttpService2
    {
        private readonly string JobWIPConnection = BaseURL + "JobWIP";

        public JobWIPService(ITokenProviderFactory factory, ILocator loc) : 
            base(factory, loc, true)
		{ }

        // Sends the date, and receives an Array of JobWIP objects
        public async Task<IEnumerable<JobWIP>> WIP(DateTime date)
        {
            // The date is passed to x<DateTime>, and that object is posted as the JSON body.
            var wipdate = new x<DateTime>(date);
            var response = await PostAsJsonAsync(JobWIPConnection, wipdate);
            if (response.IsSuccessStatusCode)
            {
                var output = await response.Content.ReadAsStringAsync();
                return JsonSerializer.Deserialize<List<JobWIP>>(output);
            }
            // Any non-success status yields an empty sequence instead of an exception, so callers
            // cannot tell a failed request from a day with no rows.
            return Array.Empty<JobWIP>();
        }
    }
}
