/*
 * Holds the theme's options, which ISettingService loads and saves as a group. InstallAsync sets
 * defaults for Enable, HomePageText and the two colors, and ThemeCssViewComponent appends
 * CssVersion to the stylesheet URL.
 */
using Nop.Core.Configuration;

namespace Nop.Obdabex.Theme.BlackShop
{
    public class BlackShopThemeSettings : ISettings
    {
        public bool Enable { get; set; }
        public string HomePageText { get; set; }
        public string PinterestURL { get; set; }
        public string VimeoURL { get; set; }
        public string InstagramURL { get; set; }
        public string LinkedInURL { get; set; }
        public bool RemoveDesignedBynopObdabex { get; set; }
        public int LogoImageId { get; set; }
        public string CustomHeadStyle { get; set; }
        public string Color1 { get; set; }
        public string Color2 { get; set; }
        public int CssVersion { get; set; }
    }
}
