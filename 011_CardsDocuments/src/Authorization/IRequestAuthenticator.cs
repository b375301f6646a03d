/*
 * Declares the authentication contracts. One is an authenticator that extends Kiota's
 * IAuthenticationProvider with scope setting and an HttpRequestMessage overload. Another supplies
 * named scope arrays. The third is a factory that hands out authenticators for given scopes and
 * creates HttpClient instances.
 */
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Cards.Documents.Authorization
{
	public interface IRequestAuthenticator : IAuthenticationProvider
	{
		void SetScopes(params string[] scopes);
		Task AuthenticateRequestAsync(HttpRequestMessage request);
	}

	public interface IScopeProvider
	{
		string[] AD_Scopes { get; }
		string[] Mail_Scopes { get; }
		string[] User_Scopes { get; }
		string[] Team_Scopes { get; }
	}

	public interface ITokenProviderFactory
	{
		IRequestAuthenticator GetAuthenticator(params string[] scopes);
		HttpClient CreateClient();
		HttpClient CreateClient(string key);		
	}
}
