/*
 * A view component that renders the "home_page_text" widget zone. It reads HomePageText as a
 * localized setting for the working language and the current store, wraps it in BlackShopModel and
 * returns the component's default view.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Obdabex.Theme.BlackShop.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Components;
using System.Threading.Tasks;

namespace Nop.Obdabex.Theme.BlackShop.Components
{
    [ViewComponent(Name = "HomepageText")]
    public class HomepageTextViewComponent : NopViewComponent
    {
        #region Fields 
        private readonly BlackShopThemeSettings _blackShopSettings;
        private readonly ILocalizationService _localizationService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        #endregion
        #region Ctor
        public HomepageTextViewComponent(
            BlackShopThemeSettings blackShopSettings,
            ILocalizationService localizationService,
            IStoreContext storeContext,
            IWorkContext workContext)
        {
            _blackShopSettings = blackShopSettings;
            _localizationService = localizationService;
            _storeContext = storeContext;
            _workContext = workContext;
        }
        #endregion

        public async Task<IViewComponentResult> InvokeAsync()
        {
            // The language id and store id are both resolved before the lookup, so the home page
            // text can differ per language and per store. The raw HTML from the settings reaches
            // the view unchanged.
            var model = new BlackShopModel
            {
                HomePageText = await _localizationService.GetLocalizedSettingAsync(_blackShopSettings, x => x.HomePageText,
                (await _workContext.GetWorkingLanguageAsync()).Id, (await _storeContext.GetCurrentStoreAsync()).Id)
            };

            return View(model);
        }
    }
}
