/*
 * Shared names: the plugin system name and the preset-CSS attribute key prefix.
 */
namespace Nop.Obdabex.Theme.BlackShop
{
    public class BlackShopUtilities
    {
        public static string SystemName = "Obdabex.BlackShop";
        public static string DynamicCssKey = "PresetCss-BlackShop.Theme";
    }
}
