/*
 * Registers the theme as a nopCommerce plugin that is both an admin menu plugin and a widget.
 * Installing adds the plugin's system name to the active widget list, saves default theme settings
 * and imports English resource strings from an XML file. Uninstalling reverses each of these steps
 * and deletes the resources named in that same XML file. As a widget it asks for the head HTML tag
 * zone and the "home_page_text" zone, and picks a view component for each. ManageSiteMapAsync
 * builds a three-level admin menu branch and merges it into an existing branch when one has the
 * same localized root title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Obdabex.Theme.BlackShop.Models;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using Nop.Services.Cms;
using Nop.Data;
using System.Threading.Tasks;

namespace Nop.Obdabex.Theme.BlackShop
{
    public class BlackShopPlugin : BasePlugin, IAdminMenuPlugin, IWidgetPlugin
    {
        #region Properties

        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;
        private readonly IRepository<Language> _languageRepository;
        private readonly INopFileProvider _fileProvider;
        private readonly IWebHelper _webHelper;
        private readonly ISettingService _settingService;
        private readonly WidgetSettings _widgetSettings;
        /// <summary>
        /// Returning false keeps the plugin listed on the admin widget page.
        /// </summary>
        public bool HideInWidgetList => false;

        #endregion

        #region CTOR

        public BlackShopPlugin(ILocalizationService localizationService,
            IPermissionService permissionService,
            IRepository<Language> languageRepository,
            INopFileProvider fileProvider,
            IWebHelper webHelper,
            ISettingService settingService,
            WidgetSettings widgetSettings)
        {
            _localizationService = localizationService;
            _permissionService = permissionService;
            _languageRepository = languageRepository;
            _fileProvider = fileProvider;
            _webHelper = webHelper;
            _settingService = settingService;
            _widgetSettings = widgetSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Install The locale Resource for Your Plugin
        /// </summary>
        protected virtual async Task InstallLocaleResources()
        {
            //Get the English Language object and then start localizing your plugin string resource for that language.
            var englishLanguage = _languageRepository.Table.FirstOrDefault(l => l.LanguageCulture.ToLower() == "en-us" && l.Published);
            // If there is no published en-US language, the first language row of any culture is
            // used instead. If the table is empty, nothing is imported.
            if (englishLanguage == null)
                englishLanguage = _languageRepository.Table.FirstOrDefault();

            // The search pattern has no wildcard, so the loop body runs once when
            // ResourceString_EN.xml exists and not at all when it does not.
            // Directory.EnumerateFiles throws if the ResourceString directory itself is missing.
            if (englishLanguage != null)
                foreach (var filePath in Directory.EnumerateFiles(_fileProvider.MapPath("~/Plugins/Obdabex.BlackShop/Localization/ResourceString"),
                    "ResourceString_EN.xml", SearchOption.TopDirectoryOnly))
                    using (var streamReader = new StreamReader(filePath))
                    {
                        // Each resource in the XML is imported for the chosen language only. Other
                        // languages get no rows from this call.
                        await _localizationService.ImportResourcesFromXmlAsync(englishLanguage, streamReader);
                    }
        }

        //Delete Locale Resource

        protected virtual async Task DeleteLocaleResources()
        {
            // Deletion is driven by the current contents of the XML file, so a resource no longer
            // listed there is not removed. A missing file makes XDocument.Load throw.
            var path = Path.Combine(_fileProvider.MapPath("~/Plugins/Obdabex.BlackShop/Localization/ResourceString"), "ResourceString_EN.xml");
            // Names are taken from the Name attribute of every LocaleResource element at any
            // depth. An element without that attribute throws when the sequence is enumerated in
            // the loop below.
            IEnumerable<string> resourceNames = XDocument.Load(path).Descendants("LocaleResource").Select(resource => resource.Attribute("Name").Value);

            foreach (var resourceName in resourceNames)
            {
                // Deletes by resource name, matching what InstallLocaleResources imported for the
                // English (or fallback) language.
                await _localizationService.DeleteLocaleResourceAsync(resourceName);
            }
        }

        /// <summary>
        /// Gets a configuration page URL
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            // Appends the admin route to the store location, so the configure link points at the
            // Configure action of the BlackShop controller in the Admin area.
            return _webHelper.GetStoreLocation() + "Admin/BlackShop/Configure";
        }

        /// <summary>
        /// Install plugin
        /// </summary>
        public override async Task InstallAsync()
        {
            // The Contains check keeps a second install from adding a duplicate entry, and
            // settings are saved only when the list actually changes.
            if (!_widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                _widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(_widgetSettings);
            }
            
            // Only Enable, HomePageText, RemoveDesignedBynopObdabex and the two colors are set.
            // Other properties keep their C# defaults: null URLs and CustomHeadStyle, LogoImageId
            // 0 and CssVersion 0. The HTML holds four service boxes shown in the home page text
            // zone.
            var blackShopThemeSetting = new BlackShopThemeSettings()
            {
                Enable = true,
                HomePageText = @"
                    <section class=""bs_service_section"">
                     <div class=""bs_service_main"">
                      <div class=""bs_service_box"">
                       <div class=""bs_service_sub_box"">
                        <div class=""linearicons-plane l-icon""></div>
                        <div class=""bs_service_world_delivery"">
                         <h3>Worldwide Delivery</h3>
                         <p>
                          we ship to over 200 countries &amp; regions and time to time Delivery.
                         </p>
                        </div>
                       </div>
                      </div>
                      <div class=""bs_service_box"">
                       <div class=""bs_service_sub_box"">
                        <div class=""linearicons-bag-dollar l-icon""></div>
                        <div class=""bs_service_world_delivery"">
                         <h3>Safe Payment</h3>
                         <p>Pay with the world's most popular and secure payment methods.</p>
                        </div>
                       </div>
                      </div>
                      <div class=""bs_service_box"">
                       <div class=""bs_service_sub_box"">
                        <div class=""linearicons-license2 l-icon""></div>
                        <div class=""bs_service_world_delivery"">
                         <h3>Shop With Confidence</h3>
                         <p>Our Buyer Protection covers your purchase from click to delivery.</p>
                        </div>
                       </div>
                      </div>
                      <div class=""bs_service_box"">
                       <div class=""bs_service_sub_box"">
                        <div class=""linearicons-timer l-icon""></div>
                        <div class=""bs_service_world_delivery"">
                         <h3>24/7 Help center</h3>
                         <p>Round-the-clock assistance for a smooth shopping experience.</p>
                        </div>
                       </div>
                      </div>
                     </div>
                    </section>",
                RemoveDesignedBynopObdabex = false,
                Color1 = "#222",
                Color2 = "#D6D6D6"
            };
            // Saving here overwrites any BlackShopThemeSettings already stored from an earlier
            // install.
            await _settingService.SaveSettingAsync(blackShopThemeSetting);
            //locales
            await InstallLocaleResources();

            // The base call runs last, after widget activation, settings and resources are in
            // place.
            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall plugin
        /// </summary>
        public override async Task UninstallAsync()
        {
            // Mirrors InstallAsync: the system name is removed and the widget settings are saved
            // only if the name was present.
            if (_widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                _widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(_widgetSettings);
            }
            // Removes every stored BlackShopThemeSettings property, including colors and
            // CssVersion.
            await _settingService.DeleteSettingAsync<BlackShopThemeSettings>();
            //locales
            await DeleteLocaleResources();

            // As in InstallAsync, the base call comes after the plugin's own cleanup.
            await base.UninstallAsync();
        }

        /// <summary>
        ///     Gets widget zones where this widget should be rendered
        /// </summary>
        /// <returns>Widget zones</returns>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            // A new list is built on each call. The "home_page_text" zone name must match the
            // string tested in GetWidgetViewComponentName.
            return Task.FromResult<IList<string>>(new List<string>
            {
                PublicWidgetZones.HeadHtmlTag, "home_page_text"
            });
        }

        public string GetWidgetViewComponentName(string widgetZone)
        {
            // The match is exact and case-sensitive. HeadHtmlTag and any other zone fall through
            // to ThemeCss, which emits the stylesheet link.
            if (widgetZone == "home_page_text") return "HomepageText";
            return "ThemeCss";
        }

        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {

            // The root "Obdabex" node is used only when no existing root child has the same
            // localized title (see below). Every node's Visible flag comes from a separate
            // Authenticate call, so the whole branch is hidden from users without ManagePlugins.
            SiteMapNode parentNode = new SiteMapNode()
            {
                Title = await _localizationService.GetResourceAsync("Nop.Obdabex.Sitemap.Root.nopObdabex"),
                SystemName = "Obdabex",
                RouteValues = new RouteValueDictionary() { { "area", "Admin" } },
                IconClass = "fa fa-plug",
                Visible = await Authenticate()
            };

            var blackShopNode = new SiteMapNode
            {
                Title = await _localizationService.GetResourceAsync("Nop.Obdabex.Sitemap.BlackShop"),
                SystemName = "Obdabex.BlackShop",
                RouteValues = new RouteValueDictionary() { { "area", "Admin" } },
                Visible = await Authenticate(),
                IconClass = "fa fa-tags",
            };
            // Building the full branch first lets the merge below attach either the whole
            // BlackShop subtree or only its configure leaf.
            parentNode.ChildNodes.Add(blackShopNode);

            var configureNode = new SiteMapNode
            {
                Title = await _localizationService.GetResourceAsync("Nop.Obdabex.Sitemap.BlackShop.Configuration"),
                ControllerName = "BlackShop",
                ActionName = "Configure",
                Visible = await Authenticate(),
                SystemName = "Obdabex.BlackShop.Configuration",
                IconClass = "fa fa-genderless"
            };
            blackShopNode.ChildNodes.Add(configureNode);

            var obdabexTitle = await _localizationService.GetResourceAsync("Nop.Obdabex.Sitemap.Root.nopObdabex");
            // The match uses the localized title, not SystemName, so it depends on the resource
            // text in the working language. If another plugin already added a root node with this
            // title, the BlackShop branch goes under that node instead of creating a second root.
            var corePluginNode = rootNode.ChildNodes.FirstOrDefault(x => x.Title == obdabexTitle);
            if (corePluginNode != null)
            {
                // The child title resource is fetched again for each child compared.
                // FirstOrDefaultAwaitAsync comes from the async LINQ extensions applied to the
                // child list.
                var bShopNode = await corePluginNode.ChildNodes
                    .FirstOrDefaultAwaitAsync(async x => x.Title == await _localizationService.GetResourceAsync("Nop.Obdabex.Sitemap.BlackShop"));
                // With no BlackShop child, blackShopNode (already holding configureNode) is added.
                // Otherwise only configureNode is added under the existing BlackShop node.
                if (bShopNode == null)
                    corePluginNode.ChildNodes.Add(blackShopNode);
                else
                    bShopNode.ChildNodes.Add(configureNode);
            }
            else
            {
                rootNode.ChildNodes.Add(parentNode);
            }
        }

        public async Task<bool> Authenticate()
        {
            // Checks the ManagePlugins permission for the current customer. The result sets each
            // menu node's visibility.
            return await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePlugins);
        }

        #endregion
    }
}
