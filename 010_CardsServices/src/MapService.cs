/*
 * Opens Google Maps in a browser, either at one address or as directions between two places,
 * building each URL from the addresses' URL queries. The browser is injected, and the desktop
 * browser is used when null is given.
 */
using Cards.Documents;
using Calteto.Tools;

namespace Cards.Services {
  public class MapService {
    private readonly IBrowserService _browser;

    public MapService()
        : this(new DesktopBrowserService()) {
    }

    public MapService(IBrowserService browser) {
      _browser = browser ?? new DesktopBrowserService();
    }

    public void OpenMap(address address) {
      var query = address?.ToUrlQuery() ?? "";
      // A null address, or one whose URL query is empty, opens nothing.
      if (query.NotEmpty()) {
        var url = $"https://www.google.com/maps/place/{query}";
        _browser.OpenUrl(url);
      }
    }

    public void OpenMapDistance(address location1, address location2) {
      var query1 = location1?.ToUrlQuery() ?? "";
      var query2 = location2?.ToUrlQuery() ?? "";
      if (query2.NotEmpty() && query1.NotEmpty()) {
        var url = $"https://www.google.com/maps/dir/{query1}/{query2}";
        _browser.OpenUrl(url);
      }
    }

    public void OpenMapCityHall(address location) {
      const string query1 = "Los+Angeles+City+Hall,+200+N+Spring+St,+Los+Angeles,+CA+90012";
      var query2 = location?.ToUrlQuery() ?? "";
      // Directions run from the fixed place to the given location, and nothing opens while the
      // location yields no query.
      if (query2.NotEmpty() && query1.NotEmpty()) {
        var url = $"https://www.google.com/maps/dir/{query1}/{query2}";
        _browser.OpenUrl(url);
      }
    }
  }
}
