/*
 * Loads the mtype and msize catalogs through the inherited typed query builder. In each pair of
 * loaders, the second runs the same query with the given stamp set as the query's Timestamp.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

public class MSizeService : QueryService<msize> {
  public MSizeService(ITokenProviderFactory factory, ILocator loc)
    : base(factory, loc) {
  }

  readonly string GetMSizeURL = BaseURL + "GetMSize";
  readonly string MSizeSearchURL = BaseURL + "MSizeSearch";
  readonly string MSizeSearchAliasURL = BaseURL + "MSizeSearchAlias";

  public async Task<IEnumerable<mtype>> LoadMTypes() => await Query<mtype>().Execute();
  public async Task<IEnumerable<mtype>> LoadMTypes(DateTime stamp) => await Query<mtype>(stamp).Execute();

  public async Task<IEnumerable<msize>> LoadMSizes() => await Query<msize>().Execute();
  public async Task<IEnumerable<msize>> LoadMSizes(DateTime stamp) => await Query<msize>(stamp).Execute();
}
