/*
 * Entity holder for preset CSS; its type name and Id key generic attributes.
 */
using Nop.Core;

namespace Nop.Obdabex.Theme.BlackShop.Domain
{
    public class BlackShopConfiguration : BaseEntity
    {
        public string PresetCss { get; set; }
    }
}
