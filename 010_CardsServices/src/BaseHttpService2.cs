/*
 * Base for client services that talk to a JSON document API over HTTP, and the place where
 * endpoint URLs, request building, authentication and status reporting meet. Every outgoing
 * request is made by CreateApiRequest and sent through SendWithTransientRetryAsync, which allows
 * one retry, and then through SendGatedAsync, which applies the per-URL 401 cooldown and the
 * bearer-token shape check before the shared HttpClient sends it. Query methods post
 * DynamicQueryParameters and convert the reply. Save methods first run the client-side checks
 * (persist, bid, time ticket, permission), then post, then sort the reply into success, 412
 * conflict or failure, all wrapped by SaveConflictRetry. Status text reaches the view through a
 * TMessenger resolved from the locator. SetScopes must have run before the first request, because
 * AuthRequest uses the authenticator it stores. When functional test mode is on, most paths return
 * catalog data or offline answers without touching the network.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Net;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using System.Text;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

/// <summary>
/// Derived services supply the token factory and locator. The base URL is static, so changing it
/// redirects every service instance at once, including ones already constructed.
/// </summary>
public abstract class BaseHttpService2 : IHaveLocator
{
    /// <summary>
    /// BaseConnection is the default target. ConfiguredBaseUrl remembers the last non-blank URL
    /// given to SetBaseURL(string), so the parameterless SetBaseURL can return to it after
    /// SetBaseURLDebug.
    /// </summary>
    private static readonly string BaseConnection = "https://api.tallyboard.example/api/";
    private static readonly string BaseConnectionDebug = "https://localhost:7067/api/";
    private static string ConfiguredBaseUrl = BaseConnection;
    public static string BaseURL { get; private set; } = BaseConnection;

    /// <summary>
    /// Restores BaseURL to the configured URL. This undoes SetBaseURLDebug without losing a custom
    /// URL set earlier.
    /// </summary>
    public static void SetBaseURL()
    {
        BaseURL = ConfiguredBaseUrl;
    }

    public static void SetBaseURL(string url) {
        // A null or blank argument does not clear anything: SetBaseURL("  ") keeps the configured
        // URL and just makes it current again.
        if (string.IsNullOrWhiteSpace(url))
        {
            BaseURL = ConfiguredBaseUrl;
            return;
        }

        // Only surrounding whitespace is removed. The endpoint properties append names directly,
        // so a URL without a trailing slash would run the endpoint name into its last path
        // segment.
        ConfiguredBaseUrl = url.Trim();
        BaseURL = ConfiguredBaseUrl;
    }

    /// <summary>
    /// Changes only the current BaseURL. ConfiguredBaseUrl is left as it was, so SetBaseURL()
    /// switches back.
    /// </summary>
    public  static void SetBaseURLDebug()
    {
        BaseURL = BaseConnectionDebug;
    }
    /// <summary>
    /// These are computed on every access rather than stored, so they follow any later change to
    /// BaseURL, even for services that already exist.
    /// </summary>
    private string SaveDocumentConnection => $"{BaseURL}SaveDocument";
    private string ForceSaveDocumentUrl => $"{BaseURL}ForceSaveDocument";
    private string DynamicQueryUrl => $"{BaseURL}QueryItems";
    private string TypeQueryUrl => $"{BaseURL}TypeQueryItems";
    protected string DeleteDocumentUrl => $"{BaseURL}DeleteDocument";
    /// <summary>
    /// Reference point for Ticks. Its Kind is unspecified, and the subtraction in Ticks ignores
    /// Kind.
    /// </summary>
    protected static readonly DateTime UnixEpoch = new(1970, 1, 1);

    /// <summary>
    /// Constructor for a controller in the Mobile/Web app
    /// </summary>
    public BaseHttpService2(ITokenProviderFactory factory, ILocator loc,bool standardScope=true)
    {
        // With standardScope false, _auth stays unset until the derived class calls SetScopes with
        // its own scopes. Any request sent before then reaches AuthRequest with no authenticator.
        _factory = factory;
        _loc = loc;
        if(standardScope)
            SetScopes();
    }
 
    /// <summary>
    /// The current user is read from the locator's Current on every call rather than cached, so it
    /// reflects sign-in changes.
    /// </summary>
    protected user User() => _loc.Current.CurrentUser();

    private ITokenProviderFactory _factory;
    private IRequestAuthenticator _auth;
    /// <summary>
    /// With no arguments this asks the factory for an authenticator with an empty scope list. Each
    /// call replaces the authenticator used by every later request from this instance.
    /// </summary>
    protected void SetScopes(params string[] scopes) => _auth= _factory.GetAuthenticator(scopes);
    /// <summary>
    /// a generic post in JSON format
    /// </summary>
    /// <remarks>throws if the object is null</remarks>
    /// <typeparam name="T"></typeparam>
    /// <param name="url"></param>
    /// <param name="obj"></param>
    /// <returns>the response message</returns>
    protected async Task<HttpResponseMessage> PostAsJsonAsync<T>(string url, T obj)
    {
        // Null is refused before any counting or sending, with an exception rather than a status
        // code.
        if (obj == null)
            throw new ArgumentNullException(nameof(obj));

        postcounter++;
        try
        {
            // The lambda builds a fresh HttpRequestMessage for each attempt, because HttpClient
            // will not send the same request message twice.
            return await SendWithTransientRetryAsync(() =>
            {
                HttpRequestMessage req = CreateApiRequest(HttpMethod.Post, url);
                req.Content = JsonContent(obj);
                return req;
            });
        }
        catch (Exception e)
        {
            // Every failure is reported through the locator. An unreachable server becomes an
            // HttpRequestException with a fixed message. Any other exception ends in the 408
            // answer below, so the caller sees a status code instead.
            await Locator.SendErrorAsync(new Exception("Error posting to " + url, e));
            if (HttpUserMessage.IsUnreachable(e))
                throw new HttpRequestException("Couldn't reach the server.", e);
        }
        // This synthetic 408 has no content and never came from the server.
        return new HttpResponseMessage(HttpStatusCode.RequestTimeout);
    }

    /// <summary>
    /// executes a document structured query from the server
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public async Task<IList<JsonDocument>> DynamicQuery(
        DynamicQueryParameters p)
    {
        // In functional test mode the untyped query returns an empty list without any request.
        if (FunctionalTestMode.IsEnabled)
            return new List<JsonDocument>();

        // The parameters are posted as given, with DocType left untouched, and the body is
        // converted into a list of JsonDocument.
        return await (await PostAsync(DynamicQueryUrl, p)).ConvertContent<List<JsonDocument>>();
    }

    /// <summary>
    /// executes a document structured query from the server
    /// </summary>
    /// <remarks>The underlying data may have been hydrated into various subclasses.  To get a list of the the specific class that you want, you need to know the type name.</remarks>
    /// <typeparam name="T"></typeparam>
    /// <param name="p"></param>
    /// <returns></returns>
    public async Task<IList<T>> DynamicQuery<T>(
        DynamicQueryParameters p)
    {

        // Uses the type query endpoint, so the timecard check in the two-argument overload can
        // apply.
        return await DynamicQuery<T>(p, TypeQueryUrl);
    }

    /// <summary>
    /// executes a document structured query from the server
    /// </summary>
    /// <remarks>The underlying data may have been hydrated into various subclasses.  To get a list of the the specific class that you want, you need to know the type name.</remarks>
    /// <typeparam name="T"></typeparam>
    /// <param name="p"></param>
    /// <returns></returns>
    public async Task<IList<T>> DynamicQuery<T>(
        DynamicQueryParameters p, string URL)
    {
        // In test mode, results come from FunctionalTestCatalog instead of the server.
        if (FunctionalTestMode.IsEnabled)
            return FunctionalTestCatalog.Query<T>(p);

        // This overwrites DocType on the caller's own parameters object with T's simple name. For
        // example, DynamicQuery<timecard> sets "timecard", which is the exact value the read check
        // below looks for.
        p.DocType = typeof(T).Name;
        if (SkipUnauthorizedTimecardRead(p))
            return new List<T>();

        // The response is awaited first, then converted into T instances with SafeConvertMany.
        return await (await PostAsync(URL, p)).SafeConvertMany<T>();
    }

    /// <summary>
    /// executes a document structured query from the server
    /// </summary>
    /// <remarks>The underlying data may have been hydrated into various subclasses. To get a list of the the specific class that you want, you need to know the type name.</remarks>
    /// <remarks>Warning, this call bypasses a lot of checks built in for typed data requests. know what you are doing. you can return unhydrated document data if this is used directly without the type Qualifier. i.e. it returns a selected group of properties.</remarks>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TRES"></typeparam>
    /// <param name="p"></param>
    /// <returns></returns>
    public async Task<IList<TRES>> DynamicQuery<T, TRES>(
    DynamicQueryParameters p)
    {
        // Uses the type query endpoint and lets DocType be overwritten with T's name.
        return await DynamicQuery<T, TRES>(p, TypeQueryUrl);
    }
    /// <summary>
    /// executes a document structured query from the server
    /// </summary>
    /// <remarks>The underlying data may have been hydrated into various subclasses.  To get a list of the the specific class that you want, you need to know the type name.</remarks>
    /// <remarks>Warning, this call bypasses a lot of checks built in for typed data requests. know what you are doing. you can return unhydrated document data if this is used directly without the type Qualifier. i.e. it returns a selected group of properties.</remarks>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TRES"></typeparam>
    /// <param name="p"></param>
    /// <returns></returns>
    public async Task<IList<TRES>> DynamicQuery<T, TRES>(
     DynamicQueryParameters p, string URL)
    {
        // Passing true makes the three-argument overload stamp T's name into DocType.
        return await DynamicQuery<T, TRES>(p, URL, true);
    }
    /// <summary>
    /// Queries the server with the provided DynamicQueryParameters and returns a list of documents.
    /// </summary>
    /// <typeparam name="T">The type of the documents to query.</typeparam>
    /// <typeparam name="TRES">The result type for query.</typeparam>
    /// <param name="p">The DynamicQueryParameters object used to specify the query parameters.</param>
    /// <param name="URL">The URL of the server.</param>
    /// <param name="updatedoctype">Indicates whether to update the doctype parameter with the document type name.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains the list of documents.</returns>
    public async Task<IList<TRES>> DynamicQuery<T, TRES>(
     DynamicQueryParameters p, string URL, bool updatedoctype )
    {
        if (FunctionalTestMode.IsEnabled)
            return FunctionalTestCatalog.Query<T, TRES>(p);

        // When updatedoctype is false, the caller's DocType is kept, so the stored type may differ
        // from T.
        if (updatedoctype)
            p.DocType = typeof(T).Name;
        // The empty answer is given only when the URL is exactly the type query endpoint. For
        // example, a "timecard" query sent to DynamicQueryUrl still goes to the server.
        if (SkipUnauthorizedTimecardRead(p) && IsTypeQuery(URL))
            return new List<TRES>();

        HttpResponseMessage response = await PostAsync(URL, p);
        // A projection asks for selected properties only. Both type names are passed so the
        // converter can map those properties onto TRES.
        if (IsProjection(p))
            return await response.SafeConvertProjection<TRES>(typeof(T).Name, typeof(TRES).Name);

        return await response.SafeConvertMany<TRES>();
    }

    /// <summary>
    /// Same semantics as the strict query, but surfaces transport failures (e.g. HTTP 429) to the caller instead of swallowing them as an empty result.
    /// </summary>
    public async Task<IList<TRES>> DynamicQueryOrThrow<T, TRES>(
        DynamicQueryParameters p)
    {
        // Test mode answers from the catalog, exactly as the strict query does.
        if (FunctionalTestMode.IsEnabled)
            return FunctionalTestCatalog.Query<T, TRES>(p);

        // DocType is always overwritten here, and this path has no timecard read check.
        p.DocType = typeof(T).Name;
        // PostAsync turns non-reachability failures into a synthetic 408. That counts as a failure
        // status below, so it is thrown rather than returned as empty.
        HttpResponseMessage response = await PostAsync(TypeQueryUrl, p);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(HttpUserMessage.ForStatus(response.StatusCode), null, response.StatusCode);

        string json = await response.Content.ReadAsStringAsync();
        // A body of JSON null becomes an empty list instead of failing.
        List<JsonDocument> documents = JsonSerializer.Deserialize<List<JsonDocument>>(json) ?? new List<JsonDocument>();
        IList<TRES> results = IsProjection(p)
          ? documents.ConvertProjection<TRES>(typeof(T).Name, typeof(TRES).Name)
          : documents.ConvertMany<TRES>();

        // This separates "nothing matched" from "nothing readable". Three documents with zero
        // converted throws InvalidDataException, while zero documents returns an empty list.
        if (documents.Count > 0 && results.Count == 0)
            throw new InvalidDataException($"The server returned {documents.Count} {typeof(T).Name} rows, but none could be read.");

        return results;
    }

    /// <summary>
    /// A null or empty SelectProperties list means full documents are wanted.
    /// </summary>
    private static bool IsProjection(DynamicQueryParameters p) => p.SelectProperties != null && p.SelectProperties.Count > 0;

    /// <summary>
    /// Same semantics as the query, but returns the query results object and throws on a failed request.
    /// </summary>
    public async Task<QueryResults> DynamicQueryPartial<T>(
     DynamicQueryParameters p)
    {

        // Uses the type query endpoint.
        return await DynamicQueryPartial<T>(p, TypeQueryUrl);
    }

    public async Task<QueryResults> DynamicQueryPartial<T>(
     DynamicQueryParameters p, string URL)
    {
        // Test mode returns an empty results object rather than null.
        if (FunctionalTestMode.IsEnabled)
            return new QueryResults();

        p.DocType = typeof(T).Name;
        // A refused timecard read returns empty results instead of throwing, unlike a failed
        // request.
        if (SkipUnauthorizedTimecardRead(p))
            return new QueryResults();

        HttpResponseMessage response = await PostAsync(URL, p);
        // The message shown to the user comes from HttpUserMessage.ForStatus, and the status code
        // travels with the exception.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(HttpUserMessage.ForStatus(response.StatusCode), null, response.StatusCode);

        // A body that converts to null becomes an empty results object, so callers never receive
        // null.
        return await response.ConvertContent<QueryResults>() ?? new QueryResults();
    }

    /// <summary>
    /// a query string builder based on a list of key/value pairs
    /// </summary>
    /// <param name="url"></param>
    /// <param name="queryParameters"></param>
    /// <returns></returns>
    protected string QueryParameters(string url, params (string,string)[] queryParameters)
    {
        // ToDictionary throws ArgumentException on a repeated key, so each name may appear only
        // once. For example, ("a","1") and ("a","2") together throw.
        var p2 = queryParameters.ToDictionary(s => s.Item1, s => s.Item2);
        // AddQueryString URL-encodes each name and value, then appends them with '?' or '&'
        // depending on whether the URL already has a query.
        return QueryHelpers.AddQueryString(url, p2);
    }
    /// <summary>
    /// adds a parameter to a base URL
    /// </summary>
    /// <param name="url"></param>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    protected string QueryParameters(string url, string name, string value)
    {
     
        // The single pair is encoded and appended in the same way.
        return QueryHelpers.AddQueryString(url, name, value);
    }

    /// <summary>
    /// generic post of a byte array
    /// </summary>
    protected async Task<HttpResponseMessage> PostBytesAsync(string url,byte[] str)
    {
        // In test mode, SendWithTransientRetryAsync returns the offline 404 here before the lambda
        // runs.
        return await SendWithTransientRetryAsync(() =>
        {
            HttpRequestMessage req = CreateApiRequest(HttpMethod.Post, url);
            // Content is rebuilt over the same array for each attempt, because a failed attempt's
            // request is disposed along with its content. The media type is always PDF, whatever
            // the bytes are.
            ByteArrayContent content = new ByteArrayContent(str);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
            req.Content = content;
            return req;
        });
    }
    /// <summary>
    /// a generic post of a stream
    /// </summary>
    protected async Task<HttpResponseMessage> PostStreamAsync(string url, Stream str, string contenttype="application/pdf")
    {
        // This path makes a single attempt with no transient retry, so it checks test mode and the
        // 401 gate itself.
        if (FunctionalTestMode.IsEnabled)
            return FunctionalTestOfflineResponse();

        // Checked before a client is even created. SendGatedAsync checks the gate again before
        // authenticating.
        if (ApiUnauthorizedGate.IsBlocked(url))
            return UnauthorizedResponse();

        // A client is taken from the factory for every call.
        HttpClient client = InitApiClient();
        HttpRequestMessage req = CreateApiRequest(HttpMethod.Post, url); ;
        // The caller's stream is wrapped, not copied. On SendGatedAsync's refusal paths the
        // request is disposed, and its content with it.
        var streamContent = new StreamContent(str);
        streamContent.Headers.ContentType = new MediaTypeHeaderValue(contenttype);
        req.Content = streamContent;
        return await SendGatedAsync(req, client);
    }

    /// <summary>
    /// a generic POST operation with NO DATA attached
    /// </summary>
    /// <returns>the response message</returns>
    protected async Task<HttpResponseMessage> PostAsync(string url)
    {
        // A bodiless POST. Each attempt gets a new request from the lambda.
        return await SendWithTransientRetryAsync(() => CreateApiRequest(HttpMethod.Post, url));
    }

    /// <summary>
    /// saves the native types as Documents, promoting properties as ints, strings, bools and dates in the process. (including overriding base classes)
    /// </summary>
    /// <remarks>Internally calls Save Document with the complete object graph</remarks>
    /// <typeparam name="T"></typeparam>
    /// <param name="doc"></param>
    /// <returns></returns>
    public Task<(HttpStatusCode,T,bool)> SaveDocument<T>(T doc)
    {
        // Goes through SaveWithMerge, then SaveConflictRetry, then InternalSaveDocument<T>. The
        // tuple holds the status, the resulting document and whether it counts as saved.
        return SaveWithMerge(doc, SaveDocumentConnection);
    }

    /// <summary>
    /// Saves an IDocument by its concrete runtime type, keeping the DocType metadata form posts need.
    /// </summary>
    public async Task<(HttpStatusCode, IDocument, bool)> SaveIDocument(IDocument doc)
    {
        (HttpStatusCode status, IDocument? returned, bool saved) = await SaveConflictRetry.Run<IDocument>(doc, _loc,
            (IDocument d) => InternalSaveDocument(d, SaveDocumentConnection));
        // The untyped core takes the type name from the runtime object. A null document from the
        // retry falls back to the one passed in.
        return (status, returned ?? doc, saved);
    }

    /// <summary>
    /// a shortcut to save many docs
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="docs"></param>
    /// <returns></returns>
    public async Task SaveDocuments<T>(IEnumerable<T> docs)
    {
        // Documents are saved one at a time, in order. An unsaved document is skipped and the loop
        // carries on to the next.
        foreach (var doc in docs)
        {
            (HttpStatusCode status, T returned, bool saved) = await SaveDocument(doc);
            if (!saved)
                continue;

            // The returned object may be a different instance, so its etag is copied back onto the
            // caller's object.
            if (doc is IDocument saved2)
                DocumentEtag.CopyReturned(saved2, returned as IDocument);
        }
    }

    /// <summary>
    /// Convenience helper to save a collection of untyped documents preserving runtime document types.
    /// </summary>
    public async Task SaveIDocuments(IEnumerable<IDocument> docs)
    {
        // Same pattern as SaveDocuments, keyed by the runtime type of each document.
        foreach (IDocument doc in docs)
        {
            (_, IDocument? returned, bool saved) = await SaveIDocument(doc);
            if(saved)
                DocumentEtag.CopyReturned(doc, returned);
        }
    }

    /// <summary>
    /// Shared save core. The plain save and the 412 retry both go through here, so the
    /// account and permission preflight cannot be skipped, and a save that fails for any
    /// reason besides a successfully stamped revision comes back unsaved.
    /// </summary>
    async Task<(HttpStatusCode, T, bool)> InternalSaveDocument<T>(T doc, string connection)
    {
        // A document that should not be persisted is reported as saved with OK, and nothing is
        // posted.
        if (!CardsAuthorization.ShouldPersistDocument(doc, typeof(T).Name))
            return (HttpStatusCode.OK, doc, true);

        //A bid save the current user may not make is refused client-side.
        if (RefuseUnauthorizedBidSave(doc, typeof(T).Name))
            return (HttpStatusCode.Forbidden, doc, false);

        //A time ticket that fails its week validation is refused client-side.
        if (RefuseTimeTicketOutsideWeek(doc))
            return (HttpStatusCode.BadRequest, doc, false);

        // The permission check runs only for a signed-in user and an IMainDocument. Other
        // documents, or a null user, skip straight to the post.
        user? u = _loc.Current.CurrentUser();
        if(u is not null && doc is IMainDocument idoc)
        {
            //businesses may become customers or vendors without being saved first
            if(doc is business b)
                b.EnsureKindFromId();

            // In this typed core the check also requires the document to be an IDocument.
            if(doc is IDocument nd && !await CardsAuthorization.SaveAuthorized(u, idoc))
            {
                // The message depends on whether the user is signed in and, for a business, on
                // whether it is a customer, a vendor or both.
                string message = BuildSaveAuthorizationMessage(doc, u);
                UpdateStatus(message);
                return (HttpStatusCode.Forbidden, doc, false);
            }
        }

        // A null document gets OK but unsaved, without any request.
        if (doc == null)
            return (HttpStatusCode.OK, doc, false);

        // An unreachable server throws out of the save. Other transport failures arrive as a
        // synthetic 408 and take the generic failure path below.
        HttpResponseMessage res = await PostAsJsonAsync(connection, doc);

        if (res.StatusCode == HttpStatusCode.OK) // Document is okay
        {
            // The server's copy becomes the result. If the body is JSON null, d is null and
            // SaveWithMerge falls back to the sent document.
            T? d = JsonSerializer.Deserialize<T>(await res.Content.ReadAsStringAsync());
            // The caller's own instance gets the new etag, even if the caller ignores the returned
            // copy.
            if (doc is IDocument sent)
                DocumentEtag.CopyReturned(sent, d as IDocument);
            return (res.StatusCode, d!, true);
        }
        if (res.StatusCode == HttpStatusCode.PreconditionFailed)//The version you have isn't the true version of this object
        {
            // A 412 body may be the server's current document or just a message. When it does not
            // parse, current stays default and the sent document is returned.
            string? body = res.Content == null ? null : await res.Content.ReadAsStringAsync();
            T? current = default;
            if (SaveClientMessages.LooksLikeDocument(body))
            {
                try { current = JsonSerializer.Deserialize<T>(body!); }
                catch (JsonException) { current = default; }
            }
            // The conflict is reported once here, and the save is returned as not saved.
            ReportPrecondition(body, doc!.GetType().Name);
            return (res.StatusCode, current ?? doc, false);
        }

        (string shown, string raygun) = await SaveFailureMessage(res, doc!.GetType().Name);
        // The report carries the stack at this point, since no exception was thrown.
        ErrorException e = new ErrorException(raygun, Environment.StackTrace);
        await _loc.SendErrorAsync(e);
        UpdateStatus(shown);

        // The saved flag follows IsSuccessStatusCode. A 204, for example, returns true with the
        // sent document rather than a server copy.
        return (res.StatusCode, doc, res.IsSuccessStatusCode);
    }

    /// <summary>
    /// Untyped save core, used when only the runtime type of the document is known.
    /// </summary>
    async Task<(HttpStatusCode, IDocument, bool)> InternalSaveDocument(IDocument doc, string connection)
    {
        // Type names come from the runtime object. A null document gives a null name.
        if (!CardsAuthorization.ShouldPersistDocument(doc, doc?.GetType().Name))
            return (HttpStatusCode.OK, doc, true);

        if (RefuseUnauthorizedBidSave(doc, doc?.GetType().Name))
            return (HttpStatusCode.Forbidden, doc, false);

        if (RefuseTimeTicketOutsideWeek(doc))
            return (HttpStatusCode.BadRequest, doc, false);

        // Unlike the typed core, the IMainDocument check here does not also require IDocument.
        user? u = _loc.Current.CurrentUser();
        if(u is not null && doc is IMainDocument idoc)
        {
            //businesses may become customers or vendors without being saved first
            if(doc is business b)
                b.EnsureKindFromId();

            if(!await CardsAuthorization.SaveAuthorized(u, idoc))
            {
                UpdateStatus(BuildSaveAuthorizationMessage(doc, u));
                return (HttpStatusCode.Forbidden, doc, false);
            }
        }

        if (doc == null)
            return (HttpStatusCode.OK, doc, false);

        // JsonContent takes object, so the serializer writes the runtime type's properties, not
        // only IDocument's.
        HttpResponseMessage res = await PostAsJsonAsync<IDocument>(connection, doc);

        if (res.StatusCode == HttpStatusCode.OK) // Document is okay
        {
            // The body is parsed generically and turned into a document with AsDocument. The 'as'
            // cast yields null for a non-IDocument, and SaveIDocument then falls back to the sent
            // document.
            IDocument? d = System.Text.Json.JsonDocument.Parse(await res.Content.ReadAsStringAsync()).AsDocument() as IDocument;
            DocumentEtag.CopyReturned(doc, d);
            return (res.StatusCode, d, true);
        }
        if (res.StatusCode == HttpStatusCode.PreconditionFailed)//The version you have isn't the true version of this object
        {
            // Same 412 handling as the typed core, but parsed generically.
            string? body = res.Content == null ? null : await res.Content.ReadAsStringAsync();
            IDocument? current = null;
            if (SaveClientMessages.LooksLikeDocument(body))
            {
                try { current = System.Text.Json.JsonDocument.Parse(body!).AsDocument() as IDocument; }
                catch (JsonException) { current = null; }
            }
            ReportPrecondition(body, doc.GetType().Name);
            return (res.StatusCode, current ?? doc, false);
        }

        (string shown, string raygun) = await SaveFailureMessage(res, doc.GetType().Name);
        // The error report carries the stack at this point.
        ErrorException e = new ErrorException(raygun, new StackTrace().ToString());
        await _loc.SendErrorAsync(e);
        UpdateStatus(shown);

        // As in the typed core, any 2xx other than 200 counts as saved, with the sent document
        // returned.
        return (res.StatusCode, doc, res.IsSuccessStatusCode);
    }

    /// <summary>
    /// Both messages are specific to the document, exactly like every other Business status.
    /// </summary>
    async Task<(string Shown, string Raygun)> SaveFailureMessage(HttpResponseMessage res, string documentType)
    {
        // The body is read only for 400 responses. Every other status builds both messages from
        // the status code and type name alone.
        string? body = null;
        if (res.StatusCode == HttpStatusCode.BadRequest && res.Content != null)
            body = await res.Content.ReadAsStringAsync();

        // The first message goes to the user's status panel, the second into the error report.
        return (SaveClientMessages.Failure(res.StatusCode, body, documentType),
            SaveClientMessages.RaygunFailure(res.StatusCode, body, documentType));
    }

    /// <summary>
    /// Inside a durable save the message is held, so a conflicted save ends with the
    /// record's own message instead of the retry toast. Outside one, the message is shown
    /// in the same status panel the other save failures use.
    /// </summary>
    void ReportPrecondition(string? body, string documentType)
    {
        // The wording depends on the 412 body and the document type.
        string message = SaveClientMessages.Precondition(body, documentType);
        // Inside a durable save the message is held for later instead of being shown now.
        if (SaveConflictRetry.ShouldHoldPreconditionStatus)
        {
            SaveConflictRetry.HoldPreconditionStatus(message);
            return;
        }

        UpdateStatus(message);
    }

    /// <summary>
    /// the main message to send to the view that informs the user of what is going on, or if there are problems
    /// </summary>
    /// <remarks>Nearly always forced as an error message, because that is what consumes the users attention, polluted debug console messages?</remarks>
    /// <param name="status"></param>
    /// <param name="error"></param>
    protected void UpdateStatus(string status, bool error = true)
    {
        // The messenger is resolved on every call rather than taken from the cached caller
        // property.
        TMessenger tm = _loc.Current.Resolve<TMessenger>();
        // Error defaults to true, so most status messages arrive flagged as errors.
        StatusUpdateMessage msg = new();
        msg.Error = error;
        msg.Description = status;
        tm.Send<StatusUpdateMessage>(msg);
    }

    /// <summary>
    /// Refuses a time ticket that fails its week validation, and tells the user why.
    /// </summary>
    bool RefuseTimeTicketOutsideWeek(object? doc)
    {
        // Anything that is not a TimeTicket passes. Validate returns null when the ticket is
        // valid.
        if (doc is not TimeTicket ticket) return false;
        string? problem = TimeTicketWeek.Validate(ticket);
        if (problem is null) return false;

        // The user sees a description built from the ticket and the problem, and the save is
        // refused.
        UpdateStatus(TimeTicketWeek.Describe(ticket, problem));
        return true;
    }

    /// <summary>
    /// Stops the client from even sending a bid save the current user may not make.
    /// </summary>
    bool RefuseUnauthorizedBidSave(object? doc, string declaredType)
    {
        // Either the runtime object or the declared type name is enough to count the document as a
        // bid.
        if (!BidSaveAuthorization.IsBidDocument(doc) && !BidSaveAuthorization.IsBidType(declaredType))
            return false;

        // Permission is judged against the current user from the locator.
        return !BidSaveAuthorization.MaySave(User());
    }

    bool SkipUnauthorizedTimecardRead(DynamicQueryParameters? parameters)
    {
        // The comparison is ordinal and case-sensitive, so "TimeCard" does not match. Null
        // parameters allow the read.
        if (!string.Equals(parameters?.DocType, "timecard", StringComparison.Ordinal))
            return false;

        return !CardsAuthorization.MayReadTimeCards(User());
    }

    /// <summary>
    /// This compares against the endpoint built from the current BaseURL, ignoring case. A URL
    /// built before BaseURL changed will not match.
    /// </summary>
    bool IsTypeQuery(string url) => string.Equals(url, TypeQueryUrl, StringComparison.OrdinalIgnoreCase);

    static string BuildSaveAuthorizationMessage<T>(T doc, user u)
    {
        // The sign-in prompt takes priority over the permission wording.
        if (!u.IsAuthenticated())
            return $"{doc?.GetType().Name}: Sign in to save your changes.";

        if (doc is business b)
        {
            // Customer only gives "Customers", vendor only gives "Vendors", and both or neither
            // gives "Customers or Vendors".
            string boardName = b.IsCustomer && !b.IsVendor
              ? "Customers"
              : b.IsVendor && !b.IsCustomer
                ? "Vendors"
                : "Customers or Vendors";

            return $"{doc?.GetType().Name}: You need {boardName} edit permission to save this record.";
        }

        return $"{doc?.GetType().Name}: You are not authorized to save this record.";

    }

    /// <summary>
    /// gets a newly created object from the server
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="Connection"></param>
    /// <returns></returns>
    protected async Task<T?> NewItem<T>(string Connection) where T : class
    {
        // Any status other than 200 gives null. In test mode GetAsync yields the offline 404, so
        // this returns null.
        HttpResponseMessage res2 = await GetAsync(Connection);
        if (res2.StatusCode == HttpStatusCode.OK)
            return JsonSerializer.Deserialize<T>(await res2.Content.ReadAsStringAsync());
        return default(T);
    }

    /// <summary>
    /// Make a generic call to the API service with optional data, authenticating each attempt
    /// </summary>
    protected async Task<HttpResponseMessage> GetAsync(string url)
    {
        // Unlike the POST helpers, every failure here is thrown, never turned into a 408.
        try
        {
            return await SendWithTransientRetryAsync(() => CreateApiRequest(HttpMethod.Get, url));
        }
        // you have basically died
        catch (Exception e)
        {
            // An unreachable server gets a fixed message. Anything else is wrapped with the URL
            // for context.
            if (HttpUserMessage.IsUnreachable(e))
                throw new HttpRequestException("Couldn't reach the server.", e);

            throw new Exception("Error making request to " + url, e);
        }
    }

    /// <summary>
    ///  makes a call to the API service, expects a json response of an array of json documents
    /// </summary>
    /// <remarks>the service isn't expected to force the proper document type</remarks>
    /// <param name="url"></param>
    /// <returns></returns>
    protected async Task<IEnumerable<JsonDocument>?> GetJsonAsync(string url)
    {
        HttpResponseMessage res = await GetAsync(url);

        // Only a 200 is parsed. A JSON null body makes this return null, while any other status
        // returns an empty array.
        if (res.StatusCode == HttpStatusCode.OK)
        {
            return (JsonSerializer.Deserialize<List<JsonDocument>>(await res.Content.ReadAsStringAsync()));
        }
        return Array.Empty<JsonDocument>();
    }

    protected async Task<HttpResponseMessage> PostAsync(string url,object content)
    {
        try
        {
            // Same flow as PostAsJsonAsync without the null check. A null content serializes to
            // the literal null.
            return await SendWithTransientRetryAsync(() =>
            {
                HttpRequestMessage req = CreateApiRequest(HttpMethod.Post, url);
                req.Content = JsonContent(content);
                return req;
            });
        }
        // you have died
        catch (Exception e)
        {
            await Locator.SendErrorAsync(new Exception("Error posting to " + url, e));

            if (HttpUserMessage.IsUnreachable(e))
                throw new HttpRequestException("Couldn't reach the server.", e);
        }
        // Synthetic 408 for failures that were caught but not unreachable.
        return new HttpResponseMessage(HttpStatusCode.RequestTimeout);
    }
    /// <summary>
    /// Counts ticks from 1970-01-01. Dates before it give negative values. For example, 1970-01-02
    /// gives 864,000,000,000.
    /// </summary>
    public long Ticks(DateTime date) => (date - UnixEpoch).Ticks;

    /// <summary>Test seam: replaces the gateway-retry delay so unit tests do not wait for real back-off.</summary>
    internal Func<TimeSpan, Task>? GatewayRetryDelay { get; set; }

    /// <summary>
    /// Like PostAsync, but retried through the gateway retry policy.
    /// </summary>
    /// <remarks>
    /// This is the path used by unique lookups that run as a person is typing (identity,
    /// email, etc). Without retry they fail on the first hiccup and the UI reports
    /// "not found" instead of asking again.
    /// </remarks>
    protected Task<HttpResponseMessage> PostFindAsync(string url, object content)
        => HttpGatewayRetry.ExecuteAsync(() => PostAsync(url, content), GatewayRetryDelay);

    /// <summary>
    /// In test mode the catalog supplies the offline value.
    /// </summary>
    protected async Task<T?> GetAsync< T>(string url)
    {
        if (FunctionalTestMode.IsEnabled)
            return FunctionalTestCatalog.OfflineGet<T>();

        return await (await GetAsync(url)).ConvertContent<T>();
    }
    /// <summary>
    /// These have no test-mode branch of their own, so in test mode they convert the offline 404
    /// answer.
    /// </summary>
    protected async Task<IEnumerable<T>> GetManyAsync<T>(string url) => await (await GetAsync(url)).SafeConvertMany<T>();
    protected async Task<IEnumerable<business>> GetCustomersAsync(string url) => await (await GetAsync(url)).SafeConvertCustomers();
    protected async Task<IEnumerable<business>> GetVendorsAsync(string url) => await (await GetAsync(url)).SafeConvertVendors();

    /// <summary>
    /// converts a response message to a document object or null.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="res"></param>
    /// <returns></returns>
    protected async Task<T?> SafeConvert<T>(HttpResponseMessage res) where T:IDocument
    {
        // Only a successful response is read. Its docType must equal T's simple name exactly, or
        // default is returned.
        if (res.IsSuccessStatusCode)
        {
            try
            {
                string s = await res.Content.ReadAsStringAsync();
                JsonDocument jd = System.Text.Json.JsonDocument.Parse(s);
                string dt = typeof(T).Name;
                if (jd != null && jd.docType == dt)
                    return JsonSerializer.Deserialize<T>(jd, HttpResponseExtensions.DocumentReadOptions);
            }
            catch(Exception e)
            {
                // Parse and conversion errors are reported, and default is returned.
                await Locator.SendErrorAsync(e);
            }
        }
        return default;
    }

    /// <summary>
    /// Creates the client without disposing it so retries and gated requests can reuse it.
    /// </summary>
    private HttpClient InitApiClient()
    {
        // SendWithTransientRetryAsync creates the client lazily and reuses it for both of its
        // attempts.
        HttpClient client = _factory.CreateClient();
        return client;
    }

    /// <summary>
    /// Stand-in answer for the functional test harness: a document read that does not exist
    /// while offline.
    /// </summary>
    private static HttpResponseMessage FunctionalTestOfflineResponse()
    {
        // The "{}" body lets converters read valid JSON rather than an empty body.
        return new HttpResponseMessage(HttpStatusCode.NotFound)
        {
            Content = new StringContent("{}", Encoding.UTF8, "application/json")
        };
    }

    /// <summary>
    /// Single outbound request boundary. HTTP/2 is preferred but optional, so a server
    /// that only negotiates HTTP/1.1 downgrades instead of rejecting the call.
    /// </summary>
    private static HttpRequestMessage CreateApiRequest(HttpMethod method, string url)
    {
        return new HttpRequestMessage(method, url)
        {
            Version = HttpVersion.Version20,
            VersionPolicy = HttpVersionPolicy.RequestVersionOrHigher
        };
    }

    private async Task<HttpResponseMessage> SendWithTransientRetryAsync(Func<HttpRequestMessage> createRequest)
    {
        // Test mode returns before any client or request is created.
        if (FunctionalTestMode.IsEnabled)
            return FunctionalTestOfflineResponse();

        HttpClient? client = null;

        Exception? last = null;
        // At most two attempts are made. Only a transient failure on the first attempt is caught;
        // anything thrown on the second escapes directly.
        for (int attempt = 0; attempt < 2; attempt++)
        {
            HttpRequestMessage req = createRequest();
            try
            {
                // The client is created on the first attempt and kept for the retry.
                client ??= InitApiClient();
                return await SendGatedAsync(req, client);
            }
            catch (Exception e) when (attempt == 0 && HttpTransientFailurePolicy.IsTransient(e))
            {
                last = e;
                // The failed request is disposed before the next attempt builds a new one.
                req.Dispose();
            }
        }
        throw last ?? new HttpRequestException("HTTP request failed after retry.");
    }

    /// <summary>
    /// Authenticate, then send, honoring the per-Uri 401 cooldown.
    /// A request without a well-formed bearer token is not sent and is answered with 401.
    /// The url is put on cooldown when authentication fails or a malformed Authorization
    /// header was set.
    /// </summary>
    private async Task<HttpResponseMessage> SendGatedAsync(HttpRequestMessage msg, HttpClient client)
    {
        // A URL on cooldown gets a synthetic 401 without the authenticator being called.
        if (ApiUnauthorizedGate.IsBlocked(RequestUrl(msg)))
        {
            msg.Dispose();
            return UnauthorizedResponse();
        }

        try
        {
            // The authenticator is expected to set the Authorization header on the message.
            await AuthRequest(msg);
            // If any Authorization value was set but is malformed, the URL goes on cooldown. If no
            // header was set at all, the call still gets a 401, but no cooldown starts.
            if (!HasWellFormedBearer(msg))
            {
                if (HasAuthorizationHeader(msg))
                    ApiUnauthorizedGate.Block(RequestUrl(msg));

                msg.Dispose();
                return UnauthorizedResponse();
            }

            // The server's own response is returned as is. A real 401 from the server does not
            // start the cooldown here.
            return await client.SendAsync(msg);
        }
        catch (ApiAuthenticationRequiredException)
        {
            // An authentication-required failure puts the URL on cooldown and is answered locally.
            ApiUnauthorizedGate.Block(RequestUrl(msg));
            msg.Dispose();
            return UnauthorizedResponse();
        }
    }

    private static HttpResponseMessage UnauthorizedResponse()
    {
        return new HttpResponseMessage(HttpStatusCode.Unauthorized);
    }

    private static string? RequestUrl(HttpRequestMessage msg)
    {
        Uri? uri = msg.RequestUri;
        // An absolute URI gives its full string. A relative URI falls back to ToString, and a
        // missing URI gives null.
        return uri is { IsAbsoluteUri: true } ? uri.AbsoluteUri : msg.RequestUri?.ToString();
    }

    private static bool HasAuthorizationHeader(HttpRequestMessage msg)
    {
        // The parsed header is checked first. Among raw values, whitespace-only entries do not
        // count as a header.
        if (msg.Headers.Authorization != null)
            return true;

        if (msg.Headers.TryGetValues("Authorization", out IEnumerable<string>? values))
            return values.Any(value => !string.IsNullOrWhiteSpace(value));

        return false;
    }

    /// <summary>
    /// True when the Authorization header carries a bearer token with a real JWT shape.
    /// A token that failed to load is often an empty or truncated string, and the server
    /// answers that with a header parsing error that never reaches the client gate, so
    /// the guard stops it before the request is sent.
    /// </summary>
    private static bool HasWellFormedBearer(HttpRequestMessage msg)
    {
        AuthenticationHeaderValue? header = msg.Headers.Authorization;
        // The scheme match ignores case. A non-Bearer parsed header falls through to the raw value
        // check.
        if (header is { Scheme: { } scheme, Parameter: { } token }
            && scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
            return JwtCompactFormat.IsWellFormed(token);

        //Raw values added without parsing arrive as the header's string value.
        return msg.Headers.TryGetValues("Authorization", out IEnumerable<string>? values)
            && JwtCompactFormat.IsWellFormed(values.FirstOrDefault());
    }

    private async Task AuthRequest(HttpRequestMessage req)
    {
        // _auth comes from SetScopes, which must have run before this.
        await _auth.AuthenticateRequestAsync(req);
    }

    protected StringContent JsonContent(object obj)
    {
        // The parameter is object, so the runtime type is serialized, with default serializer
        // options and a UTF-8 JSON content type.
        return new StringContent(JsonSerializer.Serialize(obj), Encoding.UTF8, "application/json");
    }

    /// <summary>
    /// Saves the document through the force-save endpoint.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="doc"></param>
    /// <returns></returns>
    public Task<(HttpStatusCode, T, bool)> ForceSaveDocument<T>(T doc) => SaveWithMerge(doc, ForceSaveDocumentUrl);

    /// <summary>
    /// Saves the document object to an alternative URL
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="doc"></param>
    /// <param name="url"></param>
    /// <returns></returns>
    public Task<(HttpStatusCode, T, bool)> URLSaveDocument<T>(T doc, string url) => SaveWithMerge(doc, url);


    /// <summary>
    /// a generic save operation with the typical error catch handlers.
    /// </summary>
    private async Task<(HttpStatusCode, T, bool)> SaveWithMerge<T>(T doc, string url)
    {
        (HttpStatusCode status, T? returned, bool saved) = await SaveConflictRetry.Run(doc, _loc, async d =>
        {
            (HttpStatusCode status, T? returned, bool saved) = await InternalSaveDocument(d, url);
            // The inner fallback hands the retry logic a non-null document even when the server
            // returned none.
            return (status, returned ?? d, saved);
        });
        // The outer fallback does the same for the final result.
        return (status, returned ?? doc, saved);
    }

    public virtual async Task<bool> DeleteAsync<T>(T? doc)
    {
        // Only a 200 counts as deleted for this boolean.
        return (await DeleteDocument(doc)).Item1==HttpStatusCode.OK;
    }

    public virtual async Task<(HttpStatusCode,T?)> DeleteDocument<T>(T? doc)
    {
        // The description is taken before the post, so it reflects the document as sent.
        string desc = GetDescription(doc);
        // A null document makes PostAsJsonAsync throw ArgumentNullException.
        HttpResponseMessage res = await PostAsJsonAsync(DeleteDocumentUrl, doc);
        if (res.StatusCode == HttpStatusCode.OK || res.StatusCode == HttpStatusCode.NotFound || res.StatusCode == HttpStatusCode.NoContent) //kind of a consistency issue here checking for 404 and 204
        {
            // The success message is sent without the error flag.
            SendMessage(new StatusUpdateMessage() { Description = "Deleted - " + desc});
        }
        else
        {
            SendMessage(new StatusUpdateMessage() { Description = "Delete Failed - "+desc, Error = true });
        }
        return (res.StatusCode,doc);
    }
    /// <summary>
    /// Virtual, so subclasses can route delete messages elsewhere. By default it uses the cached
    /// messenger.
    /// </summary>
    protected virtual void SendMessage(StatusUpdateMessage msg)
    {
        caller.Send(msg);
    }
    public string GetDescription(object? doc)
    {
        // Null gives an empty string, a TDocument gives its DisplayDescription, and anything else
        // gives its type name.
        if (doc is null)
            return "";
        if (doc is TDocument td)
            return td.DisplayDescription;
        return doc.GetType().Name;
    }
    private TMessenger? _caller;
    /// <summary>
    /// Resolved on first use and cached, so a later SetLocator does not change which messenger this
    /// uses.
    /// </summary>
    protected TMessenger caller => _caller??=_loc.Current.Resolve<TMessenger>();
    public void SetLocator(ILocator locator)
    {
        // Later calls use the new locator, but a messenger already cached in caller is kept.
        _loc = locator;
    }
    public ILocator Locator => _loc;

    ILocator _loc;
    /// <summary>
    /// Static, so it counts PostAsJsonAsync calls from all instances together.
    /// </summary>
    static int postcounter;
}
