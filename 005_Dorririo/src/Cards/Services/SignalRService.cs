/*
 * Keeps this client in step with document changes made elsewhere through a SignalR hub. The
 * constructor starts Initialize, which requests the sync scope, negotiates connection details over
 * HTTP and opens the hub connection; errors are reported through the locator, not thrown. Incoming
 * documentupdated and documentdeleted messages raise the public events with raw JSON, then are
 * applied on the dispatcher to the matching type cache. Group registrations are reference-counted
 * under a lock, so the server drops a group only when its last registration is released.
 */
namespace Cards.Services
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Threading.Tasks;
	using Autofac;
	using Documents;
	using Microsoft.AspNetCore.SignalR.Client;
	using Microsoft.Extensions.DependencyInjection;
	using Microsoft.Extensions.Logging;
	using Newtonsoft.Json;
	using System.Text.Json;
	using Calteto.Repository;

	public class SignalRService : BaseHttpService2, ISyncService
	{
		HubConnection? connection;

		const string ServiceId = "YOUR_SYNC_APP_ID";

		/// <summary>
		/// Requested through SetScopes in Initialize before the hub is contacted.
		/// </summary>
		public static string SyncScope = $"{ServiceId}/user_impersonation";

		SignalRAuthInfo? authInfo;

		/// <summary>
		/// The relay's address; the setting sync:baseUrl points it elsewhere.
		/// </summary>
		static string BaseConnection2 =>
			 (ClientAppConfiguration.Get("sync:baseUrl") ?? "https://relay.example/api").TrimEnd('/');


		/// <summary>
		/// Every endpoint appends to BaseConnection2; trimming its trailing '/' keeps a single
		/// slash before the path when the configured base ends in one.
		/// </summary>
		static string NegotiateConnection =>
			$"{BaseConnection2}/negotiate";

		static string NegotiateTestConnection =>
			$"{BaseConnection2}/negotiateTest";

		static string AddToGroupConnection =>
			$"{BaseConnection2}/addToGroup";

		static string RemoveFromGroupConnection =>
			$"{BaseConnection2}/removeFromGroup";

		public IDispatcher Dispatcher { get; private set; }

		public SignalRService(Documents.Authorization.ITokenProviderFactory factory, ILocator loc)
			: base(factory, loc, false)
		{
			Initializing = Initialize();
		}

        /// <summary>
        /// Task of the Initialize call started by the constructor; awaiting it waits for the
        /// connection attempt to finish.
        /// </summary>
        public Task Initializing { get; private set; }

		/// <summary>
		/// Raised with the raw JSON of a document another computer changed or deleted.
		/// </summary>
		public event Action<JsonDocument>? DocumentUpdated;
		public event Action<JsonDocument>? DocumentDeleted;

        async Task Initialize()
		{
			try
			{
				Dispatcher = Calteto.Repository.DispatcherService.CurrentDispatcher;

				SetScopes(SyncScope);
				await WatchHub();
			}
			catch (Exception e)
			{
				await Locator.SendErrorAsync(e);
			}
		}

		/// <summary>
		/// Successful registrations per key from GroupSync.GetGroup, read and written only under
		/// tallyLock.
		/// </summary>
		IDictionary<string, int> registrationCount = new Dictionary<string, int>();

		object tallyLock = new object();

		async Task WatchHub()
		{
			// Connects at most once, and only when the locator reports a current user and
			// negotiation returned details.
			if (connection == null && Locator.Current.CurrentUser() != null)
			{
				var authInfo = await Negotiate();

				if (authInfo != null)
				{
					var connUrl = authInfo.Url;

					connection = new HubConnectionBuilder()
						.WithUrl(connUrl, ops =>
						{
							ops.AccessTokenProvider = GetAuthToken;
						})
						.ConfigureLogging(logging =>
						{
							logging.AddDebug();
						})
						.WithAutomaticReconnect()
						.Build();

					connection.On<JsonDocument>("documentupdated",
						OnDocumentUpdated);

					connection.On<JsonDocument>("documentdeleted",
						OnDocumentDeleted);


					connection.On<PingMessage>("ping",
						Ping);

					connection.Closed += (e) =>
					{
						return Task.FromResult(0);
					};

					await connection.StartAsync();

					Console.WriteLine("SignalR Connection Started");
				}
			}
		}

		class PingMessage
		{
			public string? Message { get; set; }
			public string? From { get; set; }
		}

		void Ping(PingMessage o)
		{
			if (o != null)
			{
				var m = o.Message;
				var s = o.From;
			}
		}

		/// <summary>
		/// A successful result is cached in authInfo and returned on later calls without a request.
		/// On failure it recurses with t+1, adding each status code to sb, so attempts run for t =
		/// 0 to 5, six posts in all. At t = 6 it reports the collected messages and returns null.
		/// </summary>
		async Task<SignalRAuthInfo?>
			Negotiate(int t = 0, StringBuilder? sb = null)
		{
			if (t > 5)
			{
				_ = Locator.SendErrorAsync(new Exception(sb?.ToString()));
				return null;
			}
			if (authInfo == null)
			{
				var response =
					await PostAsync(NegotiateConnection);

				if (response.IsSuccessStatusCode)
				{
					var json = await response.Content.ReadAsStringAsync();
					authInfo =
						JsonConvert.DeserializeObject<SignalRAuthInfo>(json);

					return authInfo;
				}
				else
				{
					if (sb == null)
						sb = new StringBuilder();


					sb.AppendLine(
						$"SignalR Negotiate Failed Code:{response.StatusCode}");

					return await Negotiate(t + 1, sb);
				}
			}
			else
			{
				return authInfo;
			}
		}

		/// <summary>
		/// Supplies the hub's access token from the cached negotiation, or an empty string when
		/// negotiation gave nothing.
		/// </summary>
		async Task<string> GetAuthToken()
		{
			var authInfo = await Negotiate();
			if (authInfo != null)
			{
				return authInfo.AccessToken;
			}
			else
			{
				return string.Empty;
			}
		}

		// The client registers to receive updates of groups/ids
		async Task<bool> AddToGroup(GroupSync g)
		{
			var message = g.ToMessage(Locator);
			var response = await PostAsJsonAsync(AddToGroupConnection, message);

			return response.IsSuccessStatusCode;
		}

		/// <summary>
		/// Unlike AddToGroup, this stamps the locator's company id on the group before building the
		/// message.
		/// </summary>
		async Task<bool> RemoveFromGroup(GroupSync g)
		{
			var companyId = Locator.GetCompanyId();
			g.CompanyId = companyId;
			var message = g.ToMessage(Locator);
			var response = await PostAsJsonAsync(RemoveFromGroupConnection, message);

			return response.IsSuccessStatusCode;
		}

		/// <summary>
		/// The tally rises only when the server accepted the registration.
		/// </summary>
		public async Task RegisterUpdatesFor(GroupSync g)
		{
			var success = await AddToGroup(g);

			if (success)
			{
				IncreaseTallySync(g);
			}
		}
		void IncreaseTallySync(GroupSync gs)
		{
			lock (tallyLock)
			{
				string key = gs.GetGroup();
				if (registrationCount.ContainsKey(key))
				{
					registrationCount[key]++;
				}
				else
				{
					registrationCount.Add(key, 1);
				}
			}
		}

		/// <summary>
		/// Returns true when the server should be told to unregister, either because the key was
		/// absent or because its count just reached zero. Example: after two registrations, the
		/// first release drops 2 to 1 and returns false; the second drops 1 to 0, removes the key
		/// and returns true.
		/// </summary>
		bool DecreaseTallySync(GroupSync gs)
		{
			lock (tallyLock)
			{
				var key = gs.GetGroup();
				if (registrationCount.ContainsKey(key))
				{
					if (--registrationCount[key] <= 0)
					{
						registrationCount.Remove(key);
					}
					else
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// A null group, or one other registrations still hold, counts as success without
		/// contacting the server.
		/// </summary>
		public async Task<bool> RemoveGroupRegistration(GroupSync? ur)
		{
			if (ur == null || 
				DecreaseTallySync(ur) == false)
			{
				return true;
			}

			return await RemoveFromGroup(ur);
		}

		/// <summary>
		/// The event fires on the receiving thread with raw JSON; the cache update runs on the
		/// dispatcher. The dynamic cast binds DocUpdated&lt;T&gt; to the runtime document type, so
		/// the cache for that concrete type is resolved.
		/// </summary>
		public void OnDocumentUpdated(JsonDocument doc)
		{
			DocumentUpdated?.Invoke(doc);
			Dispatcher.Invoke(() =>
			{
				var td = doc.AsDocument();

				DocUpdated((dynamic)td);
			});
		}

		public void DocUpdated<T>(T doc) where T : Documents.TDocument
		{
			var cache = Locator.Current.Resolve<ITypeCache<T>>();
			doc.AcceptChanges();
			cache.SyncItem(doc);
		}

		public void DocDeleted<T>(T doc) where T : Documents.TDocument
		{
			var cache = Locator.Current.Resolve<ITypeCache<T>>();
			cache.Delete(doc);
		}

		/// <summary>
		/// Mirrors OnDocumentUpdated: the event is raised first with raw JSON, then DocDeleted is
		/// bound to the runtime type on the dispatcher.
		/// </summary>
		private void OnDocumentDeleted(JsonDocument doc)
		{
			DocumentDeleted?.Invoke(doc);
			Dispatcher.Invoke(() =>
			{
				var td = doc.AsDocument();

				DocDeleted((dynamic)td);
			});
		}
	}
}
