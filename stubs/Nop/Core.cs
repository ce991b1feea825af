// Stand-in for the host's Nop.Core library: the entities, settings and start-up contracts that the
// plug-in uses, and the request contexts of the stand-in host.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Stores;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IStoreContext
    {
        Store GetCurrentStore();
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IWorkContext
    {
        Task<Language> GetWorkingLanguageAsync();
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
    }

    /// <summary>
    /// The current store is the one whose host name is the request's, else the first. The store
    /// scope is the one chosen on the admin page (the stand-in host has a single admin).
    /// </summary>
    public class StoreContext : IStoreContext
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IStoreService _storeService;

        public StoreContext(IHttpContextAccessor httpContextAccessor, IStoreService storeService)
        {
            _httpContextAccessor = httpContextAccessor;
            _storeService = storeService;
        }

        public int ActiveStoreScopeConfiguration { get; set; }

        public Store GetCurrentStore()
        {
            var stores = _storeService.GetAllStoresAsync().Result;
            // Hosts is compared here as one whole string, whereas nopCommerce treats it as a
            // comma-separated list of host names; a request with no HttpContext or an unknown host
            // gets the first store.
            return stores.FirstOrDefault(s => s.Hosts == _httpContextAccessor.HttpContext?.Request.Host.Host) ?? stores.First();
        }

        public Task<Store> GetCurrentStoreAsync() => Task.FromResult(GetCurrentStore());

        /// <summary>
        /// Returns whatever the admin page last set, 0 by default; nopCommerce instead reads the
        /// choice from the current admin's customer attributes and gives 0 while fewer than two
        /// stores exist.
        /// </summary>
        public Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(ActiveStoreScopeConfiguration);
    }

    /// <summary>
    /// The working language is the published one whose id the request's languageId query value
    /// gives, else the first published one.
    /// </summary>
    public class WorkContext : IWorkContext
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Language> _languageRepository;

        public WorkContext(IHttpContextAccessor httpContextAccessor, IRepository<Language> languageRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _languageRepository = languageRepository;
        }

        public Task<Language> GetWorkingLanguageAsync()
        {
            var languages = _languageRepository.Table.Where(l => l.Published).ToList();
            int.TryParse(_httpContextAccessor.HttpContext?.Request.Query["languageId"], out var languageId);
            return Task.FromResult(languages.FirstOrDefault(l => l.Id == languageId) ?? languages.First());
        }
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetStoreLocation()
        {
            var request = _httpContextAccessor.HttpContext.Request;
            return $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }

    public class AppSettings
    {
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopFileProvider
    {
        string MapPath(string path);
    }

    /// <summary>
    /// Maps "~/..." paths under the host's root folder, which it also serves files from.
    /// </summary>
    public class NopFileProvider : PhysicalFileProvider, INopFileProvider
    {
        public NopFileProvider(string root) : base(root)
        {
        }

        public string MapPath(string path) => Path.Combine(Root, path.TrimStart('~', '/'));
    }

    public interface ITypeFinder
    {
    }

    public interface INopStartup
    {
        int Order { get; }
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
    }
}

namespace Nop.Core.Infrastructure.DependencyManagement
{
    public interface IDependencyRegistrar
    {
        int Order { get; }
        void Register(IServiceCollection services, ITypeFinder typeFinder, AppSettings appSettings);
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public bool Published { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Hosts { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Common
{
    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
    }

    /// <summary>
    /// Entities held in memory for as long as the host runs.
    /// </summary>
    public class MemoryRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly List<TEntity> _entities;

        public MemoryRepository(params TEntity[] entities)
        {
            _entities = entities.ToList();
        }

        public IQueryable<TEntity> Table => _entities.AsQueryable();
    }
}
