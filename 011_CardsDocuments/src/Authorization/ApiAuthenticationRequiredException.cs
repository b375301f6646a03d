/*
 * A sealed exception with one fixed message and no other data.
 */
namespace Cards.Documents.Authorization;

public sealed class ApiAuthenticationRequiredException() : Exception("A well-formed access token is required before calling the API.");
