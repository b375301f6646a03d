using Cards.Documents.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;
using Calteto.Services;

namespace Cards.Graph;

/// <summary>
/// MSAL public-client sign-in that tries the token cache silently first and falls back to
/// interactive sign-in.
/// </summary>
public class AzureAD_SignInService : ISignInService
{
    private static string Tenant = "organizations";
    private static string Instance = "https://login.microsoftonline.com/";
    private static string ClientId = "YOUR_CLIENT_ID";
    private static string ServiceId = "YOUR_API_APP_ID";
    /// <summary>
    /// Built once from ServiceId when the type initializes; AD_Scopes and scope normalization both
    /// resolve to this value.
    /// </summary>
    public static string FunctionScope = $"api://{ServiceId}/user_impersonation";
    public static string[] AD_Scopes => [FunctionScope];

    public static string GraphScope1 = "user.read";
    public static string GraphScope2 = "Mail.Send";
    public static string GraphScope3 = "Mail.Read";
    public static string UserGraphScope1 = "Directory.Read.All";
    public static string UserGraphScope2 = "User.Read.All";
    public static string TeamGraphScope1 = "Group.ReadWrite.All";
    public static string[] Mail_Scopes => [GraphScope1, GraphScope2, GraphScope3];
    public static string[] User_Scopes => [UserGraphScope1, UserGraphScope2];
    /// <summary>
    /// Team scopes come from MicrosoftGraphScopes, not from the constants above.
    /// </summary>
    public static string[] Team_Scopes => MicrosoftGraphScopes.TeamDelegatedScopes;

    public IPublicClientApplication ClientApp { get; private set; }
    private int _interactiveSignInDepth;
    public event EventHandler? InteractiveSignInStarted;
    public event EventHandler? InteractiveSignInCompleted;

    /// <summary>
    /// Scopes requested for silent/background token acquisition.
    /// Defaults to <see cref="AD_Scopes"/>.
    /// </summary>
    public string[] Scopes { get; private set; }

    /// <summary>
    /// Replaces ClientApp, so any cache serialization must be attached again after each call.
    /// </summary>
    public void CreateApplication(bool useWam)
    {
        var builder = PublicClientApplicationBuilder
            .Create(ClientId)
            .WithAuthority(Instance + Tenant + "/v2.0", true)
            .WithRedirectUri("http://localhost");

        // With WAM the Windows broker handles interactive prompts instead of the system browser.
        if (useWam)
        {
            var options = new BrokerOptions(BrokerOptions.OperatingSystems.Windows);
            builder = builder.WithBroker(options);
        }

        ClientApp = builder.Build();
    }

    public void SetKey(string key)
    {
        // Rebuilds the client before hooking up the cache, so the new key's cache file backs a
        // fresh application.
        CreateApplication(false);
        ClientApp.UserTokenCache.SetupCache(key);
    }

    public AzureAD_SignInService(IErrorService errService) : this(errService, null)
    {
    }

    public AzureAD_SignInService(IErrorService errService, ISignInUserNotice? userNotice)
    {
        // An empty key maps to the "default" cache file in TokenCacheHelperV3.
        SetKey("");
        Scopes = AD_Scopes;
        _errorService = errService;
        _userNotice = userNotice;
    }

    /// <summary>
    /// Builds the service with an error service that resolves <see cref="IErrorService"/>
    /// from a new DI scope for each report.
    /// </summary>
    public static ISignInService Create(IServiceProvider services)
    {
        var scopes = services.GetRequiredService<IServiceScopeFactory>();
        var errorService = new ScopeErrorService(scopes);
        return new AzureAD_SignInService(errorService, services.GetService<ISignInUserNotice>());
    }

    /// <summary>
    /// Forwards telemetry through a per-call DI scope so reporting does not
    /// extend the lifetime or concurrency of the service that triggered it.
    /// </summary>
    private sealed class ScopeErrorService : IErrorService
    {
        private readonly IServiceScopeFactory _scopes;

        public ScopeErrorService(IServiceScopeFactory scopes)
        {
            _scopes = scopes;
        }

        public Task SendAsync(Exception ex) =>
            Send(errors => errors.SendAsync(ex));

        public Task SendAsync(string error) =>
            Send(errors => errors.SendAsync(error));

        public Task SendAsync(IEnumerable<string> errors) =>
            Send(service => service.SendAsync(errors));

        private async Task Send(Func<IErrorService, Task> send)
        {
            using var scope = _scopes.CreateScope();
            var errors = scope.ServiceProvider.GetRequiredService<IErrorService>();
            await send(errors);
        }
    }

    /// <summary>
    /// Logs in the user and obtains an Authentication Result
    /// </summary>
    /// <returns>AuthenticationResult</returns>
    public Task<AuthenticationResult> SignIn()
    {
        // Default sign-in always passes selectAccount, so an interactive fallback shows the
        // account picker.
        return SignIn(Scopes, true);
    }

    public Task<AuthenticationResult?> SignIn(IEnumerable<string> scopes)
    {
        return SignIn(scopes, false);
    }

    /// <summary>
    /// Test seam: replaces silent acquisition only. Default <see langword="null"/> uses
    /// <c>AcquireTokenSilent(...).ExecuteAsync()</c>.
    /// </summary>
    internal Func<string[], IAccount, Task<AuthenticationResult>>? SilentAcquireOverride { get; set; }

    /// <summary>
    /// Acquires a token, presenting the Microsoft sign-in UI when needed;
    /// <paramref name="selectAccount"/> forces the account picker.
    /// </summary>
    private async Task<AuthenticationResult?> SignIn(IEnumerable<string> scopes, bool selectAccount)
    {
        // Canonicalize before taking the semaphore so that invalid or empty scope lists never
        // reach MSAL.
        var localScopes = CanonicalizeScopes(scopes);

        // The semaphore is static, so sign-ins from every instance are serialized and only one
        // prompt can be open at a time.
        await loginSemaphore.WaitAsync();

        try
        {
            return await AcquireTokenAsync(localScopes, selectAccount);
        }
        catch (Exception ex)
        {
            // Failures are reported here and turned into null, so callers of SignIn never see the
            // exception.
            await ApplySignInFailureAsync(ex, _errorService, NotifyUnreachable);
            return null;
        }
        finally
        {
            loginSemaphore.Release();
        }
    }

    /// <summary>
    /// Reports sign-in failures: user cancellation stays silent; connection problems
    /// become a user message (and are not sent as telemetry); everything else is
    /// reported via the error service.
    /// </summary>
    internal static async Task ApplySignInFailureAsync(
        Exception ex, IErrorService? errors, Action<string>? onConnectionProblem)
    {
        // The user closing the sign-in UI is not an error and is neither reported nor shown.
        if (ex is MsalException canceled &&
            string.Equals(canceled.ErrorCode, "authentication_canceled", StringComparison.Ordinal))
        {
            return;
        }

        // Connection problems go to the user notice only, never to telemetry.
        if (SignInConnectionPolicy.TryHandle(ex, onConnectionProblem))
        {
            return;
        }

        if (errors != null)
        {
            await errors.SendAsync(ex);
        }
    }

    private readonly object signinlock = new();

    private IErrorService _errorService;
    private readonly ISignInUserNotice? _userNotice;
    /// <summary>
    /// Holds the Environment.TickCount64 value of the last notice; 0 means no notice has been shown
    /// yet.
    /// </summary>
    private long _lastNoticeMs;
    private const long NoticeIntervalMs = 60000;
    private string _graphAPIEndpoint = "https://graph.microsoft.com/v1.0/me";

    private void NotifyUnreachable(string message)
    {
        if (_userNotice is null || string.IsNullOrEmpty(message))
        {
            return;
        }

        // Cheap, approximate debounce: tight retry loops should not stack several
        // alerts on top of each other.
        var now = Environment.TickCount64;
        // Two calls within 60000 ms of each other show only one notice.
        var last = Volatile.Read(ref _lastNoticeMs);
        if (last != 0 && now - last < NoticeIntervalMs)
        {
            return;
        }

        // When callers race, only the one that wins the compare-exchange shows the notice.
        if (Interlocked.CompareExchange(ref _lastNoticeMs, now, last) != last)
        {
            return;
        }

        _userNotice.Show(message);
    }

    /// <summary>
    /// Cached sign-in for background / on-load acquisition.
    /// Runs silently when a cached MSAL account exists; otherwise returns null silently —
    /// never shows the Microsoft account picker or interactive sign-in UI.
    /// </summary>
    public async Task<AuthenticationResult?> TryAcquireTokenSilentAsync()
    {
        // Does not take loginSemaphore, so it can run alongside an interactive SignIn.
        var scopes = CanonicalizeScopes(Scopes);

        var accounts = await ClientApp.GetAccountsAsync();
        // Only the first cached account is used; other cached accounts are ignored.
        var account = accounts.FirstOrDefault();

        // Unit tests pass a synthetic override and do not need MSAL cache accounts.
        if (account is null && SilentAcquireOverride is null)
        {
            return null;
        }

        try
        {
            return await ExecuteSilentAsync(scopes, account!);
        }
        catch (Exception ex) when (SignInConnectionPolicy.IsConnectionProblem(ex))
        {
            SignInConnectionPolicy.TryHandle(ex, NotifyUnreachable);
            return null;
        }
        catch (MsalUiRequiredException)
        {
            return null;
        }
        // Other MSAL errors propagate to the caller — but never the offline transport case.
    }

    private Task<AuthenticationResult> ExecuteSilentAsync(string[] scopes, IAccount account)
    {
        if (SilentAcquireOverride != null)
        {
            return SilentAcquireOverride(scopes, account);
        }

        return ClientApp.AcquireTokenSilent(scopes, account).ExecuteAsync();
    }

    private async Task<AuthenticationResult> AcquireTokenAsync(string[] scopes, bool selectAccount)
    {
        // A null account is passed on to silent acquisition, which then needs UI and falls through
        // to the interactive path.
        var accounts = await ClientApp.GetAccountsAsync();
        var account = accounts.FirstOrDefault();

        try
        {
            return await ExecuteSilentAsync(scopes, account!);
        }
        catch (MsalException ex) when (IsMissingApiResource(ex) && !IsFunctionScope(scopes))
        {
            // When the requested API resource is not registered in this tenant,
            // retry with the function API scope.
            return await AcquireTokenAsync(AD_Scopes, selectAccount);
        }

        // there is no token and need to present MS Auth Client UI
        catch (MsalUiRequiredException)
        {
            try
            {
                var interactive = ClientApp.AcquireTokenInteractive(scopes)
                    .WithUseEmbeddedWebView(false);

                if (selectAccount)
                {
                    interactive = interactive.WithPrompt(Prompt.SelectAccount);
                }

                // Begin and End are paired in try/finally, so the depth counter stays balanced
                // even when the prompt throws.
                BeginInteractiveSignIn();

                try
                {
                    return await interactive.ExecuteAsync();
                }
                finally
                {
                    EndInteractiveSignIn();
                }
            }
            catch (MsalException ex) when (IsMissingApiResource(ex) && !IsFunctionScope(scopes))
            {
                return await AcquireTokenAsync(AD_Scopes, selectAccount);
            }
        }
    }

    /// <summary>
    /// Removes null/empty scope strings and falls back to <see cref="AD_Scopes"/> when empty
    /// (e.g. <c>SignIn(Array.Empty&lt;string&gt;())</c>). MSAL rejects empty interactive scopes.
    /// </summary>
    internal static string[] CanonicalizeScopes(IEnumerable<string>? scopes)
    {
        var requested = (scopes ?? Array.Empty<string>())
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .ToArray();

        if (requested.Length == 0)
        {
            // Example: null, [] or ["", " "] all become AD_Scopes.
            return AD_Scopes;
        }

        // Duplicates are kept; two custom API scopes both become FunctionScope.
        return requested.Select(NormalizeApiResourceScope).ToArray();
    }

    /// <summary>
    /// Maps App ID URIs, user_impersonation scopes and bare API resource GUIDs to
    /// <see cref="FunctionScope"/>. Microsoft Graph and OIDC scopes pass through unchanged.
    /// </summary>
    private static string NormalizeApiResourceScope(string scope)
    {
        var normalized = scope.Trim();
        if (!LooksLikeCustomApiResource(normalized))
        {
            return normalized;
        }

        // Always request the functions API for a custom API resource.
        return FunctionScope;
    }

    private static bool LooksLikeCustomApiResource(string scope)
    {
        if (scope.Contains("user_impersonation", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (scope.StartsWith("api://", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Example: "1b2c...-guid/.default" counts as a custom API, while "Mail.Send" does not.
        return Guid.TryParse(scope.Split('/')[0], out _);
    }

    private static bool IsFunctionScope(IEnumerable<string> scopes)
    {
        // Order-sensitive and case-insensitive comparison against the single FunctionScope entry.
        return scopes.SequenceEqual(AD_Scopes, StringComparer.OrdinalIgnoreCase);
    }

    private void BeginInteractiveSignIn()
    {
        // Only the outermost interactive sign-in raises Started, and only the last one to finish
        // raises Completed.
        if (Interlocked.Increment(ref _interactiveSignInDepth) == 1)
        {
            InteractiveSignInStarted?.Invoke(this, EventArgs.Empty);
        }
    }

    private void EndInteractiveSignIn()
    {
        if (Interlocked.Decrement(ref _interactiveSignInDepth) == 0)
        {
            InteractiveSignInCompleted?.Invoke(this, EventArgs.Empty);
        }
    }

    internal static bool IsMissingApiResource(MsalException ex)
    {
        if (string.Equals(ex.ErrorCode, "invalid_resource", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Matched on message text as a backup when ErrorCode is not "invalid_resource".
        return ex.Message.Contains("AADSTS500011", StringComparison.OrdinalIgnoreCase)
               || ex.Message.Contains("resource principal", StringComparison.OrdinalIgnoreCase);
    }

    private static SemaphoreSlim loginSemaphore = new SemaphoreSlim(1, 1);

    public async Task SignOut()
    {
        // Only the first cached account is removed; cached tokens for other accounts remain.
        var accounts = await ClientApp.GetAccountsAsync();

        if (accounts.Any())
        {
            try
            {
                IAccount firstAccount = accounts.FirstOrDefault();
                await ClientApp.RemoveAsync(firstAccount);
            }
            catch (MsalException ex)
            {
                await _errorService!.SendAsync(ex);
            }
        }
    }
}
