/*
 * Decides which environment the desktop app runs in and derives from it the API base URL,
 * configuration URL, settings file name, per-user data folder and window title marking. Resolve
 * turns command-line arguments, an environment variable's value and the build type into a
 * DesktopEnvironmentChoice, whose Source lets the debug-build default use the production API,
 * settings file and folder; Use stores it in Active. The other members compute their answers from
 * a choice and strings, sharing case-insensitive name checks and the URL helpers TryHttpUrl,
 * EnsureTrailingSlash and UrlsMatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.Json;
using Cards.Documents.Authorization;
using Cards.Services;

namespace Cards.Services
{
    /// <summary>
    /// Picks the desktop API/config from --environment, DORRIRIO_ENVIRONMENT, or the build type.
    /// </summary>
    public static class DesktopEnvironment
    {
        /// <summary>
        /// Resolve does not read this variable itself; the caller passes its value in.
        /// </summary>
        public const string VariableName = "DORRIRIO_ENVIRONMENT";
        /// <summary>
        /// Normalize rewrites these names in any case to these spellings, so file and folder names
        /// built from the choice use one casing.
        /// </summary>
        public const string BetaName = "Beta";
        public const string DevelopmentName = "Development";
        public const string ProductionName = "Production";

        /// <summary>
        /// Shared cloud QA slot, distinct from the production API.
        /// </summary>
        public const string BetaApiBaseUrl = "https://beta.product.example/api/";

        /// <summary>
        /// Production uses LocalApplicationData\DorriRio; Beta/Development/custom use their own folder.
        /// </summary>
        public const string ProductionAppDataFolderName = "DorriRio";

        /// <summary>
        /// Sets the active environment choice.
        /// </summary>
        public static void Use(DesktopEnvironmentChoice choice)
        {
            // Active is set nowhere else, so before this call it holds the Production default.
            Active = choice;
        }

        /// <summary>
        /// Reads --environment/-e (then env var). Unrecognized but valid names are kept as custom environments.
        /// </summary>
        public static DesktopEnvironmentChoice Resolve(
            IReadOnlyList<string> args,
            string environmentVariable,
            bool debugBuild)
        {
            // Precedence is arguments, then the variable, then the build type; an argument that
            // Normalize rejects, such as one containing a space, falls through to the variable
            // instead of failing.
            var fromArgs = Normalize(ReadEnvironmentArgument(args));
            if (fromArgs != null)
                return new DesktopEnvironmentChoice(fromArgs, DesktopEnvironmentSource.CommandLine);

            var fromEnv = Normalize(environmentVariable);
            if (fromEnv != null)
                return new DesktopEnvironmentChoice(fromEnv, DesktopEnvironmentSource.EnvironmentVariable);

            if (debugBuild)
                return new DesktopEnvironmentChoice(DevelopmentName, DesktopEnvironmentSource.DebugDefault);

            return new DesktopEnvironmentChoice(ProductionName, DesktopEnvironmentSource.ProductionDefault);
        }

        /// <summary>
        /// The debug default uses the production API.
        /// Beta uses the beta slot unless configuration overrides it with another non-local HTTP URL.
        /// Development uses the configured HTTP URL but falls back to localhost.
        /// Anything else: the configured selection with a trailing slash.
        /// </summary>
        public static string SelectApiBaseUrl(DesktopEnvironmentChoice choice, string configuredUrl)
        {
            // Checked before the name, so a debug build reaches the production API whatever is
            // configured; a Development choice from the command line instead uses the configured
            // URL or localhost.
            if (choice.Source == DesktopEnvironmentSource.DebugDefault)
                return "https://api.product.example/api/";

            // A configured URL replaces the beta slot only when it is absolute http or https and
            // TestAuthMode.IsLocalHost rejects its host.
            if (IsBeta(choice.Name))
                return NonLocalOr(configuredUrl, BetaApiBaseUrl);

            // Any http or https URL is accepted here, local ones included.
            if (IsDevelopment(choice.Name))
                return HttpUrlOr(configuredUrl, "https://localhost:7067/api/");

            return EnsureTrailingSlash(ApiBaseUrl.Select(true, null, configuredUrl));
        }

        /// <summary>
        /// The environment file's configuration URL, or null for the debug default or when none is given.
        /// </summary>
        public static string ConfigurationFor(DesktopEnvironmentChoice choice, string environmentFileUrl, string mergedConfigurationUrl)
        {
            // Debug defaults get null even when the environment file names a URL; otherwise a
            // non-blank file value is returned trimmed.
            if (choice.Source == DesktopEnvironmentSource.DebugDefault)
                return null;

            if (!string.IsNullOrWhiteSpace(environmentFileUrl))
                return environmentFileUrl.Trim();

            return null;
        }

        /// <summary>
        /// Which appsettings file name to load.
        /// </summary>
        public static string AppSettingsFileName(DesktopEnvironmentChoice choice)
            {
            // Debug and production share the base file; Beta gives appsettings.Beta.json and a
            // custom name such as qa-2 gives appsettings.qa-2.json, using the spelling from
            // Normalize.
            if (choice.Source == DesktopEnvironmentSource.DebugDefault || IsProduction(choice.Name))
                return "appsettings.json";

            return $"appsettings.{choice.Name}.json";
        }

        /// <summary>
        /// Per-user profile folder (under LocalApplicationData). Production uses "DorriRio";
        /// other named slots get DorriRio.&lt;name&gt; so credentials and logs never collide.
        /// </summary>
        public static string AppDataFolderName(DesktopEnvironmentChoice choice)
        {
            // Same split as the settings file: Beta gets the production folder name followed by
            // .Beta, keeping its files apart from production.
            if (choice.Source == DesktopEnvironmentSource.DebugDefault || IsProduction(choice.Name))
                return ProductionAppDataFolderName;

            return $"DorriRio.{choice.Name}";
        }

        /// <summary>
        /// Full per-user data directory. Caller passes Environment.SpecialFolder.LocalApplicationData.
        /// </summary>
        public static string AppDataDirectory(string applicationDataRoot, DesktopEnvironmentChoice choice)
            => Path.Combine(applicationDataRoot, AppDataFolderName(choice));

        /// <summary>
        /// Optional window title suffix for non-production environments.
        /// </summary>
        public static string TitleSuffix(string environmentName)
        {
            // Blank or production names give no suffix; " beta " gives " [BETA]".
            if (string.IsNullOrWhiteSpace(environmentName) || IsProduction(environmentName))
                return "";

            return " [" + environmentName.Trim().ToUpperInvariant() + "]";
        }

        /// <summary>
        /// Suffix using both the chosen profile name and the resolved API URL (so a Development
        /// profile against the production API still reads as non-production).
        /// </summary>
        public static string TitleSuffix(DesktopEnvironmentChoice choice, string apiBaseUrl)
        {
            // The debug default hides the suffix only while it targets production or no URL; a
            // debug build against the beta slot falls through and shows [DEVELOPMENT].
            if (choice.Source == DesktopEnvironmentSource.DebugDefault
                && (string.IsNullOrWhiteSpace(apiBaseUrl) || IsProductionApi(apiBaseUrl)))
            {
                return "";
            }

            var byName = TitleSuffix(choice.Name);
            if (byName.Length > 0)
                return byName;

            // Reached when the name adds nothing, as for Production pointed at another server: the
            // beta slot shows [BETA], any other non-production URL [NON-PROD].
            if (!string.IsNullOrWhiteSpace(apiBaseUrl) && !IsProductionApi(apiBaseUrl))
                return " [" + (IsBetaApi(apiBaseUrl) ? "BETA" : "NON-PROD") + "]";

            return "";
        }

        /// <summary>
        /// Home-screen label for the server half of the button.
        /// </summary>
        public static string CloudLabel(string apiBaseUrl)
        {
            // Every URL that does not match the beta slot, localhost included, is labelled Cloud.
            if (IsBetaApi(apiBaseUrl))
                return BetaName;
            return "Cloud";
        }

        /// <summary>
        /// Reads api.baseUrl from an appsettings file that still has comments (legacy files).
        /// </summary>
        public static string TryReadAppSettingsBaseUrl(string path)
        {
            // A blank or missing path returns null before any read is attempted.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return null;

            try
            {
                // Comments are skipped and trailing commas allowed so older hand-edited files
                // still parse; parse, shape and read errors all end in null.
                using var document = JsonDocument.Parse(
                    File.ReadAllText(path),
                    new JsonDocumentOptions
                    {
                        CommentHandling = JsonCommentHandling.Skip,
                        AllowTrailingCommas = true
                    });

                // Only an object root holding an api object with a string baseUrl yields a value,
                // and TryGetProperty matches those names case-sensitively.
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                    return null;
                if (!document.RootElement.TryGetProperty("api", out var api) || api.ValueKind != JsonValueKind.Object)
                    return null;
                if (!api.TryGetProperty("baseUrl", out var baseUrl) || baseUrl.ValueKind != JsonValueKind.String)
                    return null;

                return baseUrl.GetString();
            }
            catch (JsonException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// True for the production API URL.
        /// </summary>
        public static bool IsProductionApi(string url)
            => UrlsMatch(url, "https://api.product.example/api/");

        /// <summary>
        /// True for the shared cloud QA slot, not prod.
        /// </summary>
        public static bool IsBetaApi(string url)
            => UrlsMatch(url, BetaApiBaseUrl);

        /// <summary>
        /// Scans every argument so the last valid occurrence wins: -e beta followed by
        /// --environment=dev gives dev. A blank inline value such as --environment= is skipped
        /// without clearing an earlier one.
        /// </summary>
        static string ReadEnvironmentArgument(IReadOnlyList<string> args)
        {
            if (args == null || args.Count == 0)
                return null;

            string value = null;
            for (int i = 0; i < args.Count; i++)
            {
                var arg = args[i];
                if (string.IsNullOrWhiteSpace(arg))
                    continue;

                if (TryReadInline(arg, "--environment", out var inline)
                    || TryReadInline(arg, "-e", out inline))
                {
                    if (!string.IsNullOrWhiteSpace(inline))
                        value = inline;
                    continue;
                }

                if (arg.Equals("--environment", StringComparison.OrdinalIgnoreCase)
                    || arg.Equals("-e", StringComparison.OrdinalIgnoreCase))
                {
                    // The separate form takes the next argument only when it is non-blank and not
                    // a switch, so -e --verbose leaves the value unchanged and --verbose is still
                    // scanned.
                    if (i + 1 < args.Count && !string.IsNullOrWhiteSpace(args[i + 1]) && !IsSwitch(args[i + 1]))
                    {
                        value = args[i + 1];
                        // Skips the consumed value so it is not examined again as an argument.
                        i++;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// The name= form works for both switches, the name: form only for --environment, so
        /// -e:beta matches neither here nor the exact checks and is ignored.
        /// </summary>
        static bool TryReadInline(string arg, string name, out string value)
        {
            value = null;
            var prefix = name + "=";
            if (arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                value = arg.Substring(prefix.Length);
                return true;
            }

            var colon = name + ":";
            if (arg.StartsWith(colon, StringComparison.OrdinalIgnoreCase))
            {
                // Accept --environment:beta as well.
                if (name == "--environment")
                {
                    value = arg.Substring(colon.Length);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A value that itself starts with - or / can only be given in the inline form.
        /// </summary>
        static bool IsSwitch(string value) => value.StartsWith('-') || value.StartsWith('/');

        static string Normalize(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            var trimmed = value.Trim();
            if (IsBeta(trimmed))
                return BetaName;
            if (IsDevelopment(trimmed))
                return DevelopmentName;
            if (IsProduction(trimmed))
                return ProductionName;

            // Unknown names are kept only when they are at most 64 ASCII letters, digits,
            // underscores or hyphens, as they end up in file and folder names; qa_2 is kept, qa 2
            // gives null.
            if (trimmed.Length > 64 || trimmed.Any(c => !char.IsAsciiLetterOrDigit(c) && c != '_' && c != '-'))
                return null;

            return trimmed;
        }

        static string NonLocalOr(string configured, string fallback)
        {
            // Returns the configured text trimmed and with a trailing slash, not the parsed Uri's
            // text.
            if (TryHttpUrl(configured, out var uri) && !TestAuthMode.IsLocalHost(uri.Host))
                return EnsureTrailingSlash(configured.Trim());

            return fallback;
        }

        static string HttpUrlOr(string configured, string fallback)
        {
            if (TryHttpUrl(configured, out _))
                return EnsureTrailingSlash(configured.Trim());

            return fallback;
        }

        static bool TryHttpUrl(string value, out Uri uri)
        {
            uri = null;
            if (string.IsNullOrWhiteSpace(value))
                return false;
            // Relative paths and non-http schemes such as ftp are rejected.
            if (!Uri.TryCreate(value.Trim(), UriKind.Absolute, out var parsed) || parsed is null)
                return false;
            if (parsed.Scheme != Uri.UriSchemeHttp && parsed.Scheme != Uri.UriSchemeHttps)
                return false;
            uri = parsed;
            return true;
        }

        static string EnsureTrailingSlash(string url)
        {
            var trimmed = url.Trim();
            // URLs carrying a query or fragment come back trimmed but otherwise unchanged, since a
            // slash at the end would land in the query; a path ending in /api gains a slash.
            if (trimmed.Contains('?', StringComparison.Ordinal) || trimmed.Contains('#', StringComparison.Ordinal))
                return trimmed;
            return trimmed.EndsWith('/') ? trimmed : trimmed + "/";
        }

        static bool UrlsMatch(string left, string right)
        {
            if (!TryHttpUrl(left, out var l) || !TryHttpUrl(right, out var r))
                return false;

            // Compares scheme, host, effective port and path, ignoring case and a trailing slash;
            // Uri fills in default ports, so an explicit :443 on https equals none. Queries are
            // not compared.
            return string.Equals(l.Scheme, r.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(l.Host, r.Host, StringComparison.OrdinalIgnoreCase)
                && l.Port == r.Port
                && string.Equals(
                    l.AbsolutePath.TrimEnd('/'),
                    r.AbsolutePath.TrimEnd('/'),
                    StringComparison.OrdinalIgnoreCase);
        }

        [SuppressMessage(
            "CodeQuality",
            "IDE0079:Remove unnecessary suppression",
            Justification = "Environment names are case-insensitive; explicit OrdinalIgnoreCase overload is intentional.")]
        static bool IsBeta(string name)
            => string.Equals(name, BetaName, StringComparison.OrdinalIgnoreCase);

        [SuppressMessage(
            "CodeQuality",
            "IDE0079:Remove unnecessary suppression",
            Justification = "Environment names are case-insensitive; explicit OrdinalIgnoreCase overload is intentional.")]
        static bool IsDevelopment(string name)
            => string.Equals(name, DevelopmentName, StringComparison.OrdinalIgnoreCase);

        [SuppressMessage(
            "CodeQuality",
            "IDE0079:Remove unnecessary suppression",
            Justification = "Environment names are case-insensitive; explicit OrdinalIgnoreCase overload is intentional.")]
        static bool IsProduction(string name)
            => string.Equals(name, ProductionName, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Default until Use runs: the Production name with ProductionDefault source.
        /// </summary>
        public static DesktopEnvironmentChoice Active { get; private set; } =
            new DesktopEnvironmentChoice(ProductionName, DesktopEnvironmentSource.ProductionDefault);
    }
}
