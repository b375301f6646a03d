namespace Cards.Documents.Authorization;

/// <summary>
/// Stops the same denied request from being issued again and again. After a denial an endpoint is
/// blocked for a backoff period, and only the first caller may begin a new sign-in.
///
/// State lives in a shared gate unless the calling async chain has entered its own scope through
/// <see cref="BeginTestScope"/>; <see cref="AsyncLocal{T}"/> carries that scope across awaits.
/// </summary>
public static class ApiUnauthorizedGate {
    public static readonly TimeSpan DefaultBackoff = TimeSpan.FromSeconds(30);

    /// <summary>
    /// A null ambient value means the shared gate is active, which is why a disposed scope can
    /// restore null.
    /// </summary>
    private static readonly AsyncLocal<GateState?> Ambient = new();
    private static readonly GateState Shared = new();
    private static GateState Active => Ambient.Value ?? Shared;

    private sealed class GateState {
        private readonly object Sync = new();
        private readonly Dictionary<string, DateTimeOffset> BlockedUntil = new(StringComparer.OrdinalIgnoreCase);
        private int _signInStarted;

        public bool IsBlocked(string? url) {
            var key = EndpointKey(url);
            if (key is null) return false;
            lock (Sync) {
                if (!BlockedUntil.TryGetValue(key, out var until)) return false;
                // An expired entry is removed as it is read, so the dictionary does not keep
                // endpoints that are no longer blocked.
                if (DateTimeOffset.UtcNow < until) return true;
                BlockedUntil.Remove(key);
                return false;
            }
        }

        public TimeSpan Remaining(string? url) {
            var key = EndpointKey(url);
            if (key is null) return TimeSpan.Zero;
            lock (Sync) {
                if (!BlockedUntil.TryGetValue(key, out var until)) return TimeSpan.Zero;
                var left = until - DateTimeOffset.UtcNow;
                if (left <= TimeSpan.Zero) {
                    BlockedUntil.Remove(key);
                    return TimeSpan.Zero;
                }
                return left;
            }
        }

        public void Block(string? url, TimeSpan? duration = null) {
            var key = EndpointKey(url);
            if (key is null) return;
            var until = DateTimeOffset.UtcNow.Add(duration ?? DefaultBackoff);
            lock (Sync) {
                // A block never shortens an existing one. A 5 second block placed during a 30
                // second backoff leaves the 30 second end time in place.
                if (!BlockedUntil.TryGetValue(key, out var existing) || until > existing)
                    BlockedUntil[key] = until;
            }
        }

        /// <summary>True only for the first caller, so callers refused at the same time do not each start a sign-in.</summary>
        public bool TryBeginSignIn() => Interlocked.CompareExchange(ref _signInStarted, 1, 0) == 0;

        /// <summary>
        /// The sign-in flag is cleared outside the lock. It is a separate Interlocked field from
        /// the blocked-endpoint map.
        /// </summary>
        public void NoteValidToken() => Interlocked.Exchange(ref _signInStarted, 0);

        public void Reset() {
            lock (Sync) BlockedUntil.Clear();
            Interlocked.Exchange(ref _signInStarted, 0);
        }
    }

    /// <summary>
    /// The last path segment, so the gate holds whether the caller passes the full request URL or a
    /// relative path. Two routes that share a last segment share one entry.
    /// </summary>
    private static string? EndpointKey(string? url) {
        if (string.IsNullOrWhiteSpace(url)) return null;
        var trimmed = url.Trim();
        var query = trimmed.IndexOf('?');
        if (query >= 0) trimmed = trimmed[..query];
        var fragment = trimmed.IndexOf('#');
        if (fragment >= 0) trimmed = trimmed[..fragment];
        trimmed = trimmed.TrimEnd('/');
        if (trimmed.Length == 0) return null;
        var slash = trimmed.LastIndexOf('/');
        var name = slash >= 0 ? trimmed[(slash + 1)..] : trimmed;
        return name.Length == 0 ? null : name;
    }

    public static bool IsBlocked(string? url) => Active.IsBlocked(url);

    public static TimeSpan Remaining(string? url) => Active.Remaining(url);

    public static void Block(string? url, TimeSpan? duration = null) => Active.Block(url, duration);

    public static bool TryBeginSignIn() => Active.TryBeginSignIn();

    /// <summary>
    /// The API accepted a token, so the next denial may start a sign-in again.
    /// </summary>
    public static void NoteValidToken() => Active.NoteValidToken();

    /// <summary>
    /// Clears every blocked endpoint and allows a new sign-in.
    /// </summary>
    public static void Reset() => Active.Reset();

    /// <summary>
    /// Gives the calling async chain a private gate, so unrelated work elsewhere cannot affect it. The
    /// returned scope restores whatever was ambient, including the shared gate.
    /// </summary>
    public static IDisposable BeginTestScope() {
        var previous = Ambient.Value;
        Ambient.Value = new GateState();
        return new Scope(previous);
    }

    private sealed class Scope(GateState? previous) : IDisposable {
        private int _disposed;

        public void Dispose() {
            // A second Dispose does nothing, so disposing twice cannot overwrite a scope entered
            // after this one with a stale previous value.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            Ambient.Value = previous;
        }
    }
}
