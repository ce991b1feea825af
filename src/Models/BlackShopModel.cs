/*
 * View model that carries the localized home page HTML to the HomepageText view.
 */
using Nop.Web.Framework.Models;

namespace Nop.Obdabex.Theme.BlackShop.Models
{
    public record BlackShopModel : BaseNopModel
    {
        public string HomePageText { get; set; }
    }
}
