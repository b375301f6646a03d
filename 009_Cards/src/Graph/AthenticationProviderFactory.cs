/*
 * Hands out request authenticators bound to one shared sign-in service and a chosen scope list,
 * and passes named HTTP clients through from the injected factory.
 */
using Cards.Documents.Authorization;

namespace Cards.Graph;

public class AthenticationProviderFactory : ITokenProviderFactory
{
    private ISignInService _signInService;
    private IHttpClientFactory _factory;

    public AthenticationProviderFactory(ISignInService signInService, IHttpClientFactory factory)
    {
        _signInService = signInService;
        _factory = factory;
    }

    public IRequestAuthenticator GetAuthenticator(params string[] scopes)
    {
        // A new provider per call keeps each caller's scope list apart from every other
        // authenticator.
        var authenticator = new AzureAuthenticationProvider(_signInService);
        authenticator.SetScopes(scopes);
        return authenticator;
    }

    public HttpClient CreateClient()
    {
        // The parameterless overload always asks for the client named "baseclient".
        return _factory.CreateClient("baseclient");
    }

    public HttpClient CreateClient(string key)
    {
        return _factory.CreateClient(key);
    }
}
