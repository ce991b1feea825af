/*
 * Unit tests that build plug-in parts directly, without the host: the view location expander, the
 * widget zone mapping, the admin site map and the theme helper's per-store values. Plugin() builds
 * each plug-in with a localization service over one published language, the shared permission
 * service and empty widget settings. It passes null for the other four services. Clearing the
 * shared service's grants affects every plug-in built after it in the same test.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Obdabex.Theme.BlackShop;
using Nop.Obdabex.Theme.BlackShop.Domain;
using Nop.Obdabex.Theme.BlackShop.Helpers;
using Nop.Obdabex.Theme.BlackShop.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Menu;
using Nop.Web.Framework.Themes;
using Xunit;

public class PluginTests
{
    /// <summary>
    /// Shared by every plug-in that Plugin() builds within one test.
    /// </summary>
    private readonly PermissionService _permissionService = new();

    private BlackShopPlugin Plugin() => new(
        new LocalizationService(new WorkContext(new HttpContextAccessor(), new MemoryRepository<Language>(new Language { Id = 1, Published = true }))),
        _permissionService, null, null, null, null, new WidgetSettings());

    private class DelayedThemeContext : IThemeContext
    {
        /// <summary>
        /// Finishes after a delay on another thread. So PopulateValues only gets the theme name if
        /// it waits for the task to complete.
        /// </summary>
        public Task<string> GetWorkingThemeNameAsync() => Task.Run(async () => { await Task.Delay(50); return "BlackShop"; });
    }

    private static ViewLocationExpanderContext ExpandedContext(string areaName, out IEnumerable<string> locations)
    {
        var httpContext = new DefaultHttpContext { RequestServices = new ServiceCollection().AddSingleton<IThemeContext, DelayedThemeContext>().BuildServiceProvider() };
        // Values starts empty and is filled by PopulateValues; the view is looked up as a main
        // page.
        var context = new ViewLocationExpanderContext(new ActionContext { HttpContext = httpContext }, "Index", "Home", areaName, null, true) { Values = new Dictionary<string, string>() };
        var expander = new BlackShopViewLocationExpander();
        expander.PopulateValues(context);
        // One base location is passed, to show what the expander puts ahead of it and what it
        // keeps.
        locations = expander.ExpandViewLocations(context, new[] { "/Views/{1}/{0}.cshtml" }).ToList();
        return context;
    }

    [Fact]
    public void ViewLocationsPutThemeAndPluginFoldersFirstAndAdminFoldersForAdminArea()
    {
        // For the storefront, the theme's folders come first, then the plug-in's own folders, then
        // the base location.
        ExpandedContext(null, out var storefront);
        Assert.Equal(new[]
        {
            "/Plugins/Obdabex.BlackShop/Themes/BlackShop/Views/{1}/{0}.cshtml",
            "/Plugins/Obdabex.BlackShop/Themes/BlackShop/Views/Shared/{0}.cshtml",
            "/Plugins/Obdabex.BlackShop/Views/{1}/{0}.cshtml",
            "/Plugins/Obdabex.BlackShop/Views/Shared/{0}.cshtml",
            "/Views/{1}/{0}.cshtml"
        }, storefront);

        var admin = ExpandedContext("Admin", out var adminLocations);
        // In the Admin area no values are populated, and only the plug-in's admin folders precede
        // the base location.
        Assert.Empty(admin.Values);
        Assert.Equal(new[]
        {
            "/Plugins/Obdabex.BlackShop/Areas/Admin/Views/{1}/{0}.cshtml",
            "/Plugins/Obdabex.BlackShop/Areas/Admin/Views/Shared/{0}.cshtml",
            "/Views/{1}/{0}.cshtml"
        }, adminLocations);
    }

    [Fact]
    public async Task WidgetZonesEachGetTheirViewComponent()
    {
        var plugin = Plugin();
        // Exactly two zones are listed. Any zone other than home_page_text, even an unknown one,
        // maps to ThemeCss.
        Assert.Equal(new[] { "head_html_tag", "home_page_text" }, await plugin.GetWidgetZonesAsync());
        Assert.Equal("HomepageText", plugin.GetWidgetViewComponentName("home_page_text"));
        Assert.Equal("ThemeCss", plugin.GetWidgetViewComponentName("head_html_tag"));
        Assert.Equal("ThemeCss", plugin.GetWidgetViewComponentName("other_zone"));
    }

    [Fact]
    public async Task SiteMapAddsOwnRootOrMergesIntoTheExistingOne()
    {
        // Node titles are compared against these resource keys.
        const string root = "Nop.Obdabex.Sitemap.Root.nopObdabex", blackShop = "Nop.Obdabex.Sitemap.BlackShop";
        var rootNode = new SiteMapNode();
        await Plugin().ManageSiteMapAsync(rootNode);
        // On an empty root, the plug-in adds its own root, a BlackShop node under it and one
        // Configure leaf. The leaf is visible while permission is granted.
        var configureNode = rootNode.ChildNodes.Single(n => n.Title == root).ChildNodes.Single(n => n.Title == blackShop).ChildNodes.Single();
        Assert.Equal(("BlackShop", "Configure", true), (configureNode.ControllerName, configureNode.ActionName, configureNode.Visible));

        // An existing root with the same title is reused rather than duplicated.
        var existingRoot = new SiteMapNode { Title = root };
        rootNode = new SiteMapNode { ChildNodes = { existingRoot } };
        await Plugin().ManageSiteMapAsync(rootNode);
        Assert.Same(existingRoot, rootNode.ChildNodes.Single());
        Assert.Equal(blackShop, existingRoot.ChildNodes.Single().Title);

        // An existing BlackShop node is reused too. With every grant cleared, its Configure child
        // is still added but hidden.
        var existingBlackShop = new SiteMapNode { Title = blackShop };
        rootNode = new SiteMapNode { ChildNodes = { new SiteMapNode { Title = root, ChildNodes = { existingBlackShop } } } };
        _permissionService.Granted.Clear();
        await Plugin().ManageSiteMapAsync(rootNode);
        Assert.Single(rootNode.ChildNodes.Single().ChildNodes);
        Assert.False(existingBlackShop.ChildNodes.Single(n => n.ActionName == "Configure").Visible);
    }

    [Fact]
    public async Task ThemeValueOfAStoreFallsBackToAllStoresWhenBlank()
    {
        var genericAttributeService = new GenericAttributeService();
        // Only the attribute service and theme context are given; the other services are null.
        var helper = new BlackShopThemeHelper(null, genericAttributeService, null, new ThemeContext(), null, null, null, null);
        // Store 0 holds the all-stores value. Store 1's blank " " counts as unset, so store 1
        // falls back to "all", as does store 3, which has nothing.
        await helper.AddThemeValueAsync(new BlackShopConfiguration { PresetCss = "all" }, 0);
        await helper.AddThemeValueAsync(new BlackShopConfiguration { PresetCss = " " }, 1);
        await helper.AddThemeValueAsync(new BlackShopConfiguration { PresetCss = "own" }, 2);

        Assert.Equal("all", await helper.GetThemeValueAsync(new BlackShopConfiguration(), 1));
        Assert.Equal("own", await helper.GetThemeValueAsync(new BlackShopConfiguration(), 2));
        Assert.Equal("all", await helper.GetThemeValueAsync(new BlackShopConfiguration(), 3));

        // After removing store 2's own value, it falls back to the all-stores value too.
        await helper.RemoveThemeValueAsync(2);
        Assert.Equal("all", await helper.GetThemeValueAsync(new BlackShopConfiguration(), 2));
    }
}
