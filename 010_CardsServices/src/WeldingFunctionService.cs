/*
 * HTTP client for welding procedure specifications. Single loads POST LoadParameters to LoadWPS
 * and convert each returned JSON document by its docType. Search and multi-load POST to their own
 * endpoints and convert the results to WeldingProcedure. Job pins come from a GET whose body is
 * deserialized directly as a list.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Documents;
using System.Threading.Tasks;
using System.Text.Json;
using System.Linq;

namespace Cards.Services;

public class WeldingFunctionService : BaseHttpService2
{
    readonly string LoadWPSConnection = string.Concat(BaseURL, "LoadWPS");
    readonly string FindWPSConnection = string.Concat(BaseURL, "FindWPS");
    readonly string WpsPinsConnection = string.Concat(BaseURL, "wpsPins");
    readonly string LoadManyWPSConnection = string.Concat(BaseURL, "LoadManyWPS");

    public WeldingFunctionService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc, true)
    { }

    public async Task<IEnumerable<Object>> LoadWPS( string wpsId) 
    {
        var param = new LoadParameters()
        {
            DocId = wpsId
        };
        var resp = await LoadWPS(param );
        var vals = await resp.ConvertContent<List<JsonDocument>>();
        return ConvertJObjects( vals );
    }

    public async Task<IEnumerable<Object>> LoadWPS(string wpsId, DateTime stamp )
    {
        // Same as the overload above, with a TimeStamp added to the load parameters.
        var param = new LoadParameters()
        {
            DocId = wpsId,
            TimeStamp = stamp
        };
        var resp = await LoadWPS(param);
        var vals = await resp.ConvertContent<List<JsonDocument>>() ;
        return ConvertJObjects(vals);
    }

    public async Task<IEnumerable<wpsPin>> LoadJobPins()
    {
        var response = await GetAsync(WpsPinsConnection);
        var content = await response.Content.ReadAsStringAsync();
        // Default JsonSerializer options are case-sensitive, so JSON property names must match
        // wpsPin's members exactly.
        return System.Text.Json.JsonSerializer.Deserialize<List<wpsPin>>(content);
    }

    public IEnumerable<Object> ConvertJObjects(IEnumerable<JsonDocument> docs)
    {
        // The method is lazy through yield, so Convert, and any exception it throws, runs only
        // when the caller enumerates the result.
        foreach (var item in docs)
        {
            var val = Convert(item);
            if (val is not null)
                yield return val;
        }
    }

    public async Task<IEnumerable<WeldingProcedure>> FindWPS( WeldQueryParameters parameters )
    {
        var resp = await PostFindAsync(FindWPSConnection, parameters);
        return  await resp.SafeConvertMany<WeldingProcedure>();
    }

    public object Convert( JsonDocument doc )
    {
        // WeldingProcedure documents are deserialized. wpsPin and empty types give null, which
        // ConvertJObjects drops, and any other docType throws.
        switch (doc.docType)
        {
            case "WeldingProcedure":
                return doc.ToObject<WeldingProcedure>();
            case "wpsPin":
                return null;
            case "":
                return null;
            default:
                throw new Exception($"WPS document not converted from {doc.docType}");
        }
    }

    private async Task<System.Net.Http.HttpResponseMessage > LoadWPS(LoadParameters dto ) 
    {
        return await PostAsync(LoadWPSConnection, dto);
    }

    public async Task<IEnumerable<WeldingProcedure>> LoadJobs(IEnumerable<string> wpsIds)
    {
        // The ids are copied into an array before posting, and an empty list still makes the
        // request.
        var dto = new LoadMultiParameters() { DocIds = wpsIds.ToArray() };
        return await (await PostAsync(LoadManyWPSConnection, dto)).SafeConvertMany<WeldingProcedure>();
    }
}
