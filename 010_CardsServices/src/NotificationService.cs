using System.Net.Http;
using System.Text.Json;

using Cards.Documents;
using Cards.Documents.Authorization;

using Calteto.Repository;

namespace Cards.Services;

/// <summary>Signed-in user's notifications: load, mark read, and the group the server pushes them to.</summary>
public class NotificationService(ITokenProviderFactory factory, ILocator loc)
	: QueryService<CardsNotification>(factory, loc), INotificationService
{
	private string MyNotificationsUrl => BaseURL + "GetMyNotifications";
	private string SetReadUrl => BaseURL + "SetNotificationsRead";

	/// <summary>
	/// The per-user group the server pushes notifications to.
	/// </summary>
	public static GroupSync GroupFor(user u) => new GroupSync
	{
		GroupName = "Notifications",
		GroupId = u.Id,
		CompanyId = u.CompanyId,
		IncludeCompanyId = true
	};

	/// <summary>
	/// The newest 100 notifications of the signed-in user. The user is taken from the token,
	/// not from the URL.
	/// </summary>
	public async Task<IReadOnlyList<CardsNotification>> Last100()
	{
		// In functional test mode the server is never called, and the list is empty.
		if (FunctionalTestMode.IsEnabled)
		{
			return Array.Empty<CardsNotification>();
		}
		using HttpResponseMessage res = await GetAsync(MyNotificationsUrl);
		return CardsNotificationFeed.Newest(await ReadList(res), 100);
	}

	/// <summary>
	/// Marks the given notifications read or unread for the signed-in user.
	/// </summary>
	public async Task<IReadOnlyList<CardsNotification>> SetRead(IEnumerable<string> ids, bool read)
	{
		NotificationReadRequest request = new NotificationReadRequest
		{
			Ids = CardsNotificationFeed.CleanIds(ids),
			Read = read
		};
		// An empty id list after cleaning makes no request and returns an empty list.
		if (request.Ids.Count == 0 || FunctionalTestMode.IsEnabled)
		{
			return Array.Empty<CardsNotification>();
		}
		using HttpResponseMessage res = await PostAsync(SetReadUrl, request);
		// A failed write whose body lists saved rows throws the partial-save exception. Any other
		// failure falls through to ReadList, which throws a plain HttpRequestException.
		if (!res.IsSuccessStatusCode)
		{
			IReadOnlyList<CardsNotification> saved = await ReadSaved(res);
			if (saved != null && saved.Count > 0)
			{
				throw new NotificationsPartlySavedException(HttpUserMessage.ForStatus(res.StatusCode), res.StatusCode, saved);
			}
		}
		return await ReadList(res);
	}

	/// <summary>
	/// A rejected write can still carry the rows that did save, under "Saved".
	/// A body that cannot be read that way counts as nothing saved.
	/// </summary>
	private static async Task<IReadOnlyList<CardsNotification>> ReadSaved(HttpResponseMessage res)
	{
		try
		{
			string json = await res.Content.ReadAsStringAsync();
			using JsonDocument doc = JsonDocument.Parse(json);
			// The body must be an object whose "Saved" property is an array. Anything else counts
			// as nothing saved.
			if (doc.RootElement.ValueKind != JsonValueKind.Object ||
			    !doc.RootElement.TryGetProperty("Saved", out JsonElement saved) ||
			    saved.ValueKind != JsonValueKind.Array)
			{
				return Array.Empty<CardsNotification>();
			}
			return saved.EnumerateArray()
				.Select(e => JsonDocument.Parse(e.GetRawText()))
				.ToList()
				.ConvertMany<CardsNotification>()
				.ToList();
		}
		catch (JsonException)
		{
			return Array.Empty<CardsNotification>();
		}
	}

	private static async Task<IReadOnlyList<CardsNotification>> ReadList(HttpResponseMessage res)
	{
		if (!res.IsSuccessStatusCode)
		{
			throw new HttpRequestException(HttpUserMessage.ForStatus(res.StatusCode), null, res.StatusCode);
		}
		// A JSON null body throws, while an empty array returns an empty list.
		List<JsonDocument> items = JsonSerializer.Deserialize<List<JsonDocument>>(await res.Content.ReadAsStringAsync())
			?? throw new JsonException("Notifications response must be an array.");
		IList<CardsNotification> all = items.ConvertMany<CardsNotification>();
		// Items that fail to convert are dropped. Only an all-failed, non-empty batch is an error.
		// For example, 3 items with 1 readable return 1 item, but 3 items with 0 readable throw.
		if (items.Count > 0 && all.Count == 0)
		{
			throw new JsonException($"The server returned {items.Count} notifications, but none could be read.");
		}
		return all.ToList();
	}
}
