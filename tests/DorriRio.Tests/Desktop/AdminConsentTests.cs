/*
 * Checks AdminConsentUrls. The menu URL goes to the organizations admin-consent path with the
 * desktop client id and the production callback. ResolveRedirectUri accepts the beta callback only
 * together with the beta container app name, and falls back to the production callback for
 * anything else. NormalizeTenant keeps a GUID tenant id, lowercased and without braces, and turns
 * any other value into the organizations tenant.
 */
using System.Web;
using Cards.Documents.Authorization;

namespace DorriRio.Tests.Desktop;

/// <summary>The shell's Admin > Grant Admin Consent opens the consent page AdminConsentUrls builds.</summary>
public class AdminConsentTests
{
    [Fact]
    public void The_menu_opens_the_consent_page_of_the_callers_organization_for_the_desktop_client()
    {
        var url = new Uri(AdminConsentUrls.BuildDesktopMenuUrl());
        // ParseQueryString decodes the query, so the values compare with the constants unescaped.
        var query = HttpUtility.ParseQueryString(url.Query);

        Assert.Equal("/organizations/adminconsent", url.AbsolutePath);
        Assert.Equal(AdminConsentUrls.WpfClientId, query["client_id"]);
        Assert.Equal(AdminConsentUrls.CallbackUrl, query["redirect_uri"]);
    }

    [Fact]
    public void Only_known_callbacks_become_the_redirect_and_only_tenant_ids_the_tenant()
    {
        var beta = AdminConsentUrls.BetaCallbackUrl;
        Assert.Equal(beta, AdminConsentUrls.ResolveRedirectUri(beta, AdminConsentUrls.BetaContainerAppName));
        // Naming beta outside the beta container, another host or a container address gives production's.
        Assert.Equal(AdminConsentUrls.CallbackUrl, AdminConsentUrls.ResolveRedirectUri(beta, "other-app"));
        // A callback with the right path is still refused on a host other than the known ones, as
        // is a container-apps host even when the beta app name is given.
        Assert.Equal(AdminConsentUrls.CallbackUrl, AdminConsentUrls.ResolveRedirectUri("https://evil.example" + AdminConsentUrls.CallbackPath, ""));
        Assert.Equal(AdminConsentUrls.CallbackUrl, AdminConsentUrls.ResolveRedirectUri("https://app.azurecontainerapps.io" + AdminConsentUrls.CallbackPath, AdminConsentUrls.BetaContainerAppName));

        Assert.Equal("0f8fad5b-d9cb-469f-a165-70867728950e", AdminConsentUrls.NormalizeTenant("{0F8FAD5B-D9CB-469F-A165-70867728950E}"));
        // Neither "common" nor a domain name is a GUID, so both become the organizations tenant.
        Assert.Equal(AdminConsentUrls.OrganizationsTenant, AdminConsentUrls.NormalizeTenant("common"));
        Assert.Equal(AdminConsentUrls.OrganizationsTenant, AdminConsentUrls.NormalizeTenant("contoso.example"));
    }
}
