// Stand-in for the host's web application: holds its data in memory, does the host's part for the
// plug-in in ~/Plugins/Obdabex.BlackShop/ and offers a storefront and an admin page.
using System.Reflection;
using System.Text.Json;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Themes;

var builder = WebApplication.CreateBuilder(args);
var fileProvider = new NopFileProvider(AppContext.BaseDirectory);
var cssDirectory = fileProvider.MapPath("~/Themes/BlackShop/Content/css");
if (Directory.Exists(cssDirectory))
    Directory.Delete(cssDirectory, true);
Directory.CreateDirectory(cssDirectory);

var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(fileProvider.MapPath("~/Plugins/Obdabex.BlackShop/plugin.json")));
var assembly = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.AssemblyFileName));
descriptor.PluginType = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t));

var services = builder.Services;
services.AddHttpContextAccessor();
services.AddSingleton<INopFileProvider>(fileProvider);
services.AddSingleton<IRepository<Store>>(new MemoryRepository<Store>(
    new Store { Id = 1, Name = "Store at localhost", Hosts = "localhost" },
    new Store { Id = 2, Name = "Store at 127.0.0.1", Hosts = "127.0.0.1" }));
services.AddSingleton<IRepository<Language>>(new MemoryRepository<Language>(
    new Language { Id = 1, Name = "English", LanguageCulture = "en-US", Published = true },
    new Language { Id = 2, Name = "Deutsch", LanguageCulture = "de-DE", Published = true }));
services.AddSingleton<IStoreService, StoreService>();
services.AddSingleton<IStoreContext, StoreContext>();
services.AddSingleton<IWorkContext, WorkContext>();
services.AddSingleton<IWebHelper, WebHelper>();
services.AddSingleton<IThemeContext, ThemeContext>();
services.AddSingleton<ISettingService, SettingService>();
services.AddSingleton<ILocalizationService, LocalizationService>();
services.AddSingleton<IGenericAttributeService, GenericAttributeService>();
services.AddSingleton<Nop.Services.Logging.ILogger, Nop.Services.Logging.DefaultLogger>();
services.AddSingleton<IPermissionService, PermissionService>();
services.AddSingleton(new PluginService(descriptor));
services.AddSingleton<IPluginService>(sp => sp.GetRequiredService<PluginService>());

foreach (var settingsType in assembly.GetTypes().Append(typeof(WidgetSettings)).Where(t => typeof(ISettings).IsAssignableFrom(t)))
    services.AddScoped(settingsType, sp => sp.GetRequiredService<ISettingService>()
        .LoadSettingAsync(settingsType, sp.GetRequiredService<IStoreContext>().GetCurrentStore().Id).Result);

// The type finder is passed as null, unlike nopCommerce, which gives every registrar one; a
// registrar that uses it would throw here.
foreach (var registrar in assembly.GetTypes().Where(t => typeof(IDependencyRegistrar).IsAssignableFrom(t)).Select(t => (IDependencyRegistrar)Activator.CreateInstance(t)).OrderBy(r => r.Order))
    registrar.Register(services, null, new AppSettings());

// Only the plug-in's startups run, ordered among themselves; nopCommerce orders them together with
// its own.
var startups = assembly.GetTypes().Where(t => typeof(INopStartup).IsAssignableFrom(t)).Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order).ToList();
foreach (var startup in startups)
    startup.ConfigureServices(services, builder.Configuration);

services.AddControllersWithViews().AddApplicationPart(assembly)
    .AddRazorRuntimeCompilation(options => options.FileProviders.Add(fileProvider));

var app = builder.Build();
NopResourceDisplayNameAttribute.LocalizationService = app.Services.GetRequiredService<ILocalizationService>();
app.UseStaticFiles(new StaticFileOptions { FileProvider = fileProvider });
app.UseRouting();
foreach (var startup in startups)
    startup.Configure(app);
app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}");
app.Run();
