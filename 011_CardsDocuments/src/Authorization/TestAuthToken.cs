using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Cards.Documents.Authorization;

/// <summary>
/// The test account token is one shared secret, not a real credential: the client
/// signs it, the function checks the signature and the stated account. Both sides
/// take the secret from the same place (environment or secure user secrets), so
/// giving the function a copy of the client's configuration is enough.
/// </summary>
public static class TestAuthToken
{
	public const string Issuer = "dorririo-test-auth";
	public const string Audience = "dorririo-test";
	public const string Email = "testbot@tests.example";

	// Fixed, so the same secret always yields the same token. A bearer JWT carries
	// no nonce, so varying the payload would buy nothing against replay. Dated
	// 2100-01-01 so the local window never has to be revisited; rotate the signing
	// secret to invalidate tokens on a compromised machine.
	public const string HeaderJson = "{\"alg\":\"HS256\",\"typ\":\"JWT\"}";
	public const string PayloadJson = "{\"iss\":\"dorririo-test-auth\",\"preferred_username\":\"testbot@tests.example\",\"email\":\"testbot@tests.example\",\"aud\":\"dorririo-test\",\"exp\":4102444800}";

	public const string AuthenticationType = "TestAuth";

	public static string Create(string secret)
	{
		// Surrounding whitespace is removed here and in SignatureMatches, so " s " and "s" sign
		// the same way.
		var key = NormalizeSecret(secret)
			?? throw new InvalidOperationException("DORRIRIO_TEST_AUTH_SECRET is required to sign the test token.");

		var header = Base64Url(HeaderJson);
		var payload = Base64Url(PayloadJson);
		var signingInput = header + "." + payload;

		// The header and payload are constant, so a given secret always produces the same token
		// string.
		return signingInput + "." + Base64Url(Sign(signingInput, key));
	}

	public static bool IsTestToken(string value)
	{
		// This checks only the claims, not the signature. Callers need SignatureMatches as well to
		// trust the token.
		if (!JwtCompactFormat.IsWellFormed(value))
			return false;

		var parts = StripBearer(value).Split('.');
		if (parts.Length != 3)
			return false;

		if (!TryDecode(parts[1], out var json))
			return false;

		try
		{
			using var doc = JsonDocument.Parse(json);
			var root = doc.RootElement;

			if (!root.TryGetProperty("iss", out var iss) || iss.ValueKind != JsonValueKind.String)
				return false;
			if (!string.Equals(iss.GetString(), Issuer, StringComparison.Ordinal))
				return false;

			if (!root.TryGetProperty("preferred_username", out var user) || user.ValueKind != JsonValueKind.String)
				return false;
			if (!string.Equals(user.GetString(), Email, StringComparison.OrdinalIgnoreCase))
				return false;

			// Email is optional, but when present as a string it must agree with
			// preferred_username.
			if (root.TryGetProperty("email", out var email) && email.ValueKind == JsonValueKind.String
				&& !string.Equals(email.GetString(), Email, StringComparison.OrdinalIgnoreCase))
				return false;

			return true;
		}
		catch (JsonException)
		{
			return false;
		}
	}

	/// <summary>True when the signature was produced with the shared secret.</summary>
	public static bool SignatureMatches(string value, string secret)
	{
		var key = NormalizeSecret(secret);
		if (key is null || string.IsNullOrWhiteSpace(value))
			return false;

		var clean = StripBearer(value);
		var parts = clean.Split('.');
		if (parts.Length != 3)
			return false;

		if (!TryDecodeBytes(parts[2], out var provided))
			return false;

		var signingInput = parts[0] + "." + parts[1];
		var expected = Sign(signingInput, key);
		// The length is checked first because FixedTimeEquals requires equal-length spans. A
		// truncated signature fails without comparing.
		if (provided.Length != expected.Length)
			return false;

		return CryptographicOperations.FixedTimeEquals(provided, expected);
	}

	/// <summary>
	/// Principal factory for the function host. Built on the same claim shape a
	/// real validated token produces so the authorization checks that run after
	/// validation (ValidateAuth) see nothing different.
	/// </summary>
	public static ClaimsPrincipal CreatePrincipal()
	{
		// The marker claim is what IsTestPrincipal requires, alongside the TestAuth authentication
		// type.
		var identity = new ClaimsIdentity(
			new[]
			{
				new System.Security.Claims.Claim("preferred_username", Email),
				new System.Security.Claims.Claim("email", Email),
				new System.Security.Claims.Claim(TestAuthMode.MarkerClaim, TestAuthMode.EnabledValue),
				new System.Security.Claims.Claim("iss", Issuer)
			},
			AuthenticationType,
			"preferred_username",
			"role");

		return new ClaimsPrincipal(identity);
	}

	public static bool IsTestPrincipal(ClaimsPrincipal principal)
	{
		if (principal is null)
			return false;

		if (!string.Equals(principal.Identity?.AuthenticationType, AuthenticationType, StringComparison.Ordinal))
			return false;

		if (!string.Equals(principal.FindFirst(TestAuthMode.MarkerClaim)?.Value, TestAuthMode.EnabledValue, StringComparison.Ordinal))
			return false;

		// preferred_username is preferred; email is used only when it is missing.
		var user = principal.FindFirst("preferred_username")?.Value
			?? principal.FindFirst("email")?.Value;

		return string.Equals(user, Email, StringComparison.OrdinalIgnoreCase);
	}

	private static string NormalizeSecret(string secret)
	{
		if (string.IsNullOrWhiteSpace(secret))
			return null;

		return secret.Trim();
	}

	private static byte[] Sign(string signingInput, string secret)
	{
		var key = System.Text.Encoding.UTF8.GetBytes(secret);
		// ASCII is enough because the signing input is base64url text only.
		var data = Encoding.ASCII.GetBytes(signingInput);
		return HMACSHA256.HashData(key, data);
	}

	private static string StripBearer(string value)
	{
		var clean = value.Trim();
		if (clean.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
			clean = clean.Substring("Bearer ".Length).Trim();

		return clean;
	}

	private static string Base64Url(string value)
		=> Base64Url(System.Text.Encoding.UTF8.GetBytes(value));

	private static string Base64Url(byte[] bytes)
		=> Convert.ToBase64String(bytes)
			.TrimEnd('=')
			.Replace('+', '-')
			.Replace('/', '_');

	private static bool TryDecode(string segment, out string json)
	{
		json = "";
		if (!TryDecodeBytes(segment, out var bytes))
			return false;

		json = System.Text.Encoding.UTF8.GetString(bytes);
		return true;
	}

	private static bool TryDecodeBytes(string segment, out byte[] bytes)
	{
		bytes = Array.Empty<byte>();

		var standard = segment.Replace('-', '+').Replace('_', '/');
		// A length remainder of 1 can never be valid base64 and is rejected before decoding.
		switch (standard.Length % 4)
		{
			case 2:
				standard += "==";
				break;
			case 3:
				standard += "=";
				break;
			case 0:
				break;
			default:
				return false;
		}

		try
		{
			bytes = Convert.FromBase64String(standard);
			return true;
		}
		catch (FormatException)
		{
			return false;
		}
	}
}
