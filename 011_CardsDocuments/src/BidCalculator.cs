/*
 * Recalculates a bid's total against in-memory document copies and reports the result without
 * saving anything. PrepareAsync clears change flags, wraps the documents in a store whose locator
 * hands out a recording error service, and runs the base calculator through ProcessAsync. It then
 * turns the failure list and the documents' change flags into an outcome. Errors reported through
 * IErrorService and exceptions thrown by the run both land in the same list, and any entry fails
 * the whole outcome.
 */
using Cards.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Bid-scoped recalculation that runs on any IStoreItems source.
/// </summary>
public sealed class BidCalculator : MaterialPartCalculator
{
	public BidCalculator(IStoreItems rep, IMTypeMSizeCache cache) : base(rep, cache) { }

	/// <summary>
	/// A bid item with a non-empty bidId is scoped by that id and a bid by its own Id; anything
	/// else gets null.
	/// </summary>
	protected override string ResolveScopeId(ICalculation item)
		=> item switch
		{
			IBidItem bidItem when bidItem.bidId.NotEmpty() => bidItem.bidId,
			bid b => b.Id,
			_ => null
		};

	/// <summary>
	/// Only bid items whose bidId equals the scope id take part; the bid itself and other documents
	/// are left out.
	/// </summary>
	protected override bool IncludeCalculation(ICalculation calc, string scopeId)
		=> calc is IBidItem bidItem && bidItem.bidId == scopeId;
}

public static class BidRecalculation
{
	/// <summary>Recompute a bid's grand total over the documents in the source.</summary>
	public static Task ProcessAsync(IStoreItems items, ICalculation bid, IMTypeMSizeCache cache)
		=> new BidCalculator(items, cache).Process(bid);

	/// <summary>
	/// Run the recalculation against the in-memory copies, collecting any errors
	/// reported while it runs. On success every document with changes is
	/// returned in Changed.
	/// </summary>
	public static async Task<BidRecalculationOutcome> PrepareAsync(
		IReadOnlyCollection<TDocument> documents, bid bid, IMTypeMSizeCache cache, ILocator locator)
	{
		if (bid == null)
			return BidRecalculationOutcome.Failed("Bid recalculation failed. Nothing was saved.");

		//Clear change flags so that only documents the recalculation changes are reported.
		foreach (var doc in documents)
			doc.AcceptChanges();

		// Read again after the run to fill TotalAfter, so the two totals show what the run
		// changed.
		var before = bid.grandtotal;
		// Shared with the recording error service, so errors reported during the run land here
		// alongside exceptions caught below.
		var failures = new List<Exception>();		
		var store = new BidRecalcStore(documents, new ErrorCaptureLocator(locator, failures));
		try
		{
			await ProcessAsync(store, bid, cache);
		}
		catch (Exception ex)
		{
			failures.Add(ex);
		}

		if (failures.Count > 0)
		{
			// Only the first failure's message is shown; a blank message falls back to the generic
			// text.
			var message = failures[0].Message;
			return BidRecalculationOutcome.Failed(
				string.IsNullOrWhiteSpace(message)
					? "Bid recalculation failed. Nothing was saved."
					: $"Bid recalculation failed: {message} Nothing was saved.");
		}

		// Because flags were accepted before the run, this lists only documents the run modified.
		var changed = documents.Where(doc => doc.HasChanges()).ToList();
		// Counts every in-scope bid item present, whether or not its values changed.
		var recalculated = documents.OfType<IBidItem>().Count(item => item.bidId == bid.Id);
		return new BidRecalculationOutcome
		{
			Succeeded = true,
			TotalBefore = before,
			TotalAfter = bid.grandtotal,
			ItemsRecalculated = recalculated,
			Changed = changed,
		};
	}

	/// <summary>
	/// Deep-copies a document through its JSON form.
	/// </summary>
	public static TDocument Copy(TDocument doc)
	{
		// Serializes the document to JSON and reads it back as a new document; the as cast gives
		// null if the result is not a TDocument.
		using var json = Calteto.Repository.JsonDocumentExtensions.FromObject(doc);
		var element = Calteto.Repository.GenericsService.AsDocument(json);
		return element as TDocument;
	}

	/// <summary>
	/// IStoreItems view of just the working copies, with a locator whose current
	/// service provider reports into the caller's failure list.
	/// </summary>
	sealed class BidRecalcStore : IStoreItems, IHaveLocator
	{
		readonly IReadOnlyList<IDocument> _items;

		public BidRecalcStore(IEnumerable<IDocument> items, ILocator locator)
		{
			// The sequence is copied to a list, so the store's contents stay fixed for the run.
			_items = items.ToList();
			Locator = locator;
		}

		public ILocator Locator { get; private set; }
		public void SetLocator(ILocator locator) => Locator = locator;
		public IEnumerable<IDocument> AllItems() => _items;
	}

	sealed class ErrorCaptureLocator : ILocator
	{
		readonly ILocator _inner;

		public ErrorCaptureLocator(ILocator inner, ICollection<Exception> failures)
		{
			_inner = inner;
			// If the inner provider has no IErrorService, errors are recorded and then passed to a
			// service that does nothing.
			var errors = inner.Current.GetService(typeof(IErrorService)) as IErrorService
				?? new RecordingOnlyErrors();
			Current = new SwapErrorProvider(inner.Current, new RecordingErrorService(errors, failures));
		}

		public IServiceProvider Current { get; set; }
		/// <summary>
		/// Every member except Current passes through to the inner locator, including the SendError
		/// methods, which do not add to the failure list.
		/// </summary>
		public DateTime SystemDate { get => _inner.SystemDate; set => _inner.SystemDate = value; }
		public void ClearSystemDate() => _inner.ClearSystemDate();
		public IRepository ExactRepository(string key) => _inner.ExactRepository(key);
		public ITypeCache<T> GetCache<T>() where T : class, IDocument => _inner.GetCache<T>();
		public T GetInstance<T>(string key) where T : class => _inner.GetInstance<T>(key);
		public IRepository NewRepository() => _inner.NewRepository();
		public IRepository Repository(string key = null) => _inner.Repository(key);
		public Task SendError(Exception ex) => _inner.SendError(ex);
		public Task SendErrorAsync(string ex) => _inner.SendErrorAsync(ex);
		public Task SendErrorAsync(Exception ex) => _inner.SendErrorAsync(ex);
	}

	sealed class SwapErrorProvider : IServiceProvider
	{
		readonly IServiceProvider _inner;
		readonly IErrorService _errors;

		public SwapErrorProvider(IServiceProvider inner, IErrorService errors)
		{
			_inner = inner;
			_errors = errors;
		}

		/// <summary>
		/// Only IErrorService is replaced; every other lookup goes to the inner provider.
		/// </summary>
		public object GetService(Type serviceType)
			=> serviceType == typeof(IErrorService) ? _errors : _inner.GetService(serviceType);
	}

	sealed class RecordingOnlyErrors : IErrorService
	{
		public Task SendAsync(Exception ex) => Task.CompletedTask;
		public Task SendAsync(string error) => Task.CompletedTask;
		public Task SendAsync(IEnumerable<string> errors) => Task.CompletedTask;
	}

	sealed class RecordingErrorService : IErrorService
	{
		readonly IErrorService _next;
		readonly ICollection<Exception> _failures;

		public RecordingErrorService(IErrorService next, ICollection<Exception> failures)
		{
			_next = next;
			_failures = failures;
		}

		public async Task SendAsync(Exception ex)
		{
			// Recorded before forwarding, so the failure counts even if forwarding throws.
			_failures.Add(ex);
			try
			{
				await _next.SendAsync(ex);
			}
			catch (Exception reportingFailure) when (!ReferenceEquals(reportingFailure, ex))
			{
				// A different exception from the next service is recorded too and rethrown; if
				// forwarding rethrows the original ex, the filter skips this block so ex is not
				// listed twice.
				_failures.Add(reportingFailure);
				throw;
			}
		}

		public Task SendAsync(string error)
		{
			// Text errors are wrapped in an exception to fit the list; the text becomes the
			// outcome's message if it is the first failure.
			_failures.Add(new InvalidOperationException(error));
			return _next.SendAsync(error);
		}

		/// <summary>
		/// Batches of text are forwarded but not recorded, so they do not fail the outcome.
		/// </summary>
		public Task SendAsync(IEnumerable<string> errors) => _next.SendAsync(errors);
	}
}

/// <summary>
/// Result of recalculating a bid's working copies. On success Changed holds
/// every document whose values the recalculation changed.
/// </summary>
public sealed class BidRecalculationOutcome
{
	public bool Succeeded { get; init; }
	public string Error { get; init; }
	public decimal TotalBefore { get; init; }
	public decimal TotalAfter { get; init; }
	public int ItemsRecalculated { get; init; }
	public IReadOnlyList<TDocument> Changed { get; init; } = Array.Empty<TDocument>();

	/// <summary>
	/// Totals stay zero and Changed stays empty on a failure.
	/// </summary>
	public static BidRecalculationOutcome Failed(string error)
		=> new() { Succeeded = false, Error = error };
}
