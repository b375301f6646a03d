/*
 * Provides static key lookup over configuration. Use installs a host configuration, and Get reads
 * from it, so passing null switches Get back to a fallback root. The fallback is built lazily,
 * once, on the first Get made without a host configuration.
 */
using Microsoft.Extensions.Configuration;

namespace Cards.Services;

public static class ClientAppConfiguration
{
    public const string StimulsoftLicenseKeyKey = "stimulsoft-license-key";
    public const string ReleaseSecretsFileName = "appsettings.ReleaseSecrets.json";

    private static IConfiguration? _hostConfiguration;
    private static readonly Lazy<IConfigurationRoot> FallbackConfiguration = new(BuildFallback);

    public static void Use(IConfiguration? hostConfiguration)
    {
        _hostConfiguration = hostConfiguration;
    }

    public static string? Get(string key)
    {
        var config = _hostConfiguration ?? FallbackConfiguration.Value;
        return config[key];
    }

    private static IConfigurationRoot BuildFallback()
    {
        // The environment name picks the appsettings.{name}.json file. DOTNET_ENVIRONMENT wins
        // over ASPNETCORE_ENVIRONMENT, and Production is used when neither is set.
        var environmentName = Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT")
            ?? Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
            ?? "Production";

        // Later sources override earlier ones for the same key, so environment variables beat the
        // release secrets file, which beats both JSON files. All files are optional.
        return new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .AddJsonFile($"appsettings.{environmentName}.json", optional: true, reloadOnChange: true)
            .AddJsonFile(ReleaseSecretsFileName, optional: true, reloadOnChange: true)
            .AddEnvironmentVariables()
            .Build();
    }
}
