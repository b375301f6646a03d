/*
 * Drives a screen that connects a company to QuickBooks, imports invoices and disconnects, passing
 * all remote work to QuickbooksService. Each action runs inside Busy, and most store the returned
 * connection status. The Status setter refreshes the derived flags that gate the buttons, and
 * StatusText is rewritten through FormatStatus. Authorization takes two steps: ConnectQuickbooks
 * opens the consent page and remembers its state value, and CompleteAuthFromCallback later
 * finishes from a pasted callback URL or from a manually entered code and realm id. SyncInvoices
 * sends the chosen date range and fills UnmatchedInvoices and SyncSummary from the result.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.WebUtilities;
using System.Windows;

namespace DorriRio.Jobs;

public class QuickbooksSyncViewModel : CardsViewModelBase
{
    private readonly QuickbooksService _quickbooks;
    private QuickbooksConnectionStatus? _status;
    private string _statusText = "Loading QuickBooks status…";
    private string _syncSummary = string.Empty;
    private DateTime? _fromDate;
    private DateTime? _toDate = DateTime.Today;
    private bool _overwriteExisting;
    private string _manualCode = string.Empty;
    private string _manualRealmId = string.Empty;
    /// <summary>
    /// Holds the state from the last successful authorize start, for use when no full callback URL
    /// is pasted; it is cleared after auth completes.
    /// </summary>
    private string? _pendingState;
    private string _manualCallbackUrl = string.Empty;

    public QuickbooksSyncViewModel(QuickbooksService quickbooks, Calteto.Repository.ILocator loc) : base(loc)
    {
        _quickbooks = quickbooks;
        UnmatchedInvoices = new ObservableCollection<QuickbooksUnmatchedInvoice>();
        // Sets the first day of the previous month. Year and Month both come from the shifted
        // date, so in January this gives 1 December of the year before.
        _fromDate = new DateTime(DateTime.Today.AddMonths(-1).Year, DateTime.Today.AddMonths(-1).Month, 1);
        // Started without awaiting, so the constructor returns before the status arrives and
        // StatusText keeps its loading text until then.
        _ = RefreshStatusAsync();
    }

    public override string DisplayName => "QuickBooks Billing Sync";

    public QuickbooksConnectionStatus? Status
    {
        get => _status;
        set
        {
            // Dependent flags are re-raised only when the status actually changes.
            if (!Set(ref _status, value))
                return;
            RaisePropertyChanged(nameof(IsConnected));
            RaisePropertyChanged(nameof(NeedsReconnect));
            RaisePropertyChanged(nameof(ConnectButtonText));
            RaisePropertyChanged(nameof(CanSync));
            RaisePropertyChanged(nameof(CanDisconnect));
            RaisePropertyChanged(nameof(CanConnect));
        }
    }

    public string StatusText
    {
        get => _statusText;
        set => Set(ref _statusText, value);
    }

    public string SyncSummary
    {
        get => _syncSummary;
        set => Set(ref _syncSummary, value);
    }

    public DateTime? FromDate
    {
        get => _fromDate;
        set => Set(ref _fromDate, value);
    }

    public DateTime? ToDate
    {
        get => _toDate;
        set => Set(ref _toDate, value);
    }

    public bool OverwriteExisting
    {
        get => _overwriteExisting;
        set => Set(ref _overwriteExisting, value);
    }

    public string ManualCode
    {
        get => _manualCode;
        set => Set(ref _manualCode, value);
    }

    public string ManualRealmId
    {
        get => _manualRealmId;
        set => Set(ref _manualRealmId, value);
    }

    public string ManualCallbackUrl
    {
        get => _manualCallbackUrl;
        set => Set(ref _manualCallbackUrl, value);
    }

    public ObservableCollection<QuickbooksUnmatchedInvoice> UnmatchedInvoices { get; }

    public bool IsConnected => Status?.IsConnected == true;

    public bool NeedsReconnect => Status?.NeedsReconnect == true;

    public string ConnectButtonText => NeedsReconnect ? "Reconnect QuickBooks" : "Connect QuickBooks";

    /// <summary>
    /// Connect is offered when disconnected or when a reconnect is needed. It also requires the
    /// server side to be configured and the user to hold the JobBillings right.
    /// </summary>
    public bool CanConnect => IsAuthorized("JobBillings") && Status?.IsConfigured == true && (!IsConnected || NeedsReconnect);

    /// <summary>
    /// Syncing requires a live connection that does not need a reconnect.
    /// </summary>
    public bool CanSync => IsAuthorized("JobBillings") && IsConnected && !NeedsReconnect;

    public bool CanDisconnect => IsAuthorized("JobBillings") && IsConnected;

    public async Task RefreshStatusAsync()
    {
        await Busy(async () =>
        {
            Status = await _quickbooks.GetStatusAsync();
            StatusText = FormatStatus(Status);
        });
    }

    public async Task ConnectQuickbooks()
    {
        await Busy(async () =>
        {
            // A missing response or blank authorize URL stops here with a message, leaving any
            // earlier pending state in place.
            var response = await _quickbooks.BeginAuthorizeAsync();
            if (response == null || string.IsNullOrWhiteSpace(response.AuthorizeUrl))
            {
                StatusText = "Unable to start QuickBooks authorization. Verify FunctionApp QuickBooks settings.";
                return;
            }

            _pendingState = response.State;
            QuickbooksService.OpenAuthorizeUrl(response.AuthorizeUrl);
            StatusText = "Browser opened for QuickBooks consent. After approving, return here and click Refresh Status. For local/dev, paste the Intuit redirect URL below and click Complete Auth.";
        });
    }

    public async Task CompleteAuthFromCallback()
    {
        await Busy(async () =>
        {
            // A fully parsed callback URL wins. If the URL lacks any of code, realmId or state,
            // all three come from the manual fields and the remembered state, so URL parts are
            // never mixed with manual input.
            if (!TryParseCallback(ManualCallbackUrl, out var code, out var realmId, out var state))
            {
                code = ManualCode;
                realmId = ManualRealmId;
                state = _pendingState;
            }

            // State is empty here when neither the URL nor an earlier Connect supplied it.
            if (string.IsNullOrWhiteSpace(code) || string.IsNullOrWhiteSpace(realmId) || string.IsNullOrWhiteSpace(state))
            {
                StatusText = "Provide the Intuit callback URL (or code + realmId) and ensure Connect was started first.";
                return;
            }

            var result = await _quickbooks.CompleteAuthAsync(new QuickbooksCompleteAuthRequest
            {
                Code = code,
                RealmId = realmId,
                State = state
            });
            // The returned status is stored as is, and a null result shows as the unable-to-load
            // message. The inputs and pending state are then cleared, so a later manual completion
            // needs a new Connect.
            Status = result;
            StatusText = FormatStatus(Status);
            ManualCallbackUrl = string.Empty;
            ManualCode = string.Empty;
            ManualRealmId = string.Empty;
            _pendingState = null;
        });
    }

    public async Task SyncInvoices()
    {
        await Busy(async () =>
        {
            // Cleared before the call so rows from an earlier run disappear even when this sync
            // fails.
            UnmatchedInvoices.Clear();
            var result = await _quickbooks.SyncInvoicesAsync(new QuickbooksSyncInvoicesRequest
            {
                FromDate = FromDate,
                ToDate = ToDate,
                OverwriteExisting = OverwriteExisting
            });

            // A null result counts as failure, and the status is reloaded to tell a lost
            // connection from any other failure.
            if (result == null)
            {
                Status = await _quickbooks.GetStatusAsync();
                StatusText = FormatStatus(Status);
                SyncSummary = Status?.NeedsReconnect == true ? "Reconnect QuickBooks" : "Sync failed.";
                return;
            }

            // For example, 10 fetched, 6 imported, 2 updated, 1 skipped and 1 unmatched reads
            // "Fetched 10, imported 6, updated 2, skipped 1, unmatched 1.", with any server
            // messages appended after it.
            SyncSummary = $"Fetched {result.Fetched}, imported {result.Imported}, updated {result.Updated}, " +
                          $"skipped {result.Skipped}, unmatched {result.Unmatched}.";

            foreach (var invoice in result.UnmatchedInvoices)
                UnmatchedInvoices.Add(invoice);

            if (result.Messages.Count > 0)
                SyncSummary += " " + string.Join(" ", result.Messages);

            // The status is reloaded after a sync so StatusText shows the server's current values,
            // such as the last sync time.
            Status = await _quickbooks.GetStatusAsync();
            StatusText = FormatStatus(Status);
        });
    }

    public async Task DisconnectQuickbooks()
    {
        // Confirmation runs before Busy, and any answer but Yes returns without touching status or
        // results.
        if (MessageBox.Show(
                "Disconnect QuickBooks for this company? Invoice sync will stop until you reconnect.",
                "Disconnect QuickBooks",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        await Busy(async () =>
        {
            Status = await _quickbooks.DisconnectAsync();
            StatusText = FormatStatus(Status);
            SyncSummary = string.Empty;
            UnmatchedInvoices.Clear();
        });
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins: no status, not configured, needs
    /// reconnect, not connected, then the connected summary. The expiry warning is added only when
    /// it is flagged and a date is present, and any sync failures are appended.
    /// </summary>
    static string FormatStatus(QuickbooksConnectionStatus? status)
    {
        if (status == null)
            return "Unable to load QuickBooks status.";
        if (!status.IsConfigured)
            return "QuickBooks is not configured on the FunctionApp (client id/secret/redirect URI).";
        if (status.NeedsReconnect)
            return "Reconnect QuickBooks";
        if (!status.IsConnected)
            return $"Ready to connect ({status.Environment}). Tokens are stored only on the server.";

        var msg = $"Connected to {status.CompanyName ?? "QuickBooks"} ({status.Environment}). " +
                  $"Last sync: {status.LastSyncAt?.LocalDateTime.ToString("g") ?? "never"}.";

        if (status.RefreshTokenHardExpiryWarning && status.RefreshTokenHardExpiresAt.HasValue)
        {
            var hard = status.RefreshTokenHardExpiresAt.Value;
            msg += $" Refresh token expires {hard.LocalDateTime:d}. Reconnect before then.";
        }

        if (status.SyncFailures is { Count: > 0 })
            msg += " " + string.Join(" ", status.SyncFailures);

        return msg;
    }

    /// <summary>
    /// Returns true only for an absolute URL whose query carries non-blank code, realmId and state;
    /// a query of ?code=a&amp;realmId=1&amp;state=x yields all three. The outputs may be partly
    /// filled when it returns false, and the caller then overwrites them.
    /// </summary>
    static bool TryParseCallback(string? url, out string? code, out string? realmId, out string? state)
    {
        code = null;
        realmId = null;
        state = null;

        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
            return false;

        var query = QueryHelpers.ParseQuery(uri.Query);
        code = query.TryGetValue("code", out var c) ? c.ToString() : null;
        realmId = query.TryGetValue("realmId", out var r) ? r.ToString() : null;
        state = query.TryGetValue("state", out var s) ? s.ToString() : null;
        return !string.IsNullOrWhiteSpace(code) && !string.IsNullOrWhiteSpace(realmId) && !string.IsNullOrWhiteSpace(state);
    }
}
