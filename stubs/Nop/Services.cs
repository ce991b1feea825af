// Stand-in for the host's Nop.Services library: the service contracts that the plug-in uses, each
// with a plain implementation that holds its data in memory.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Configuration;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings;
        Task SaveSettingAsync<T>(T settings) where T : ISettings;
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings;
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings;
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings;
        Task DeleteSettingAsync<T>() where T : ISettings;
        Task ClearCacheAsync();
    }

    /// <summary>
    /// One value per settings property and store; store 0 holds the value for all stores, which a
    /// store without its own value gets.
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly ConcurrentDictionary<(string Key, int StoreId), string> _settings = new();

        public static string GetSettingKey(Type type, string propertyName) => $"{type.Name}.{propertyName}".ToLowerInvariant();

        public static string GetSettingKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            GetSettingKey(typeof(T), ((MemberExpression)keySelector.Body).Member.Name);

        public Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            foreach (var property in type.GetProperties())
            {
                var key = GetSettingKey(type, property.Name);
                if (_settings.TryGetValue((key, storeId), out var value) || _settings.TryGetValue((key, 0), out value))
                    property.SetValue(settings, JsonSerializer.Deserialize(value, property.PropertyType));
            }
            return Task.FromResult(settings);
        }

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings => (T)await LoadSettingAsync(typeof(T), storeId);

        public Task SaveSettingAsync<T>(T settings) where T : ISettings
        {
            foreach (var property in typeof(T).GetProperties())
                _settings[(GetSettingKey(typeof(T), property.Name), 0)] = JsonSerializer.Serialize(property.GetValue(settings), property.PropertyType);
            return Task.CompletedTask;
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings
        {
            _settings[(GetSettingKey(keySelector), storeId)] = JsonSerializer.Serialize(keySelector.Compile()(settings));
            return Task.CompletedTask;
        }

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings
        {
            if (overrideForStore || storeId == 0)
                await SaveSettingAsync(settings, keySelector, storeId, clearCache);
            else
                _settings.TryRemove((GetSettingKey(keySelector), storeId), out _);
        }

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings =>
            Task.FromResult(_settings.ContainsKey((GetSettingKey(keySelector), storeId)));

        public Task DeleteSettingAsync<T>() where T : ISettings
        {
            foreach (var key in _settings.Keys.Where(k => k.Key.StartsWith(GetSettingKey(typeof(T), string.Empty))))
                _settings.TryRemove(key, out _);
            return Task.CompletedTask;
        }

        // Nothing is cached.
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task ImportResourcesFromXmlAsync(Language language, StreamReader xmlStreamReader);
        Task DeleteLocaleResourceAsync(string resourceName);
        Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, int storeId, bool returnDefaultValue = true) where TSettings : ISettings;
        Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, string value) where TSettings : ISettings;
    }

    /// <summary>
    /// Locale resources by language and name, and localized setting values by setting and language.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly ConcurrentDictionary<(int LanguageId, string Name), string> _resources = new();
        private readonly ConcurrentDictionary<(string Key, int LanguageId), string> _localizedSettings = new();
        private readonly IWorkContext _workContext;

        public LocalizationService(IWorkContext workContext)
        {
            _workContext = workContext;
        }

        public async Task<string> GetResourceAsync(string resourceKey)
        {
            var language = await _workContext.GetWorkingLanguageAsync();
            // Names match in exact case here, while nopCommerce trims and lower-cases resource
            // names on import and lookup, so keys that differ only in case match there but not in
            // this stub.
            return _resources.TryGetValue((language.Id, resourceKey), out var value) ? value : resourceKey;
        }

        public async Task ImportResourcesFromXmlAsync(Language language, StreamReader xmlStreamReader)
        {
            foreach (var resource in (await XDocument.LoadAsync(xmlStreamReader, LoadOptions.None, default)).Descendants("LocaleResource"))
                _resources[(language.Id, resource.Attribute("Name").Value)] = resource.Element("Value")?.Value;
        }

        public Task DeleteLocaleResourceAsync(string resourceName)
        {
            foreach (var key in _resources.Keys.Where(k => k.Name == resourceName))
                _resources.TryRemove(key, out _);
            return Task.CompletedTask;
        }

        public Task<string> GetLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, int storeId, bool returnDefaultValue = true) where TSettings : ISettings
        {
            // The storeId argument is ignored here, so a translation is kept per setting key and
            // language only; nopCommerce attaches it to the setting stored for the given store and
            // returns null when that setting does not exist.
            if (_localizedSettings.TryGetValue((SettingService.GetSettingKey(keySelector), languageId), out var value) || !returnDefaultValue)
                return Task.FromResult(value);
            return Task.FromResult(keySelector.Compile()(settings));
        }

        public Task SaveLocalizedSettingAsync<TSettings>(TSettings settings, Expression<Func<TSettings, string>> keySelector, int languageId, string value) where TSettings : ISettings
        {
            var key = (SettingService.GetSettingKey(keySelector), languageId);
            if (string.IsNullOrEmpty(value))
                _localizedSettings.TryRemove(key, out _);
            else
                _localizedSettings[key] = value;
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
        Task<IList<GenericAttribute>> GetAttributesForEntityAsync(int entityId, string keyGroup);
        Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
        Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);
        Task DeleteAttributeAsync(GenericAttribute attribute);
    }

    /// <summary>
    /// Attributes of any entity, by entity id, key group (the entity's type name), key and store.
    /// </summary>
    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly List<GenericAttribute> _attributes = new();

        public Task<IList<GenericAttribute>> GetAttributesForEntityAsync(int entityId, string keyGroup)
        {
            lock (_attributes)
                return Task.FromResult<IList<GenericAttribute>>(_attributes.Where(a => a.EntityId == entityId && a.KeyGroup == keyGroup).ToList());
        }

        public async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
        {
            var attribute = (await GetAttributesForEntityAsync(entity.Id, entity.GetType().Name)).FirstOrDefault(a => a.Key == key && a.StoreId == storeId);
            if (attribute == null)
                lock (_attributes)
                    _attributes.Add(attribute = new GenericAttribute { EntityId = entity.Id, KeyGroup = entity.GetType().Name, Key = key, StoreId = storeId });
            // A null or empty value is stored as an empty string here, while nopCommerce deletes
            // the attribute for an empty value instead of saving it.
            attribute.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public async Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
        {
            var attribute = (await GetAttributesForEntityAsync(entity.Id, entity.GetType().Name)).FirstOrDefault(a => a.Key == key && a.StoreId == storeId);
            return attribute == null ? defaultValue : (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(attribute.Value);
        }

        public Task DeleteAttributeAsync(GenericAttribute attribute)
        {
            lock (_attributes)
                _attributes.Remove(attribute);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }

    public class StoreService : IStoreService
    {
        private readonly IRepository<Store> _storeRepository;

        public StoreService(IRepository<Store> storeRepository)
        {
            _storeRepository = storeRepository;
        }

        public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult<IList<Store>>(_storeRepository.Table.ToList());
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null);
    }

    /// <summary>
    /// Hands the entries on to the web application's log.
    /// </summary>
    public class DefaultLogger : ILogger
    {
        private readonly ILogger<DefaultLogger> _logger;

        public DefaultLogger(ILogger<DefaultLogger> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Entries go only to the ASP.NET Core log, while nopCommerce's default logger writes them
        /// to its log table in the database.
        /// </summary>
        public Task ErrorAsync(string message, Exception exception = null)
        {
            _logger.LogError(exception, message);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Plugins
{
    public enum LoadPluginsMode
    {
        InstalledOnly
    }

    /// <summary>
    /// Read from the plug-in's plugin.json; the host marks it installed or not.
    /// </summary>
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string Group { get; set; }
        [JsonPropertyName("FileName")]
        public string AssemblyFileName { get; set; }
        [JsonIgnore]
        public Type PluginType { get; set; }
        [JsonIgnore]
        public bool Installed { get; set; }

        public TPlugin Instance<TPlugin>(IServiceProvider services) where TPlugin : class, IPlugin
        {
            var plugin = (TPlugin)ActivatorUtilities.CreateInstance(services, PluginType);
            plugin.PluginDescriptor = this;
            return plugin;
        }
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
    }

    public interface IPluginService
    {
        Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode) where TPlugin : class, IPlugin;
    }

    /// <summary>
    /// The plug-ins that the host loaded.
    /// </summary>
    public class PluginService : IPluginService
    {
        public PluginService(params PluginDescriptor[] pluginDescriptors)
        {
            PluginDescriptors = pluginDescriptors;
        }

        public IList<PluginDescriptor> PluginDescriptors { get; }

        public Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName, LoadPluginsMode loadMode) where TPlugin : class, IPlugin =>
            Task.FromResult(PluginDescriptors.FirstOrDefault(d => d.SystemName == systemName && d.Installed && typeof(TPlugin).IsAssignableFrom(d.PluginType)));
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Nop.Services.Plugins.IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        string GetWidgetViewComponentName(string widgetZone);
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public static readonly string ManagePlugins = nameof(ManagePlugins);
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permission);
    }

    /// <summary>
    /// The host's one admin holds the permissions in Granted, ManagePlugins among them.
    /// </summary>
    public class PermissionService : IPermissionService
    {
        public ISet<string> Granted { get; } = new HashSet<string> { StandardPermissionProvider.ManagePlugins };

        /// <summary>
        /// Checks only whether the name is in Granted, while nopCommerce checks the permission
        /// against the current customer's roles.
        /// </summary>
        public Task<bool> AuthorizeAsync(string permission) => Task.FromResult(Granted.Contains(permission));
    }
}
