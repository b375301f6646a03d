namespace Cards.Documents.Authorization;

/// <summary>
/// Decides what a test-auth build does before sign-in begins. It only decides; the host turns a
/// refusal into a page that does not sign anyone in.
///
/// The message lists every condition that failed, so it says which ones to fix.
/// </summary>
public static class TestAuthClientBoot {

    /// <summary>
    /// The only refusal is when test auth was compiled in but is not enabled. A build without it
    /// never refuses.
    /// </summary>
    public static bool MustRefuse(bool compileRequested, bool enabled) => compileRequested && !enabled;

    /// <summary>What replaces the app, so it has to say what to do about it rather than only why it refused.</summary>
    public static string RefusalMessage(TestAuthDecision decision) {
        var reasons = Reasons(decision).ToList();
        // The list is never empty, even if the decision reports no failed condition.
        if (reasons.Count == 0) reasons.Add("test mode is off");
        return "Test mode refused to start. " +
            "DORRIRIO_TEST_AUTH was compiled into this build, but test mode is off: " +
            $"{string.Join("; ", reasons)}. This page will not sign in with Microsoft and will not call " +
            "the production API. Serve the site on localhost. A publish reads the environment from " +
            "_framework/dotnet.js (WasmApplicationEnvironmentName). The Blazor-Environment header does not set the " +
            "environment. This project sets WasmApplicationEnvironmentName to Development when DORRIRIO_TEST_AUTH=1 " +
            "and the configuration is not Release.";
    }

    public static IEnumerable<string> Reasons(TestAuthDecision decision) {
        if (decision.IsReleaseBuild) yield return "this is a Release build";
        // Every check runs and each failure adds its own reason, so several reasons can be listed
        // together.
        if (!TestAuthMode.IsDevelopment(decision.EnvironmentName)) {
            yield return $"environment is '{Display(decision.EnvironmentName)}' instead of Development";
        }
        if (!TestAuthMode.AllowsExplicitEnvironment(decision.AspNetCoreEnvironment)) {
            yield return $"ASPNETCORE_ENVIRONMENT is '{Display(decision.AspNetCoreEnvironment)}'";
        }
        if (!TestAuthMode.AllowsExplicitEnvironment(decision.AzureFunctionsEnvironment)) {
            yield return $"AZURE_FUNCTIONS_ENVIRONMENT is '{Display(decision.AzureFunctionsEnvironment)}'";
        }
        // The value must be exactly "1" after trimming, so "true" or "yes" does not enable test
        // mode.
        if (!string.Equals(decision.SwitchValue?.Trim(), "1", StringComparison.Ordinal)) {
            yield return "DORRIRIO_TEST_AUTH is not 1";
        }
        if (!TestAuthMode.HasSecret(decision.Secret)) yield return "the test auth secret is missing";
        if (!TestAuthMode.IsLocalHost(decision.Host)) yield return $"host is '{Display(decision.Host)}' instead of localhost";
        if (!TestAuthMode.IsLocalHost(decision.ProcessHost)) {
            yield return $"process host is '{Display(decision.ProcessHost)}' instead of localhost";
        }
    }

    private static string Display(string? value) => string.IsNullOrWhiteSpace(value) ? "(none)" : value.Trim();
}
