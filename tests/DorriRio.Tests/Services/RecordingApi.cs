using System.Net;
using System.Text;
using Cards.Documents.Authorization;
using Microsoft.Kiota.Abstractions;

namespace DorriRio.Tests.Services;

/// <summary>
/// The services read one static BaseURL, so the classes that set it run one after another.
/// </summary>
static class ApiTests
{
    public const string Collection = "API base URL";
}

public record Request(HttpMethod Method, string Url, string? Body, string? Authorization);

/// <summary>
/// Records every request the services send and answers it; nothing goes on the network.
/// </summary>
sealed class RecordingApi : HttpMessageHandler
{
    public List<Request> Requests { get; } = [];
    public Func<HttpRequestMessage, HttpResponseMessage> Answer { get; set; } = _ => new HttpResponseMessage(HttpStatusCode.NotFound);

    public static HttpResponseMessage Json(string json) =>
        new(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        Requests.Add(new Request(request.Method, request.RequestUri!.AbsoluteUri, body, request.Headers.Authorization?.ToString()));
        return Answer(request);
    }
}

/// <summary>
/// Hands the services a client over the recording handler and a JWT-shaped bearer token.
/// </summary>
sealed class FakeTokens(HttpMessageHandler handler) : ITokenProviderFactory, IRequestAuthenticator
{
    public IRequestAuthenticator GetAuthenticator(params string[] scopes) => this;
    public HttpClient CreateClient() => new(handler, false);
    public HttpClient CreateClient(string key) => CreateClient();
    public void SetScopes(params string[] scopes) { }

    public Task AuthenticateRequestAsync(HttpRequestMessage request)
    {
        request.Headers.Authorization = new("Bearer", "header.payload.signature");
        return Task.CompletedTask;
    }

    public Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object>? additionalAuthenticationContext = null, CancellationToken cancellationToken = default) =>
        Task.CompletedTask;
}
