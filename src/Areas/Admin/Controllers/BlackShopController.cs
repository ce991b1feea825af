/*
 * Backs the theme plug-in's admin configuration form. The GET action reads the theme settings for
 * the admin's active store scope into a ConfigurationModel, together with per-store override flags
 * and one localized HomePageText per language. The POST action writes the form back. Both actions
 * first require the ManagePlugins permission and otherwise answer with the access-denied view. On
 * save, the settings are stored per scope, a shared CSS version is raised, and preset CSS built
 * from the two colours is kept or dropped for the scope. The style files are then rewritten
 * through IBlackShopThemeHelper, and the POST re-runs the GET action, so the form always shows
 * what storage now holds.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Obdabex.Theme.BlackShop.Areas.Admin.Models;
using Nop.Obdabex.Theme.BlackShop.Domain;
using Nop.Obdabex.Theme.BlackShop.Helpers;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System.Threading.Tasks;

namespace Nop.Obdabex.Theme.BlackShop.Areas.Admin.Controllers
{
    /// <summary>
    /// AuthorizeAdmin limits the controller to signed-in admins, and AutoValidateAntiforgeryToken
    /// rejects a POST without a valid antiforgery token; the ManagePlugins check inside each action
    /// comes on top of both.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    [AutoValidateAntiforgeryToken]
    public class BlackShopController : BasePluginController
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;
        private readonly IRepository<Language> _languageRepository;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IBlackShopThemeHelper _blackShopThemeHelper;

        #endregion

        #region Ctor

        public BlackShopController(ILocalizationService localizationService,
            IPermissionService permissionService,
            IRepository<Language> languageRepository,
            ISettingService settingService,
            IStoreContext storeContext,
            IBlackShopThemeHelper blackShopThemeHelper)
        {
            _localizationService = localizationService;
            _permissionService = permissionService;
            _languageRepository = languageRepository;
            _settingService = settingService;
            _storeContext = storeContext;
            _blackShopThemeHelper = blackShopThemeHelper;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the settings for the store scope, where 0 means all stores, so a store with no
        /// value of its own shows the all-stores value; each property is then copied into the model
        /// one to one.
        /// </summary>
        public async Task<IActionResult> Configure()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePlugins))
                return AccessDeniedView();

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<BlackShopThemeSettings>(storeScope);
            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                Enable = settings.Enable,
                HomePageText = settings.HomePageText,
                PinterestURL = settings.PinterestURL,
                VimeoURL = settings.VimeoURL,
                InstagramURL = settings.InstagramURL,
                LinkedInURL = settings.LinkedInURL,
                RemoveDesignedBynopObdabex = settings.RemoveDesignedBynopObdabex,
                LogoImageId = settings.LogoImageId,
                CustomHeadStyle = settings.CustomHeadStyle,
                Color1 = settings.Color1,
                Color2 = settings.Color2
            };

            // An override flag tells whether the chosen store holds its own value for a property;
            // with scope 0 there is nothing to override, so the flags keep whatever the model
            // starts with.
            if (storeScope > 0)
            {
                model.Enable_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Enable, storeScope);
                model.HomePageText_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.HomePageText, storeScope);
                model.PinterestURL_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.PinterestURL, storeScope);
                model.VimeoURL_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.VimeoURL, storeScope);
                model.InstagramURL_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.InstagramURL, storeScope);
                model.LinkedInURL_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.LinkedInURL, storeScope);
                model.RemoveDesignedBynopObdabex_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.RemoveDesignedBynopObdabex, storeScope);
                model.LogoImageId_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.LogoImageId, storeScope);
                model.CustomHeadStyle_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.CustomHeadStyle, storeScope);
                model.Color1_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Color1, storeScope);
                model.Color2_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Color2, storeScope);
            }

            // Every language in the repository gets a row, published or not, in repository order.
            foreach (var language in _languageRepository.Table)
            {
                model.Locales.Add(new ConfigurationModel.ConfigurationLocalizedModel
                {
                    LanguageId = language.Id,
                    HomePageText = await _localizationService.GetLocalizedSettingAsync(settings, x => x.HomePageText, language.Id, storeScope, false)
                });
            }

            return View(model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePlugins))
                return AccessDeniedView();

            // The settings are reloaded from storage rather than built from the model, so
            // properties the form does not carry, CssVersion among them, start from their stored
            // values.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<BlackShopThemeSettings>(storeScope);
            settings.Enable = model.Enable;
            settings.HomePageText = model.HomePageText;
            settings.PinterestURL = model.PinterestURL;
            settings.VimeoURL = model.VimeoURL;
            settings.InstagramURL = model.InstagramURL;
            settings.LinkedInURL = model.LinkedInURL;
            settings.RemoveDesignedBynopObdabex = model.RemoveDesignedBynopObdabex;
            settings.LogoImageId = model.LogoImageId;
            settings.CustomHeadStyle = model.CustomHeadStyle;
            settings.Color1 = model.Color1;
            settings.Color2 = model.Color2;
            // The stylesheet link of every store changes, since every store's file is written anew.
            settings.CssVersion++;

            // With scope 0 each value is saved for all stores. With a store chosen, it is saved as
            // that store's own value when its flag is set; otherwise the store's own value is
            // deleted, so the store falls back to the all-stores one. clearCache is false on every
            // call because the cache is cleared once below.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Enable, model.Enable_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.HomePageText, model.HomePageText_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PinterestURL, model.PinterestURL_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.VimeoURL, model.VimeoURL_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.InstagramURL, model.InstagramURL_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.LinkedInURL, model.LinkedInURL_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.RemoveDesignedBynopObdabex, model.RemoveDesignedBynopObdabex_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.LogoImageId, model.LogoImageId_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.CustomHeadStyle, model.CustomHeadStyle_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Color1, model.Color1_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Color2, model.Color2_OverrideForStore, storeScope, false);
            // Saved under store 0 whatever the scope, so one counter serves all stores: with scope
            // 2 and a loaded version of 7, the value 8 is stored for all stores.
            await _settingService.SaveSettingAsync(settings, x => x.CssVersion, 0, false);

            // This call takes no store id, so each language's text is saved apart from the chosen
            // scope.
            foreach (var localized in model.Locales)
                await _localizationService.SaveLocalizedSettingAsync(settings, x => x.HomePageText, localized.LanguageId, localized.HomePageText);

            // The colours apply to the scope when it is all stores or a store that overrides them;
            // a store that no longer does goes back to the CSS of all stores.
            if (storeScope == 0 || model.Color1_OverrideForStore || model.Color2_OverrideForStore)
            {
                var configuration = new BlackShopConfiguration
                {
                    PresetCss = _blackShopThemeHelper.GeneratePresetCss($"{model.Color1},{model.Color2}", BlackShopUtilities.SystemName)
                };
                await _blackShopThemeHelper.AddThemeValueAsync(configuration, storeScope);
            }
            else
                await _blackShopThemeHelper.RemoveThemeValueAsync(storeScope);

            // Runs once, after every save above has passed clearCache false, so later reads such
            // as the re-run GET action see the new values.
            await _settingService.ClearCacheAsync();
            // Comes after the theme value was stored or removed, so the rewritten files carry this
            // post's colours.
            await _blackShopThemeHelper.WriteCustomThemeStylesToFilesAsync();

            // The page shows the saved values, not the posted ones.
            ModelState.Clear();
            // Calls the GET action within the same request, which authorizes again and rebuilds
            // the model from storage.
            return await Configure();
        }

        #endregion
    }
}
