using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;
using Calteto.Services;

namespace DorriRio.Blazor;

/// <summary>
/// Reports Razor component-boundary failures to the desktop's existing Raygun
/// sink. The error boundary remains responsible for recovery and user feedback.
/// </summary>
public sealed class RaygunErrorBoundaryLogger : IErrorBoundaryLogger
{
	private readonly IErrorService _errors;

	public RaygunErrorBoundaryLogger(IErrorService errors)
	{
		_errors = errors ?? throw new ArgumentNullException(nameof(errors));
	}

	public ValueTask LogErrorAsync(Exception exception)
		=> ErrorBoundaryReport.ForwardAsync(_errors.SendAsync, exception);
}
