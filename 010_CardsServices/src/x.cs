namespace Cards.Services;

/// <summary>
/// One value posted as a JSON object, <c>{ "Value": ... }</c> (e.g. the date JobWIP is asked for).
/// </summary>
public record x<T>(T Value);
