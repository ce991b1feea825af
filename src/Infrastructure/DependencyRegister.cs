/*
 * Registers BlackShopThemeHelper as IBlackShopThemeHelper with a scoped lifetime, giving one
 * instance per request to ThemeCssViewComponent and other consumers.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Obdabex.Theme.BlackShop.Helpers;

namespace Nop.Obdabex.Theme.BlackShop.Infrastructure
{
    public class DependencyRegister : IDependencyRegistrar
    {
        public virtual void Register(IServiceCollection services, ITypeFinder typeFinder, AppSettings appSettings)
        {
            services.AddScoped<IBlackShopThemeHelper, BlackShopThemeHelper>();
        }

        public int Order => 100;
    }
}
