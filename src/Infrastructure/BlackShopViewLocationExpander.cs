/*
 * A Razor view location expander that puts the plugin's view folders ahead of the default
 * locations. PopulateValues records the working theme name for non-admin requests, which also
 * makes that name part of the view lookup cache key. ExpandViewLocations prepends theme-specific
 * and plain plugin view paths when a theme was recorded. For the Admin area it prepends the
 * plugin's admin view paths.
 */
using Microsoft.AspNetCore.Mvc.Razor;
using Nop.Web.Framework.Themes;
using System.Collections.Generic;
using System.Linq;

namespace Nop.Obdabex.Theme.BlackShop.Infrastructure
{
    public class BlackShopViewLocationExpander : IViewLocationExpander
    {
        #region Fields
        private const string THEME_KEY = "nop.themename";
        #endregion

        #region Methods

        public IEnumerable<string> ExpandViewLocations(ViewLocationExpanderContext context, IEnumerable<string> viewLocations)
        {
            // Admin requests never record a theme (see PopulateValues), so for them only the admin
            // block below applies.
            if (context.Values.TryGetValue(THEME_KEY, out var theme))
            {
                // After interpolation, {1} is the controller and {0} the view. With theme
                // BlackShop, controller Home and view Index, the first path searched is
                // /Plugins/Obdabex.BlackShop/Themes/BlackShop/Views/Home/Index.cshtml.
                var themeViewLocation = new[]
                {
                    $"/Plugins/{BlackShopUtilities.SystemName}/Themes/{theme}/Views/{{1}}/{{0}}.cshtml",
                    $"/Plugins/{BlackShopUtilities.SystemName}/Themes/{theme}/Views/Shared/{{0}}.cshtml",
                    $"/Plugins/{BlackShopUtilities.SystemName}/Views/{{1}}/{{0}}.cshtml",
                    $"/Plugins/{BlackShopUtilities.SystemName}/Views/Shared/{{0}}.cshtml"
                };

                viewLocations = themeViewLocation.Concat(viewLocations);
            }

            if (context.AreaName != null && context.AreaName.Equals("Admin"))
            {
                // Prepended last, so the admin paths are searched before any others.
                viewLocations = new[]
                {
                    $"/Plugins/{BlackShopUtilities.SystemName}/Areas/Admin/Views/{{1}}/{{0}}.cshtml",
                    $"/Plugins/{BlackShopUtilities.SystemName}/Areas/Admin/Views/Shared/{{0}}.cshtml"
                }.Concat(viewLocations);
            }

            return viewLocations;
        }

        public void PopulateValues(ViewLocationExpanderContext context)
        {
            // The area comparison is case-sensitive, and a null area counts as non-admin.
            if (context.AreaName?.Equals("Admin") ?? false)
            {
                return;
            }

            var themeContext = (IThemeContext)context.ActionContext.HttpContext.RequestServices.GetService(typeof(IThemeContext));
            // PopulateValues is synchronous, so it waits for the async theme name through Result.
            context.Values[THEME_KEY] = themeContext.GetWorkingThemeNameAsync().Result;
        }
        #endregion
    }
}
