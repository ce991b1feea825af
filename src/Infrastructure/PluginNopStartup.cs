using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

namespace Nop.Obdabex.Theme.BlackShop.Infrastructure
{
    /// <summary>
    /// Registers the view location expander and adds the CORS middleware. Order 1000 puts it after
    /// startups that use the default order 0.
    /// </summary>
    public class PluginNopStartup : INopStartup
    {
        /// <summary>
        /// Gets order of this startup configuration implementation
        /// </summary>
        public int Order => 1000; //startup configurations of plugins should run last (0 is used by default for other startup configurations)

        /// <summary>
        /// Add and configure any of the middleware
        /// </summary>
        /// <param name="application">Builder for configuring an application's request pipeline</param>
        public void Configure(IApplicationBuilder application)
        {
            // Applies the CORS policy registered under the name "AllowOrigin".
            application.UseCors("AllowOrigin");
        }

        /// <summary>
        /// Add services to the application and configure service provider
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="configuration">Configuration of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddCors(options => options.AddPolicy("AllowOrigin", policy => policy.AllowAnyOrigin()));
            services.Configure<RazorViewEngineOptions>(options =>
            {
                // Expanders run in list order and this one prepends. Its locations therefore come
                // before those added by expanders registered earlier.
                options.ViewLocationExpanders.Add(new BlackShopViewLocationExpander());
            });
        }
    }
}
