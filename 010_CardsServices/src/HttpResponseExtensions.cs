/*
 * Turns HTTP API responses holding lists of JSON document rows into typed models, and wraps the
 * bid, bid-nest, report and scope-snippet endpoints that produce them. A service posts or queries,
 * ConvertContent reads the body into rows, and Convert keeps the rows an accept predicate allows
 * and deserializes each with the shared DocumentReadOptions. Rows that throw are counted in
 * UnreadableRowScope and sent as one UnreadableRowsException per call. Bid loads return mixed
 * document types, which BidFunctionService.Convert maps by docType, rebuilding legacy drawing rows
 * as groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Documents.Authorization;
using Microsoft.AspNetCore.SignalR.Client;
using Calteto.Services;
using Calteto.Repository;
using Calteto.Tools;



namespace Cards.Services
{
	public static class HttpResponseExtensions
	{
		/// <summary>
		/// Per-row options used by Convert; ConvertContent reads the outer list with default
		/// serializer options, so only the row-level deserialization sees these.
		/// </summary>
		internal static readonly JsonSerializerOptions DocumentReadOptions =
			CosmosJsonOptions.Create();
		/// <summary>
		/// A body of JSON null becomes an empty list so Convert sees no rows; a body that is not
		/// valid JSON still throws from ConvertContent.
		/// </summary>
		public static async Task<IList<T>> SafeConvertMany<T>(this HttpResponseMessage res) =>
		ConvertMany<T>((await res.ConvertContent<List<JsonDocument>>()
			?? new List<JsonDocument>()));

		// Projected reads return partial documents - match them only by the document
		// types they are a projection of, and key them as those types.
		public static async Task<IList<T>> SafeConvertProjection<T>(
			this HttpResponseMessage res, params string[] names) =>
			ConvertProjection<T>((await res.ConvertContent<List<JsonDocument>>()
				?? new List<JsonDocument>()), names);

		/// <summary>
		/// The first projection name labels failure reports, falling back to T's name; with names
		/// ("bid","bidPrice"), rows tagged either type or untagged are read, and failures are
		/// labelled "bid" unless the row carries its own docType.
		/// </summary>
		public static IList<T> ConvertProjection<T>(
			this IEnumerable<JsonDocument> rows, params string[] names) =>
			Convert<T>(rows, row => AcceptsProjectedRow(row, names),
				names.FirstOrDefault() ?? typeof(T).Name);

		/// <summary>
		/// Accepts rows whose docType equals T's class name exactly, plus untagged rows without an
		/// "id" key; a row tagged "bidPrice" is skipped when T is bid.
		/// </summary>
		public static IList<T> ConvertMany<T>(this IEnumerable<JsonDocument> rows) =>
			Convert<T>(rows, x => AcceptsDiscriminator(x, typeof(T).Name), typeof(T).Name);

		/// <summary>
		/// Rows of a query page as T, by the same rules as <see cref="ConvertMany{T}"/>.
		/// </summary>
		public static IList<T> SafeConvert<T>(this IEnumerable<JsonDocument> rows) =>
			ConvertMany<T>(rows ?? []);

		// A projected row qualifies when it carries no docType at all or one of
		// the document types it is a projection of.

		public static bool AcceptsProjectedRow(JsonDocument item, params string[] names)
		{
			// Arrays and scalars in the page are rejected before docType is read.
			if (item.RootElement.ValueKind != JsonValueKind.Object) return false;
			var type = item.docType;
			// Unlike AcceptsDiscriminator, an untagged row passes here even when it has an id.
			return type.Length == 0 || names.Contains(type);
		}

		/// <summary>
		/// The predicate decides which rows are attempted; docType is only the label used in
		/// reports, never a filter.
		/// </summary>
		private static IList<T> Convert<T>(
			IEnumerable<JsonDocument> rows, Func<JsonDocument, bool> accepts, string docType)
		{
			var result = new List<T>();
			// Counts every accepted row, including ones that deserialize to null and are dropped
			// without a report.
			var considered = 0;
			// Created on the first failure, so pages where every row reads need no list.
			List<string> unreadableRows = null;
			Exception firstException = null;
			foreach (var row in rows)
			{
				if (!accepts(row)) continue;
				considered++;

				// A matching row must deserialize into the expected model;
				// one that throws is reported rather than kept.
				try
				{
					var item = JsonSerializer.Deserialize<T>(row, DocumentReadOptions);
					if (item != null) result.Add(item);
				}
				catch (Exception ex)
				{
					(unreadableRows ??= new List<string>()).Add(UnreadableRow(row, docType, ex));
					// Only the first exception is kept as the cause; later failures survive only
					// as their formatted messages.
					firstException ??= ex;
				}
			}

			// Reporting after the loop gives one report per call: with 5 accepted rows of which 2
			// throw, the result has at most 3 items and the report says 2 of 5 considered.
			if (unreadableRows is { Count: > 0 })
			{
				UnreadableRowScope.Add(unreadableRows.Count);
				// With no current error service only the scope count records the failure; the send
				// task is not awaited, so the rows return without waiting for it.
				ErrorServiceFactory.Current?.SendAsync(
					new UnreadableRowsException(docType, considered, unreadableRows, firstException));
			}

			return result;
		}

		/// <summary>
		/// Formats one failure line, e.g. an untagged row without id failing at $.quan while read
		/// as bid gives "bid (no id) at $.quan: " plus the exception message.
		/// </summary>
		private static string UnreadableRow(JsonDocument row, string docType, Exception ex)
		{
			var type = row.docType.Length > 0 ? row.docType : docType;
			var id = row.Id.Length > 0 ? row.Id : "(no id)";
			var path = ex is JsonException jsonEx && !string.IsNullOrEmpty(jsonEx.Path)
				? $" at {jsonEx.Path}" : "";
			return $"{type} {id}{path}: {ex.Message}";
		}

		// Customer and vendor lookups both deserialize the business model; each
		// accepts business rows and the rows tagged with its own type.
		public static async Task<IList<business>> SafeConvertCustomers(this HttpResponseMessage res) =>
			Convert<business>((await res.ConvertContent<List<JsonDocument>>()
				?? new List<JsonDocument>()), item => AcceptsDiscriminator(item, "business", "customer"), "customer");

		/// <summary>
		/// Same as the customer variant, but with the "vender" tag, which also labels failures.
		/// </summary>
		public static async Task<IList<business>> SafeConvertVendors(this HttpResponseMessage res) =>
			Convert<business>((await res.ConvertContent<List<JsonDocument>>()
				?? new List<JsonDocument>()), item => AcceptsDiscriminator(item, "business", "vender"), "vender");

		/// <summary>
		/// Accepts rows tagged with either type's name but deserializes every accepted row as T and
		/// labels failures with T's name.
		/// </summary>
		public static async Task<IList<T>> SafeConvertMany<T,T2>(this HttpResponseMessage res) =>
			Convert<T>((await res.ConvertContent<List<JsonDocument>>() ?? new List<JsonDocument>()), item => AcceptsDiscriminator(item, typeof(T).Name, typeof(T2).Name), typeof(T).Name);

		/// <summary>
		/// The status code is not checked; an error body is deserialized like any other, and one
		/// that is not valid JSON for T throws.
		/// </summary>
		public static async Task<T> ConvertContent<T>(this HttpResponseMessage res)
		{
			var cont = await res.Content.ReadAsStringAsync();

			var item = System.Text.Json.JsonSerializer.Deserialize<T>(cont);
			return item;
		}

		/// <summary>
		/// Name comparison is exact and case-sensitive; with names ("business","customer") a row
		/// tagged "customer" passes and one tagged "vender" does not.
		/// </summary>
		public static bool AcceptsDiscriminator(JsonDocument item, params string[] names)
		{
			if (item.RootElement.ValueKind != JsonValueKind.Object) return false;
			var type = item.docType;
			// Empty docType = a projected row that carries no type tag at all.
			if (type.Length == 0) return !item.ContainsKey("id");
			foreach (var name in names)
			{
				if (type == name) return true;
			}
			return false;
		}

		/// <summary>
		/// No docType filtering and no per-row capture: one row that fails to deserialize throws
		/// for the whole response.
		/// </summary>
		public static async Task<IList<T>> UnSafeConvertMany<T>(this HttpResponseMessage res) =>
		await res.ConvertContent<List<T>>()
		?? new List<T>();

	}

	/// <summary>
	/// Reads bidNest documents by the bidId field, passing the optional stamp through to the base
	/// Query.
	/// </summary>
	public class BidNestService : QueryService<bidNest>
	{
		public BidNestService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

		public async Task<IEnumerable<bidNest>> LoadBid(string bidId, DateTime? stamp = null)
		{
			var loadparameters = this.Query(stamp).Add<bidNest>("bidId", bidId);
			return await QueryServiceEx.Execute<bidNest>(loadparameters);
		}
	}

	/// <summary>
	/// Thrown when the API refuses to return a bid because the signed-in
	/// user does not have access to it (HTTP 401 from <c>BidId</c>). Typed so callers
	/// can show a friendly "no access" message instead of a generic failure.
	/// </summary>
	public sealed class BidAccessDeniedException : Exception
	{
		public const string DisplayMessage = "You don't have access to this bid.";
		public BidAccessDeniedException() : base(DisplayMessage) { }
	}

	/// <summary>
	/// Endpoint URLs are composed from BaseURL when the instance is built; the load methods post
	/// LoadParameters and map the mixed rows through Convert.
	/// </summary>
	public class BidFunctionService : QueryService<bid>, IBidFunctionService
	{
		private readonly string LoadBidConnection = $"{BaseURL}LoadBid";
		private readonly string LoadBidPriceURL = $"{BaseURL}LoadBidPrice";
		private readonly string LoadBidsConnection = $"{BaseURL}LoadBids";
		private readonly string NewBidConnection = $"{BaseURL}NewBid";
		private readonly string BidExistsConnection = $"{BaseURL}BidExists";
		private readonly string FindBidsConnection = $"{BaseURL}FindBids";
		private readonly string BidPinsConnection = $"{BaseURL}BidPins";
		private readonly string DeleteBidConnection = $"{BaseURL}DeleteBid";
		private readonly string BidIdConnection = $"{BaseURL}BidId";
		private readonly string JobBidURL = $"{BaseURL}JobBids";
		private readonly string BidChildrenURL = $"{BaseURL}GetBidChildren";

		public BidFunctionService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

		/// <summary>
		/// Returns typed objects for each row Convert recognises; rows it maps to null are left
		/// out.
		/// </summary>
		public async Task<IEnumerable<object>> LoadBid(string bidId)
		{
			var loadParameters = new LoadParameters { DocId = bidId };
			var res = await (await LoadBid(loadParameters)).UnSafeConvertMany<JsonDocument>();
			return ConvertJObjects(res);
		}
		/// <summary>
		/// Same request as LoadBid, but the rows come back unmapped.
		/// </summary>
		public async Task<IEnumerable<JsonDocument>> LoadBidRaw(string bidId)
		{
			var loadParameters = new LoadParameters { DocId = bidId };
			return await (await LoadBid(loadParameters)).UnSafeConvertMany<JsonDocument>();
		}
		/// <summary>
		/// An empty id returns nothing without a request; the type filter asks the API for only the
		/// price hierarchy types.
		/// </summary>
		public virtual async Task<IEnumerable<object>> LoadBidPrice(string priceId)
		{
			if(priceId.IsEmpty()) return Array.Empty<object>();

			var loadParameters = new LoadParameters { DocId = priceId, TypeFilter = TypeQueryFilters.BidPriceHierarchyTypeFilters().ToList() };
			var res = await (await PostAsync(LoadBidPriceURL, loadParameters)).UnSafeConvertMany<JsonDocument>();
			return ConvertJObjects(res);
		}
		/// <summary>
		/// A null item or empty id, or a non-success status, yields an empty result instead of an
		/// exception.
		/// </summary>
		public async Task<IEnumerable<object>> LoadBidChildren(IBidItem item)
		{
			var id = item?.Id;
			if(id == null || id.IsEmpty()) return Array.Empty<object>();
			var res = await PostAsync($"{BidChildrenURL}/{id}");
			if(!res.IsSuccessStatusCode)
				return Array.Empty<object>();
			var convert = await res.UnSafeConvertMany<JsonDocument>();
			return ConvertJObjects(convert);
		}
		/// <summary>
		/// Reads the body directly; a JSON null list is handled by ConvertJObjects returning an
		/// empty sequence.
		/// </summary>
		public async Task<IEnumerable<object>> LoadBid(string bidId, DateTime stamp)
		{
			var loadParameters = new LoadParameters { DocId = bidId, TimeStamp = stamp };
			var load = await LoadBid(loadParameters);
			var cont = await load.Content.ReadAsStringAsync();

			var res = System.Text.Json.JsonSerializer.Deserialize<List<JsonDocument>>(cont);
			return ConvertJObjects(res);
		}

		/// <summary>
		/// When the filtered load succeeds but returns no prices, falls back to loading the whole
		/// bid and picking the price objects; a failed status gives an empty result.
		/// </summary>
		public async Task<IEnumerable<bidPrice>> LoadBidPrices(string bidId)
		{
			var loadParameters = new LoadParameters { TypeFilter = new List<string> { nameof(bidPrice) }, DocId = bidId };
			var res = await LoadBid(loadParameters);
			var cont = await res.Content.ReadAsStringAsync();

			if(res.IsSuccessStatusCode)
			{
				var prices = System.Text.Json.JsonSerializer.Deserialize<List<bidPrice>>(cont);
				if(prices.Any())
					return prices;
				return await LoadandSaveBidThenPrices(bidId);
			}
			return Array.Empty<bidPrice>();
		}
		/// <summary>
		/// Keeps only bidPrice results of Convert, which also includes rows tagged "bidAlternate",
		/// since Convert reads those as bidPrice.
		/// </summary>
		private async Task<IEnumerable<bidPrice>> LoadandSaveBidThenPrices(string bidId)
		{
			var priceItem = await LoadBid(bidId);
			var bidPrices = new List<bidPrice>();
			foreach(var item in priceItem)
			{
				if(item is bidPrice price)
					bidPrices.Add(price);
			}
			return bidPrices;
		}

		/// <summary>
		/// A 401 becomes BidAccessDeniedException; other failures give null; success returns the
		/// body text with no JSON decoding.
		/// </summary>
		public async Task<string> BidId(string bidnumber)
		{
			var urlString = BidIdConnection + "/" + bidnumber;
			var response = await GetAsync(urlString);
			if(response.StatusCode == HttpStatusCode.Unauthorized)
				throw new BidAccessDeniedException();
			return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null;
		}

		/// <summary>
		/// Only 200 counts as deleted, so another success status returns false; a null bid sends no
		/// request.
		/// </summary>
		public async Task<bool> DeleteBid(bid b)
		{
			if(b != null)
			{
				var urlString = DeleteBidConnection + "/" + b.Id;
				var res = await PostAsync(urlString);
				return res.StatusCode == HttpStatusCode.OK;
			}
			return false;
		}

		/// <summary>
		/// The body is read whatever the status; a JSON null body gives an empty list.
		/// </summary>
		public async Task<IEnumerable<bidPin>> LoadBidPins()
		{
			var res = await GetAsync(BidPinsConnection);
			var con = await res.Content.ReadAsStringAsync();
			if(con != null)
				return System.Text.Json.JsonSerializer.Deserialize<List<bidPin>>(con)
					?? new List<bidPin>();
			return Array.Empty<bidPin>();
		}

		/// <summary>
		/// Looks up by the "number" field and returns a single match through ExecuteOne.
		/// </summary>
		public async Task<bid> GetBid(string bidno)
		{
			var q = this.Query().Add<bid>("number", bidno);
			return await QueryServiceEx.ExecuteOne<bid>(q);
		}
		public async Task<bid> GetBidFromId(string bidid)
		{
			var q = this.Query().Add<bid>("Id", bidid);
			return await QueryServiceEx.ExecuteOne<bid>(q);
		}

		public async Task<IEnumerable<bid>> JobBids(string jobid, string number, IEnumerable<string> bidnumbers)
		{
			// A null bidnumbers list is sent as an empty list.
			var bidparameters = new JobBidQueryParameters { JobId = jobid, JobNumber = number, BidNumbers = bidnumbers?.ToList() ?? new List<string>() };
			var res = await PostAsJsonAsync(JobBidURL, bidparameters);
			return await res.SafeConvertMany<bid>();
		}

		public async Task<bid> GetNewBid()
		{
			return await NewItem<bid>(NewBidConnection);
		}

		/// <summary>
		/// A null input gives an empty sequence; rows Convert maps to null are dropped.
		/// </summary>
		public IEnumerable<object> ConvertJObjects(IEnumerable<JsonDocument> docs)
		{
			if(docs == null) return Array.Empty<object>();
			var res = new List<object>();
			foreach(var doc in docs)
			{
				var obj = Convert(doc);
				if(obj != null)
					res.Add(obj);
			}
			return res;
		}

		public async Task<IEnumerable<bid>> FindBids(BidQueryParameters parameters)
		{
			var res = await PostFindAsync(FindBidsConnection, parameters);
			return await res.SafeConvertMany<bid>();
		}

		/// <summary>
		/// Maps by the docType tag with default serializer options: "bidAlternate" and bidPrice
		/// rows both become bidPrice, bidLink and bidItemLink rows both become bidItemLink,
		/// bidDrawing rows are rebuilt as bidGroup, and listed pin, job and sov types as well as
		/// unknown tags give null.
		/// </summary>
		public object Convert(JsonDocument doc)
		{
			return doc.docType switch {
				nameof(bid) => 						System.Text.Json.JsonSerializer.Deserialize<bid>(doc),
				"bidAlternate" => 	System.Text.Json.JsonSerializer.Deserialize<bidPrice>(doc),
				nameof(bidPrice) => 		  System.Text.Json.JsonSerializer.Deserialize<bidPrice>(doc),
				nameof(bidDrawing) => 		ConvertToBidGroup(System.Text.Json.JsonSerializer.Deserialize<oldBidDrawing>(doc)),
				nameof(bidAssembly) => 		ConvertBidAssembly(doc),
				nameof(bidGroup) =>			System.Text.Json.JsonSerializer.Deserialize<bidGroup>(doc),
				nameof(bidPart) => 				System.Text.Json.JsonSerializer.Deserialize<bidPart>(doc),
				nameof(bidNest) => 				System.Text.Json.JsonSerializer.Deserialize<bidNest>(doc),
				nameof(bidItemLink) =>		System.Text.Json.JsonSerializer.Deserialize<bidItemLink>(doc),
				nameof(bidLink) =>				System.Text.Json.JsonSerializer.Deserialize<bidItemLink>(doc),
				nameof(bidNote) =>				System.Text.Json.JsonSerializer.Deserialize<bidNote>(doc),
				nameof(bidPin) or nameof(job) or nameof(jobExtra) or nameof(sovGroup) or nameof(sovPart) or
				nameof(sovPrice) or nameof(sovNest) => null,
				_ => null
			};
		}

		/// <summary>
		/// Reads the assembly as a bidGroup and calls RequestSave for parentId on it before
		/// returning it.
		/// </summary>
		private bidGroup ConvertBidAssembly(JsonDocument doc)
		{
			var grp = System.Text.Json.JsonSerializer.Deserialize<bidGroup>(doc);
			var needp = grp.NeedsSaving;
			grp.RequestSave(nameof(grp.parentId));
			var needs = grp.NeedsSaving;
			return grp;
		}

		/// <summary>
		/// Copies the drawing onto a new group between StartMapping and EndMapping, then calls
		/// AcceptChanges; bidAltId becomes parentId, number becomes mark, hoursPer becomes
		/// FieldHoursPer, quan is fixed at 1 and fob at false. A null drawing gives null.
		/// </summary>
		private bidGroup ConvertToBidGroup(oldBidDrawing dwg)
		{
			if(dwg != null)
			{
				var grp = new bidGroup();
				grp.StartMapping();
				grp.Id = dwg.Id;
				grp.bidId = dwg.bidId;
				grp.CompanyId = dwg.CompanyId;
				grp.createdBy = dwg.createdBy;
				grp.createdById = dwg.createdById;
				grp.createdOn = dwg.createdOn;
				grp.ETag = dwg.ETag;
				grp.hold = dwg.hold;
				grp.sortNumber = dwg.sortNumber;
				grp.timestamp = dwg.timestamp;
				grp.parentId = dwg.bidAltId;
				grp.quan = 1;
				grp.SeparatePrice = dwg.SeparatePrice;
				grp.mark = dwg.number;
				grp.fob = false;
				grp.ShopHoursPer = dwg.shopHoursPer;
				grp.ShopHoursType = dwg.shopHoursType;
				grp.FieldHoursPer = dwg.hoursPer;
				grp.FieldHoursType = dwg.fieldHoursType;
				grp.EndMapping();
				grp.AcceptChanges();
				return grp;
			}
			return null;
		}
		
		/// <summary>
		/// Every LoadParameters-based load goes through this single POST to the LoadBid endpoint.
		/// </summary>
		private async Task<HttpResponseMessage> LoadBid(LoadParameters dto)
		{
			return await PostAsync(LoadBidConnection, dto);
		}
		/// <summary>
		/// bidids must not be null, since ToArray is called on it directly.
		/// </summary>
		public async Task<IEnumerable<bid>> LoadBids(IEnumerable<string> bidids)
		{
			var dto = new LoadMultiParameters { DocIds = bidids.ToArray() };
			return await (await PostAsync(LoadBidsConnection, dto)).SafeConvertMany<bid>();
		}
		/// <summary>
		/// Only a 200 means the number exists; any other status reads as absent.
		/// </summary>
		public async Task<bool> BidExists(string bidNumber)
		{
			var urlString = BidExistsConnection + "/" + bidNumber;
			var response = await PostAsync(urlString);
			return response.StatusCode == HttpStatusCode.OK;
		}
		/// <summary>
		/// For "1234R2" with letter "R", the base is "1234" and it tries 1234R1, 1234R2 and so on,
		/// until BidExists reports one absent; then, if the user may save, a new bid with that
		/// number is saved and the saved copy returned, otherwise null.
		/// </summary>
		private async Task<bid> NextBidNumber(string bidNo, string letter)
		{
			int i = 1;
			var num = stripnumber(bidNo, letter);
			var created = false;
			while(!created)
			{
				var alt = $"{num}{letter}{i}";
				var exists = await BidExists(alt);
				if(!exists)
				{
					if(!BidSaveAuthorization.MaySave(User()))
						return null;
					var doc = new bid();
					doc.SetNewId();
					doc.number = alt;
					var save = await SaveDocument(doc);
					created = true;
					return save.Item2;
				}
				i++;
			}
			return null;
		}
		public async Task<bid> NextBidRevision(string bidNo) => await NextBidNumber(bidNo, "R");

		/// <summary>
		/// Cuts at the first occurrence of the letter only when it is past position 0: "1234R2"
		/// gives "1234", while "R12" is returned whole.
		/// </summary>
		private string stripnumber(string number, string letter)
		{
			var ind = number.IndexOf(letter);
			if(ind > 0)
				return number[..ind];
			return number;
		}
	}

	/// <summary>
	/// Displays as the number, a space, then the name.
	/// </summary>
	public class bidLink
	{
		public string Name { get; set; }
		public string Number { get; set; }
		public string Id { get; set; }

		public override string ToString()
		{
			return this.Number + " " + this.Name;
		}
	}

	/// <summary>
	/// Asks the API to render a bid report and return the PDF bytes.
	/// </summary>
	/// <remarks>
	/// The client POSTs its choices as a <see cref="RenderBidReportRequest"/>; the rendering
	/// itself runs on the API.
	/// </remarks>
	public class BidReportRenderService : BaseHttpService2
	{
		private readonly string RenderBidReportUrl = $"{BaseURL}RenderBidDxReport";

		public BidReportRenderService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc, true)
		{
		}

		/// <summary>
		/// POSTs a render request and returns the PDF bytes, or <c>null</c> when the API does
		/// not answer with a success status.
		/// </summary>
		public Task<byte[]> RenderPdfAsync(RenderBidReportRequest request)
			=> RenderPdfAsync(request, CancellationToken.None);

		/// <summary>
		/// A blank ReportName throws before any request; a non-success status gives null; the token
		/// is passed only to the body read.
		/// </summary>
		public async Task<byte[]> RenderPdfAsync(RenderBidReportRequest request, CancellationToken cancellationToken)
		{
			if(string.IsNullOrWhiteSpace(request.ReportName))
				throw new ArgumentException("Report name is required.", nameof(request));

			var response = await PostAsJsonAsync(RenderBidReportUrl, request);
			if(!response.IsSuccessStatusCode)
				return null;

			return await response.Content.ReadAsByteArrayAsync(cancellationToken);
		}
	}

	/// <summary>
	/// GetScopeSnippets runs the base Query() with no added conditions.
	/// </summary>
	public class ScopeSnippetService : QueryService<scopeSnippet>
	{
		public ScopeSnippetService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc) { }

		public async Task<IEnumerable<scopeSnippet>> GetScopeSnippets()
		{
			return await QueryServiceEx.Execute<scopeSnippet>(Query());
		}
	}
}
