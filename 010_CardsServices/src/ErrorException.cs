namespace Cards.Services;

using System;

/// <summary>
/// Exception carrying an error message and a stack trace supplied by the server.
/// </summary>
public class ErrorException : Exception
{
	/// <summary>
	/// Holds the server's trace in place of the local one, so logs show where the error began on
	/// the server.
	/// </summary>
	private string? _stackTrace;
	/// <summary>
	/// Creates ErrorException
	/// </summary>
	/// <param name="error">The error message</param>
	/// <param name="stacktrace">The stacktrace of the error</param>
	public ErrorException(string error, string? stacktrace) : base(error) =>
		_stackTrace = stacktrace;

	/// <summary>
	/// The stack trace supplied with the error.
	/// </summary>
	public override string? StackTrace { get => _stackTrace; }

}
