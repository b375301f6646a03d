/*
 * Reports exceptions to Raygun. RaygunService builds one RaygunClient at construction, and
 * RaygunUserProvider tags each report with the current user's email. The string and string-list
 * overloads wrap their text in an Exception and go through SendAsync(Exception), which sends
 * nothing in functional test mode or when there is no client.
 */
using Mindscape.Raygun4Net;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;

namespace Cards.Services;

public class RaygunUserProvider : IRaygunUserProvider
{
    private readonly ILocator _locator;
    private readonly string _emailOverride;

    public RaygunUserProvider(ILocator locator, string emailOverride = null)
    {
        _locator = locator;
        _emailOverride = emailOverride;
    }

    public RaygunIdentifierMessage GetUser()
    {
        // An override email wins over the locator's current user. With neither, null is returned,
        // so the report carries no user.
        var email = _emailOverride ?? _locator.Current.CurrentUser()?.Email;
        if (string.IsNullOrEmpty(email))
            return null;
        return new RaygunIdentifierMessage(email);
    }
}

public class RaygunService : IErrorService
{
    RaygunClient _client;
    ILocator Locator;
    RaygunUserProvider _userProvider;
    IAppVersionService _appVersionService;

    public RaygunService(ILocator loc, IAppVersionService appver)
    {
        Locator = loc;
        _appVersionService = appver;
        // Must be set before Register, because Register hands _userProvider to the new client.
        _userProvider = new RaygunUserProvider(Locator);
        // key is a field initializer, so it already holds its value here even though it is
        // declared lower in the class.
        _client = Register(key, appver.Version);
    }

    public RaygunClient Client => _client;

    string _apiKey;

    public RaygunClient Register(string apiKey, string version = null)
    {
        _apiKey = apiKey;

        var settings = new RaygunSettings
        {
            ApiKey = _apiKey,
            ApplicationVersion = version
        };

        return new RaygunClient(settings, _userProvider);
    }

    string key = "YOUR_RAYGUN_API_KEY";

    public async Task SendAsync(Exception ex)
    {
        if (FunctionalTestMode.IsEnabled)
            return;

        var client = Client;
        if (client == null)
            return;

        await client.SendAsync(ex);

    }

    public Task SendAsync(string error)
    {
        var ex = new Exception(error);
        return SendAsync(ex);   
    }

    public Task SendAsync(IEnumerable<string> errors)
    {
        // Each message goes on its own line, so the whole batch becomes one report.
        var sb = new StringBuilder();
        foreach(var e in errors)
            sb.AppendLine(e);

        var ex = new Exception(sb.ToString());
        return SendAsync(ex);   
    }
}
