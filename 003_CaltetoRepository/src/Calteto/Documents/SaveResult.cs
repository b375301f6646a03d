/*
 * Result shapes for save and delete calls: an HTTP status code, a success flag, and the affected
 * item or items.
 */
using System.Collections.Generic;
using System.Net;

namespace Calteto.Documents;

public class SaveResult<T>
{
	public HttpStatusCode Code { get; set; }
	public bool Success { get; set; }
	public T? Item { get; set; }
}

public class DeleteResult<T>
{
	public bool Success { get; set; } = false;
	public T? Item { get; set; }
	public HttpStatusCode? Code { get; set; }
}

public class MultiSaveResult<T>
{
	public IEnumerable<T>? SavedItems { get; set; }
	/// <summary>
	/// Each failed item is paired with the status code it failed with.
	/// </summary>
	public IEnumerable<(HttpStatusCode code, T item)>? FailedItems { get; set; }
}
