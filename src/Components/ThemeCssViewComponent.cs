/*
 * Emits the theme stylesheet for the head HTML tag zone. It builds a per-store CSS file path, asks
 * IBlackShopThemeHelper to write the files for all stores when this store's file is missing, and
 * passes the path with a version query to a fixed view.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Obdabex.Theme.BlackShop.Helpers;
using Nop.Web.Framework.Components;
using System.IO;
using System.Threading.Tasks;

namespace Nop.Obdabex.Theme.BlackShop.Components
{
    [ViewComponent(Name = "ThemeCss")]
    public class ThemeCssViewComponent : NopViewComponent
    {
        #region Fields 

        private readonly IStoreContext _storeContext;
        private readonly INopFileProvider _nopFileProvider;
        private readonly IBlackShopThemeHelper _blackShopThemeHelper;
        private readonly BlackShopThemeSettings _blackShopThemeSettings;
        #endregion

        #region Ctor

        public ThemeCssViewComponent(IStoreContext storeContext,
            INopFileProvider nopFileProvider,
            IBlackShopThemeHelper blackShopThemeHelper,
            BlackShopThemeSettings blackShopThemeSettings)
        {
            _storeContext = storeContext;
            _nopFileProvider = nopFileProvider;
            _blackShopThemeHelper = blackShopThemeHelper;
            _blackShopThemeSettings = blackShopThemeSettings;
        }

        #endregion

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone)
        {
            // For store id 2 this gives ~/Themes/BlackShop/Content/css/Obdabex.BlackShop-2.css.
            // The name must match the one CreateCustomStyleFilesAsync writes.
            var cssPath = $"~/Themes/BlackShop/Content/css/{BlackShopUtilities.SystemName}-{_storeContext.GetCurrentStore().Id}.css";
            // Files are generated lazily on the first request, and an existing file is never
            // rewritten here.
            if (!File.Exists(_nopFileProvider.MapPath(cssPath)))
            {
                // The helper writes files for every store, not only the current one. If it writes
                // nothing (no stored CSS or no css folder), this check runs again on every
                // request.
                await _blackShopThemeHelper.WriteCustomThemeStylesToFilesAsync();
            }

            // The path string itself is the view model of the fixed view. The CssVersion value is
            // added as ?v= so that browsers request the file again when the version changes.
            return View("~/Plugins/Obdabex.BlackShop/Views/Shared/Components/ThemeCss/Default.cshtml", $"{cssPath}?v={_blackShopThemeSettings.CssVersion}");
        }
    }
}
