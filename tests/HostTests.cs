/*
 * Drives the plug-in end to end through an in-memory test server built by WebApplicationFactory,
 * with requests sent as an admin on localhost. The helpers install or uninstall the plug-in
 * through the admin Install endpoint. They scrape the configure form into a name/value dictionary,
 * post it back with chosen changes under a chosen store scope, and fetch a store's stylesheet by
 * following the link on its home page. xUnit makes a new instance for each test, so each test gets
 * its own factory, which Dispose tears down.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;
using Nop.Obdabex.Theme.BlackShop;
using Nop.Obdabex.Theme.BlackShop.Helpers;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;
using Xunit;

/// <summary>
/// The jobs run through the stand-in host, as a person runs them in a browser: store 1 answers at
/// localhost, store 2 at 127.0.0.1.
/// </summary>
public class HostTests : IDisposable
{
    /// <summary>
    /// Fixed start of each store's stylesheet path; the store id, ".css" and a "?v=" version query
    /// follow it, as in "…BlackShop-1.css?v=0".
    /// </summary>
    private const string CssLink = "/Themes/BlackShop/Content/css/Obdabex.BlackShop-";
    private readonly WebApplicationFactory<Program> _factory = new();
    private readonly HttpClient _admin;

    public HostTests()
    {
        _admin = Client("localhost");
    }

    public void Dispose() => _factory.Dispose();

    private HttpClient Client(string host) => _factory.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri($"http://{host}") });

    /// <summary>
    /// Each call opens a new scope, so scoped services resolved by separate calls are separate
    /// instances.
    /// </summary>
    private T Service<T>() => _factory.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    private async Task<string> InstallAsync(bool install)
    {
        // install=true installs and install=false uninstalls. The admin page that comes back is
        // returned for markup checks. EnsureSuccessStatusCode throws on any non-2xx answer.
        var response = await _admin.PostAsync($"/Admin/Home/Install?systemName=Obdabex.BlackShop&install={install}", null);
        return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Mimics what a browser would submit. Unchecked checkboxes are dropped, and TryAdd keeps the
    /// first input of a name. So a checked box's "true" wins over the hidden "false" input that
    /// shares its name, while an unchecked box leaves only the hidden "false".
    /// </summary>
    private static Dictionary<string, string> Fields(string page)
    {
        var fields = new Dictionary<string, string>();
        foreach (var input in Regex.Matches(page, "<input [^>]*>").Select(m => m.Value).Where(i => !i.Contains("checkbox") || i.Contains("checked")))
            fields.TryAdd(Regex.Match(input, " name=\"([^\"]*)\"").Groups[1].Value, WebUtility.HtmlDecode(Regex.Match(input, " value=\"([^\"]*)\"").Groups[1].Value));
        // The pattern skips one line break after the opening tag. Singleline lets the text span
        // lines, and the lazy match stops at the first closing tag. Textareas overwrite any input
        // of the same name.
        foreach (Match textarea in Regex.Matches(page, "<textarea [^>]*name=\"([^\"]*)\"[^>]*>\r?\n?(.*?)</textarea>", RegexOptions.Singleline))
            fields[textarea.Groups[1].Value] = WebUtility.HtmlDecode(textarea.Groups[2].Value);
        return fields;
    }

    private async Task<Dictionary<string, string>> ConfigureAsync(int storeScope, params (string Name, string Value)[] changes)
    {
        // The scope is set before reading, so the form read and posted belongs to that scope; 0 is
        // all stores.
        await _admin.PostAsync($"/Admin/Home/StoreScope?storeId={storeScope}", null);
        var fields = Fields(await _admin.GetStringAsync("/Admin/BlackShop/Configure"));
        // A null value removes the field so nothing is posted for it, as unticking a box would.
        // Any other value replaces or adds the field.
        foreach (var (name, value) in changes)
            if (value == null)
                fields.Remove(name);
            else
                fields[name] = value;
        var response = await _admin.PostAsync("/Admin/BlackShop/Configure", new FormUrlEncodedContent(fields));
        // Returns the fields of the page the post answers with, so callers can read what was saved
        // and which overrides are ticked.
        return Fields(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync());
    }

    private async Task<string> CssAsync(int storeId, string host)
    {
        var client = Client(host);
        // The version digits change after each save, so the pattern accepts any number. The link
        // is then fetched on the same host.
        var link = Regex.Match(await client.GetStringAsync("/"), $"{CssLink}{storeId}\\.css\\?v=\\d+").Value;
        return await client.GetStringAsync(link);
    }

    [Fact]
    public async Task InstallShowsMenuAndWidgetsAndUninstallRemovesThem()
    {
        var home = Client("localhost");
        // Before install no theme stylesheet is linked, yet a cross-origin request already gets a
        // wildcard CORS header.
        Assert.DoesNotContain(CssLink, await home.GetStringAsync("/"));
        var request = new HttpRequestMessage(HttpMethod.Get, "/") { Headers = { { "Origin", "http://other.test" } } };
        Assert.Equal("*", (await home.SendAsync(request)).Headers.GetValues("Access-Control-Allow-Origin").Single());

        var admin = await InstallAsync(true);
        Assert.Contains("<span>Obdabex</span>", admin);
        Assert.Contains("<span>BlackShop</span>", admin);
        Assert.Contains("<a href=\"/Admin/BlackShop/Configure\">Configure</a>", admin);
        // The Configure link is expected twice, once relative and once absolute.
        Assert.Contains("<a href=\"http://localhost/Admin/BlackShop/Configure\">Configure</a>", admin);
        var page = await home.GetStringAsync("/");
        Assert.Contains($"<link rel=\"stylesheet\" href=\"{CssLink}1.css?v=0\" />", page);
        Assert.Contains("<h3>Worldwide Delivery</h3>", page);
        // The second host gets store 2's stylesheet, also at version 0.
        Assert.Contains($"{CssLink}2.css?v=0", await Client("127.0.0.1").GetStringAsync("/"));
        Assert.True(await Service<IBlackShopThemeHelper>().IsPluginEnableAsync());

        admin = await InstallAsync(false);
        Assert.DoesNotContain("Configure", admin);
        page = await home.GetStringAsync("/");
        Assert.DoesNotContain(CssLink, page);
        Assert.DoesNotContain("Worldwide Delivery", page);
        Assert.False(await Service<IBlackShopThemeHelper>().IsPluginEnableAsync());
        // Uninstall clears the active widgets and the theme settings. It also removes the sitemap
        // resource, so looking it up gives the key back.
        Assert.Empty((await Service<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);
        Assert.Null((await Service<ISettingService>().LoadSettingAsync<BlackShopThemeSettings>()).HomePageText);
        Assert.Equal("Nop.Obdabex.Sitemap.BlackShop", await Service<ILocalizationService>().GetResourceAsync("Nop.Obdabex.Sitemap.BlackShop"));
    }

    [Fact]
    public async Task ColoursReachTheCssOfAllStoresOrOfTheStoreThatOverridesThem()
    {
        await InstallAsync(true);
        await ConfigureAsync(0, ("Color1", "#111111"), ("Color2", "#eeeeee"));
        var cssFile = Service<INopFileProvider>().MapPath($"~{CssLink}1.css");
        // The timestamp is taken after the save. Serving the home page must leave the file
        // untouched while the link's version moves from 0 to 1.
        var written = File.GetLastWriteTimeUtc(cssFile);
        Assert.Contains($"{CssLink}1.css?v=1", await Client("localhost").GetStringAsync("/"));
        Assert.Equal(written, File.GetLastWriteTimeUtc(cssFile));
        // With no overrides, both stores take the all-stores colours.
        foreach (var (storeId, host) in new[] { (1, "localhost"), (2, "127.0.0.1") })
            Assert.Contains("color: #111111; background-color: #eeeeee;", await CssAsync(storeId, host));

        // Store 2 overrides Color1 only. Color2 stays unticked, so it keeps inheriting #eeeeee,
        // and store 1 keeps #111111.
        var fields = await ConfigureAsync(2, ("Color1", "#ff0000"), ("Color1_OverrideForStore", "true"));
        Assert.Equal(("true", "false"), (fields["Color1_OverrideForStore"], fields["Color2_OverrideForStore"]));
        Assert.Contains("color: #ff0000; background-color: #eeeeee;", await CssAsync(2, "127.0.0.1"));
        Assert.Contains("color: #111111;", await CssAsync(1, "localhost"));

        // Dropping the override field unticks it. Store 2 then falls back to the all-stores
        // Color1, and the form shows the inherited #111111.
        fields = await ConfigureAsync(2, ("Color1_OverrideForStore", null));
        Assert.Equal(("false", "#111111"), (fields["Color1_OverrideForStore"], fields["Color1"]));
        Assert.Contains("color: #111111;", await CssAsync(2, "127.0.0.1"));

        // An empty Color2 is posted alongside a new Color1, and only Color1 is checked in the
        // stylesheet.
        await ConfigureAsync(0, ("Color1", "#123456"), ("Color2", ""));
        Assert.Contains("color: #123456;", await CssAsync(1, "localhost"));
    }

    [Fact]
    public async Task HomePageTextFollowsTheWorkingLanguage()
    {
        await InstallAsync(true);
        // The second locale entry is expected for languageId=2. Language 1 keeps the default text,
        // which contains "Worldwide Delivery".
        await ConfigureAsync(0, ("Locales[1].HomePageText", "<p>Willkommen</p>"));
        var home = Client("localhost");
        Assert.Contains("<p>Willkommen</p>", await home.GetStringAsync("/?languageId=2"));
        var page = await home.GetStringAsync("/?languageId=1");
        Assert.DoesNotContain("Willkommen", page);
        Assert.Contains("Worldwide Delivery", page);
    }

    [Fact]
    public async Task ConfigurePageNeedsManagePlugins()
    {
        await InstallAsync(true);
        ((PermissionService)Service<IPermissionService>()).Granted.Clear();
        Assert.Equal(HttpStatusCode.Forbidden, (await _admin.GetAsync("/Admin/BlackShop/Configure")).StatusCode);
    }
}
