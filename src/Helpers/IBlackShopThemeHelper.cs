/*
 * Declares the theme operations the admin controller calls: building preset CSS from comma-joined
 * colours and a plug-in system name, keeping or removing it per store id, and rewriting the style
 * files.
 */
using Nop.Obdabex.Theme.BlackShop.Domain;
using System.Threading.Tasks;

namespace Nop.Obdabex.Theme.BlackShop.Helpers
{
    public interface IBlackShopThemeHelper
    {
        string GeneratePresetCss(string commaSeparatedColors, string pluginSystemName);
        Task AddThemeValueAsync(BlackShopConfiguration themeConfiguration, int storeId);
        Task<string> GetThemeValueAsync(BlackShopConfiguration themeConfiguration, int storeId = 0);
        Task RemoveThemeValueAsync(int storeId = 0);
        Task WriteCustomThemeStylesToFilesAsync();
        Task<bool> IsPluginEnableAsync();
    }
}
