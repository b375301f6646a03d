using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cards.Documents.Authorization;

namespace DorriRio.Services
{
    /// <summary>
    /// Adds the signed-in user's bearer token (the API's default scope) to each request of the
    /// "api" HttpClient that does not carry an Authorization header yet.
    /// </summary>
    public class WpfApiAuthorizationHandler : DelegatingHandler
    {
        private readonly ITokenProviderFactory _tokens;

        public WpfApiAuthorizationHandler(ITokenProviderFactory tokens)
        {
            _tokens = tokens;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Headers.Authorization == null)
                await _tokens.GetAuthenticator().AuthenticateRequestAsync(request);
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
