// Stand-in for Mindscape.Raygun4Net's RaygunClient, RaygunSettings, IRaygunUserProvider and
// RaygunIdentifierMessage: only the members DorriRio calls. An error report is written to
// System.Diagnostics.Trace (with the user, version and the breadcrumbs recorded since the last
// report) instead of being sent to Raygun.
using System.Diagnostics;
using System.Text;
using Mindscape.Raygun4Net.Breadcrumbs;

namespace Mindscape.Raygun4Net;

public class RaygunSettings
{
	public string? ApiKey { get; set; }
	public string? ApplicationVersion { get; set; }
}

/// <summary>
/// The user a report is about.
/// </summary>
public class RaygunIdentifierMessage
{
	public RaygunIdentifierMessage(string user)
	{
		Identifier = user;
	}

	public string Identifier { get; }
}

public interface IRaygunUserProvider
{
	RaygunIdentifierMessage? GetUser();
}

public class RaygunClient
{
	readonly RaygunSettings _settings;
	readonly IRaygunUserProvider? _userProvider;

	public RaygunClient(RaygunSettings settings, IRaygunUserProvider? userProvider = null)
	{
		_settings = settings ?? new RaygunSettings();
		_userProvider = userProvider;
	}

	/// <summary>
	/// The last report written, for whoever wants to show or check it.
	/// </summary>
	public string? LastReport { get; private set; }

	public Task SendAsync(Exception exception)
	{
		var sb = new StringBuilder();
		sb.Append("Error report");
		if (!string.IsNullOrEmpty(_settings.ApplicationVersion))
			sb.Append(" (version ").Append(_settings.ApplicationVersion).Append(')');
		var user = _userProvider?.GetUser();
		if (user != null)
			sb.Append(" for ").Append(user.Identifier);
		sb.AppendLine(":");
		sb.AppendLine(exception?.ToString());
		foreach (var crumb in RaygunBreadcrumbs.TakeAll())
			sb.Append("  breadcrumb [").Append(crumb.Category).Append("] ").AppendLine(crumb.Message);
		LastReport = sb.ToString();
		Trace.TraceError(LastReport);
		return Task.CompletedTask;
	}
}
