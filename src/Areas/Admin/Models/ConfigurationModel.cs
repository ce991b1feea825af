/*
 * A view model for a theme's admin settings page. It carries one value per setting, each paired by
 * name with an _OverrideForStore flag, along with the id of the store scope being edited. Home
 * page text can also be translated: one entry per language is kept in Locales, through the
 * ILocalizedModel contract.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Nop.Obdabex.Theme.BlackShop.Areas.Admin.Models;

public record ConfigurationModel : BaseNopModel, ILocalizedModel<ConfigurationModel.ConfigurationLocalizedModel>
{
    /// <summary>
    /// Locales starts as an empty list, so code that adds or iterates per-language entries never
    /// meets null.
    /// </summary>
    public ConfigurationModel()
    {
        Locales = new List<ConfigurationLocalizedModel>();
    }
    /// <summary>
    /// Holds the id of the store scope the page is editing. Each _OverrideForStore flag belongs to
    /// the property declared just above it.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.Enable")]
    public bool Enable { get; set; }
    public bool Enable_OverrideForStore { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.HomePageText")]
    public string HomePageText { get; set; }
    public bool HomePageText_OverrideForStore { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.PinterestURL")]
    public string PinterestURL { get; set; }
    public bool PinterestURL_OverrideForStore { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.VimeoURL")]
    public string VimeoURL { get; set; }
    public bool VimeoURL_OverrideForStore { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.InstagramURL")]
    public string InstagramURL { get; set; }
    public bool InstagramURL_OverrideForStore { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.LinkedInURL")]
    public string LinkedInURL { get; set; }
    public bool LinkedInURL_OverrideForStore { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.RemoveDesignedBynopObdabex")]
    public bool RemoveDesignedBynopObdabex { get; set; }
    public bool RemoveDesignedBynopObdabex_OverrideForStore { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.LogoImage")]
    [UIHint("Picture")]
    public int LogoImageId { get; set; }
    public bool LogoImageId_OverrideForStore { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.CustomHeadStyle")]
    public string CustomHeadStyle { get; set; }
    public bool CustomHeadStyle_OverrideForStore { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.Color1")]
    public string Color1 { get; set; }
    public bool Color1_OverrideForStore { get; set; }

    [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.Color2")]
    public string Color2 { get; set; }
    public bool Color2_OverrideForStore { get; set; }

    public IList<ConfigurationLocalizedModel> Locales { get; set; }

    /// <summary>
    /// One instance per language, matched by LanguageId. Only HomePageText is localized, and it
    /// reuses the display resource key of the main HomePageText property.
    /// </summary>
    public class ConfigurationLocalizedModel : ILocalizedLocaleModel
    {
        public int LanguageId { get; set; }

        [NopResourceDisplayName("Nop.Obdabex.Theme.BlackShop.Admin.Configuration.HomePageText")]
        public string HomePageText { get; set; }
    }
}
