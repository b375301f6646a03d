/*
 * Sends and searches mail by posting JSON to two endpoints under the shared BaseURL through the
 * inherited PostAsJsonAsync. The plain and HTML senders post the same body shape and differ in the
 * html flag and in how recipients arrive. Search results are read back as a list of Message
 * objects.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Graph.Models;
using Calteto.Repository;
using Calteto.Services;
using Attachment = Cards.Graph.Models.Attachment;

namespace Cards.Services;

public class EmailGraphService : BaseHttpService2
{
    /// <summary>
    /// Mail_Scopes is a getter, so each read builds a new array from the current values of the
    /// three public static scope fields.
    /// </summary>
    public static string[] Mail_Scopes => [GraphScope1, GraphScope2, GraphScope3];

    private readonly string SendEmailUrl = $"{BaseHttpService2.BaseURL}Graph/Email/Send";
    private readonly string SearchEmailUrl = $"{BaseHttpService2.BaseURL}Graph/Email/Search";

    public static string GraphScope1 = "user.read";
    public static string GraphScope2 = "Mail.Send";
    public static string GraphScope3 = "Mail.Read";

    public EmailGraphService(
        IErrorService errorService,
        ITokenProviderFactory factory,
        ILocator loc)
        : base(factory, loc, true)
    {
    }

    public async Task SendEmail(string subject, string body, string to)
    {
        // The single recipient is wrapped in a one-item array and cc is sent empty, so the payload
        // has the same shape as SendHtmlEmail's.
        await PostAsJsonAsync(SendEmailUrl, new { subject, body, to = new[] { to }, cc = Array.Empty<string>(), html = false });
    }

    public async Task<IEnumerable<Attachment>> GetAttachmentsAsync(Message msg)
    {
        await Task.CompletedTask;
        return Enumerable.Empty<Attachment>();
    }

    /// <summary>
    /// Case-insensitive matching lets JSON field names bind to Message properties whatever their
    /// letter case.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public async Task<IEnumerable<Message>> SearchEmailAsync(string search)
    {
        var resp = await PostAsJsonAsync(SearchEmailUrl, new { search });
        // A failed status, a JSON null body or a body that fails to deserialize all give an empty
        // sequence, so an empty result covers both no matches and a failed search.
        if (!resp.IsSuccessStatusCode) return Enumerable.Empty<Message>();
        var json = await resp.Content.ReadAsStringAsync();
        try
        {
            var result = JsonSerializer.Deserialize<List<Message>>(json, JsonOptions);
            return result ?? Enumerable.Empty<Message>();
        }
        catch
        {
            return Enumerable.Empty<Message>();
        }
    }

    public async Task SendHtmlEmail(string subject, string body, string[] to, string[] cc)
    {
        // A null to or cc array is sent as an empty array.
        await PostAsJsonAsync(SendEmailUrl, new { subject, body, to = to ?? Array.Empty<string>(), cc = cc ?? Array.Empty<string>(), html = true });
    }
}
