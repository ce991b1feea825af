// Stand-in for the host's storefront home page, admin plug-in list and widget zones.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Services.Cms;
using Nop.Services.Plugins;

namespace Nop.Web.Controllers
{
    public class HomeController : Controller
    {
        public IActionResult Index() => View();
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area("Admin")]
    public class HomeController : Controller
    {
        private readonly PluginService _pluginService;
        private readonly IStoreContext _storeContext;

        public HomeController(PluginService pluginService, IStoreContext storeContext)
        {
            _pluginService = pluginService;
            _storeContext = storeContext;
        }

        public IActionResult Index() => View();

        [HttpPost]
        public async Task<IActionResult> Install(string systemName, bool install)
        {
            var descriptor = _pluginService.PluginDescriptors.First(d => d.SystemName == systemName);
            var plugin = descriptor.Instance<IPlugin>(HttpContext.RequestServices);
            // Runs the plug-in's install or uninstall at once and marks the descriptor, whereas
            // nopCommerce's own admin queues the change and applies it only after the application
            // restarts.
            await (install ? plugin.InstallAsync() : plugin.UninstallAsync());
            descriptor.Installed = install;
            return RedirectToAction(nameof(Index));
        }

        [HttpPost]
        public IActionResult StoreScope(int storeId)
        {
            ((StoreContext)_storeContext).ActiveStoreScopeConfiguration = storeId;
            return RedirectToAction(nameof(Index));
        }
    }
}

namespace Nop.Web.Components
{
    /// <summary>
    /// Renders a zone with the view component of each installed widget plug-in that is active and
    /// lists the zone.
    /// </summary>
    public class WidgetViewComponent : ViewComponent
    {
        private readonly PluginService _pluginService;
        private readonly WidgetSettings _widgetSettings;

        public WidgetViewComponent(PluginService pluginService, WidgetSettings widgetSettings)
        {
            _pluginService = pluginService;
            _widgetSettings = widgetSettings;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone)
        {
            var componentNames = new List<string>();
            foreach (var descriptor in _pluginService.PluginDescriptors.Where(d => d.Installed && _widgetSettings.ActiveWidgetSystemNames.Contains(d.SystemName)))
            {
                var plugin = descriptor.Instance<IWidgetPlugin>(HttpContext.RequestServices);
                if ((await plugin.GetWidgetZonesAsync()).Contains(widgetZone))
                    componentNames.Add(plugin.GetWidgetViewComponentName(widgetZone));
            }
            ViewData["widgetZone"] = widgetZone;
            return View(componentNames);
        }
    }
}
