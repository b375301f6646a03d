/*
 * Pins DesktopEnvironment, which picks the environment name at startup and derives per-environment
 * settings from it. Resolve takes the command-line arguments, the environment variable's value and
 * a debug flag, and returns the name together with its source. That name then selects the API base
 * URL, the settings file name, the data folder and the window title suffix.
 */
using Cards.Services;

namespace DorriRio.Tests.Services;

public class DesktopEnvironmentTests
{
    [Fact]
    public void Environment_comes_from_the_command_line_then_the_variable_then_the_build()
    {
        // Two environment arguments are given, and dev-2 from the later one is returned with the
        // CommandLine source.
        var fromArgs = DesktopEnvironment.Resolve(["-e", "beta", "--environment=dev-2"], "Development", false);
        Assert.Equal(new DesktopEnvironmentChoice("dev-2", DesktopEnvironmentSource.CommandLine), fromArgs);

        // A name that can't be a file name falls through to the variable, known names get one spelling.
        var fromVariable = DesktopEnvironment.Resolve(["--environment", "bad name!"], "BETA", false);
        // BETA from the variable is returned with the spelling Beta.
        Assert.Equal(new DesktopEnvironmentChoice("Beta", DesktopEnvironmentSource.EnvironmentVariable), fromVariable);

        // With no argument and no variable, a debug build falls back to the debug default.
        Assert.Equal(DesktopEnvironmentSource.DebugDefault, DesktopEnvironment.Resolve([], null, true).Source);
        // An -e with no value and a blank variable outside debug fall through to the production
        // name.
        Assert.Equal(DesktopEnvironment.ProductionName, DesktopEnvironment.Resolve(["-e"], " ", false).Name);
    }

    [Fact]
    public void Api_base_url_follows_the_environment_and_the_setting()
    {
        // The .invalid top-level domain is reserved, so this URL can never reach a real server.
        var configured = "http://api-under-test.invalid:5080/api";
        var development = new DesktopEnvironmentChoice(DesktopEnvironment.DevelopmentName, DesktopEnvironmentSource.CommandLine);
        var beta = new DesktopEnvironmentChoice(DesktopEnvironment.BetaName, DesktopEnvironmentSource.EnvironmentVariable);
        var custom = new DesktopEnvironmentChoice("qa", DesktopEnvironmentSource.CommandLine);

        // The configured URL is used with a trailing slash.
        Assert.Equal(configured + "/", DesktopEnvironment.SelectApiBaseUrl(development, configured));
        Assert.Equal(configured + "/", DesktopEnvironment.SelectApiBaseUrl(custom, configured));
        // Beta never runs against a local server; custom environments never take a local one either.
        Assert.Equal(DesktopEnvironment.BetaApiBaseUrl, DesktopEnvironment.SelectApiBaseUrl(beta, "http://localhost:5080/api/"));
        // A custom environment given a local or unparseable URL falls back to the production API.
        Assert.Equal(ApiBaseUrl.Production, DesktopEnvironment.SelectApiBaseUrl(custom, "http://localhost:5080/api/"));
        Assert.Equal(ApiBaseUrl.Production, DesktopEnvironment.SelectApiBaseUrl(custom, "not a url"));
    }

    [Fact]
    public void Each_environment_keeps_its_own_settings_file_data_folder_and_title()
    {
        var production = new DesktopEnvironmentChoice(DesktopEnvironment.ProductionName, DesktopEnvironmentSource.ProductionDefault);
        var beta = new DesktopEnvironmentChoice(DesktopEnvironment.BetaName, DesktopEnvironmentSource.CommandLine);

        Assert.Equal("appsettings.json", DesktopEnvironment.AppSettingsFileName(production));
        Assert.Equal("appsettings.Beta.json", DesktopEnvironment.AppSettingsFileName(beta));
        Assert.Equal("DorriRio", DesktopEnvironment.AppDataFolderName(production));
        Assert.Equal("DorriRio.Beta", DesktopEnvironment.AppDataFolderName(beta));
        // Production has no title suffix, while Beta shows [BETA].
        Assert.Equal("", DesktopEnvironment.TitleSuffix(production.Name));
        Assert.Equal(" [BETA]", DesktopEnvironment.TitleSuffix(beta.Name));
    }

    [Fact]
    public void Settings_file_base_url_is_read_from_a_file_with_comments()
    {
        // The temp file is removed in finally, even when an assertion fails.
        var path = Path.GetTempFileName();
        try
        {
            // The file has a comment and trailing commas, so the reader must accept both.
            File.WriteAllText(path, "{ // local\n \"api\": { \"baseUrl\": \"http://api-under-test.invalid/api/\", }, }");
            Assert.Equal("http://api-under-test.invalid/api/", DesktopEnvironment.TryReadAppSettingsBaseUrl(path));
            // When api is a string rather than an object there is no baseUrl to read, and null
            // comes back instead of an exception.
            File.WriteAllText(path, "{ \"api\": \"x\" }");
            Assert.Null(DesktopEnvironment.TryReadAppSettingsBaseUrl(path));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
