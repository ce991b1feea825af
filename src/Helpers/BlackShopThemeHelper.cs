/*
 * Turns a LESS template into preset CSS and stores that CSS as generic attributes of
 * BlackShopConfiguration, then writes it out as one CSS file per store. GeneratePresetCss puts
 * comma-separated colors into %color-N% placeholders and compiles the result with dotless. The
 * add, get and remove methods use a key made of DynamicCssKey plus the working theme name, so
 * values are kept separately for each theme. WriteCustomThemeStylesToFilesAsync reads the stored
 * CSS per store and writes the files ThemeCssViewComponent links to. Store id 0 acts as the
 * default that reads fall back to.
 */
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Obdabex.Theme.BlackShop.Domain;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.Stores;
using Nop.Web.Framework.Themes;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Nop.Obdabex.Theme.BlackShop.Helpers
{
    public class BlackShopThemeHelper : IBlackShopThemeHelper
    {
        #region Fields

        private readonly INopFileProvider _nopFileProvider;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IStoreService _storeService;
        private readonly IThemeContext _themeContext;
        private readonly ILogger _logger;
        private readonly IPluginService _pluginService;
        private readonly IStoreContext _storeContext;
        private readonly ISettingService _settingService;

        #endregion

        public BlackShopThemeHelper(
            INopFileProvider nopFileProvider,
            IGenericAttributeService genericAttributeService,
            IStoreService storeService,
            IThemeContext themeContext,
            ILogger logger,
            IPluginService pluginService,
            IStoreContext storeContext,
            ISettingService settingService)
        {
            _nopFileProvider = nopFileProvider;
            _genericAttributeService = genericAttributeService;
            _storeService = storeService;
            _themeContext = themeContext;
            _logger = logger;
            _pluginService = pluginService;
            _storeContext = storeContext;
            _settingService = settingService;
        }

        #region Private Methods

        private string GetLessContent(string pluginSystemName)
        {
            // The template is read from the folder of the plugin whose system name is passed in,
            // not from the theme folder.
            var lessFilePath = _nopFileProvider.MapPath($@"~/Plugins/{pluginSystemName}/Content/Less/preset_theme_color.less");
            if (File.Exists(lessFilePath))
            {
                return File.ReadAllText(lessFilePath);
            }

            // An empty result makes GeneratePresetCss return an empty string without running
            // dotless.
            return string.Empty;
        }

        private string GenerateCssFromLess(string lessFileContent, string commaSeparatedColors)
        {
            // RemoveEmptyEntries drops empty items, so "#222,,#D6D6D6" yields two colors, and
            // #D6D6D6 fills %color-2%, not %color-3%. Trim then turns " #D6D6D6" into "#D6D6D6".
            // Placeholders with no matching color stay as literal text for the parser.
            var colorArray = commaSeparatedColors.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < colorArray.Length; i++)
            {
                var key = $"%color-{i + 1}%";
                var value = colorArray[i].Trim();
                lessFileContent = lessFileContent.Replace(key, value);
            }

            // Compiles the substituted LESS into CSS text.
            return dotless.Core.Less.Parse(lessFileContent);
        }

        /// <summary>
        /// This will write the stored preset css of each store to a css file named by plugin system name and store id
        /// </summary>
        /// <returns></returns>
        private async Task CreateCustomStyleFilesAsync(string themeFolderName)
        {
            var stores = await _storeService.GetAllStoresAsync();
            //create a css for each store
            var blackShopConfiguration = new BlackShopConfiguration();
            foreach (var store in stores)
            {
                // One file per store, e.g. Obdabex.BlackShop-3.css for store 3.
                var cssPath = $"~/Themes/{themeFolderName}/Content/css/{BlackShopUtilities.SystemName}-{store.Id}.css";
                // GetThemeValueAsync falls back to store 0 when this store has no value. A null
                // result skips the store and leaves any existing file untouched.
                var cssStylePreset = await GetThemeValueAsync(blackShopConfiguration, store.Id);
                // The css folder is not created. If it is missing, no file is written for any
                // store.
                if (cssStylePreset != null && Directory.Exists(_nopFileProvider.MapPath($@"~/Themes/{themeFolderName}/Content/css/")))
                {
                    try
                    {
                        File.WriteAllText(_nopFileProvider.MapPath(cssPath), cssStylePreset);
                    }
                    catch (Exception ex)
                    {
                        // A write failure is logged and the loop moves on to the next store.
                        await _logger.ErrorAsync(ex.Message, ex);
                    }
                }
            }
        }

        #endregion

        public string GeneratePresetCss(string commaSeparatedColors, string pluginSystemName)
        {
            var lessFileContent = GetLessContent(pluginSystemName);
            if (!string.IsNullOrEmpty(lessFileContent))
            {
                return GenerateCssFromLess(lessFileContent, commaSeparatedColors);
            }

            return string.Empty;
        }



        /// <summary>
        /// The entity's type and Id select the attribute owner. A null PresetCss saves nothing,
        /// while an empty string is saved.
        /// </summary>
        public async Task AddThemeValueAsync(BlackShopConfiguration themeConfiguration, int storeId)
        {
            var key = BlackShopUtilities.DynamicCssKey + await _themeContext.GetWorkingThemeNameAsync();
            if (themeConfiguration.PresetCss != null)
            {
                await _genericAttributeService.SaveAttributeAsync(themeConfiguration, key, themeConfiguration.PresetCss, storeId);
            }
        }

        public async Task<string> GetThemeValueAsync(BlackShopConfiguration themeConfiguration, int storeId = 0)
        {
            var key = BlackShopUtilities.DynamicCssKey + await _themeContext.GetWorkingThemeNameAsync();
            var value = await _genericAttributeService.GetAttributeAsync<string>(themeConfiguration, key, storeId);
            //if is null try to get default value
            if (string.IsNullOrWhiteSpace(value))
            {
                // Example: store 3 with no value reads the store 0 value. A call with storeId 0
                // has no further fallback and may return null.
                if (storeId > 0)
                {
                    value = await _genericAttributeService.GetAttributeAsync<string>(themeConfiguration, key, 0);
                }
            }
            return value;
        }

        public async Task RemoveThemeValueAsync(int storeId = 0)
        {
            // Entity id 0 and the BlackShopConfiguration key group are fixed here. Only the
            // attribute with exactly this storeId is deleted, with no fallback to store 0.
            var attributesForEntity = await _genericAttributeService.GetAttributesForEntityAsync(0, nameof(BlackShopConfiguration));
            var key = BlackShopUtilities.DynamicCssKey + await _themeContext.GetWorkingThemeNameAsync();
            var attribute = attributesForEntity?.FirstOrDefault(x => x.StoreId == storeId && x.Key == key);
            if (attribute != null)
            {
                await _genericAttributeService.DeleteAttributeAsync(attribute);
            }
        }

        #region Public Methods

        public async Task WriteCustomThemeStylesToFilesAsync()
        {
            //Get All Theme custom style assigned to all store
            var themeName = "BlackShop";
            await CreateCustomStyleFilesAsync(themeName);
        }

        /// <summary>
        /// check plugin is enable or disable
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsPluginEnableAsync()
        {
            var pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(BlackShopUtilities.SystemName,
                LoadPluginsMode.InstalledOnly);
            // Returns true only for a descriptor loaded in installed-only mode whose Installed
            // flag is also set.
            return pluginDescriptor != null && pluginDescriptor.Installed;
        }
        #endregion
    }
}
