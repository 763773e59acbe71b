/*
 * Exposes one process-wide IConfiguration backed by Azure App Configuration, built once by the
 * static constructor. The constructor reads the connection string and environment from
 * AzureConfiguration, so those must be set before this class is first used; later changes to them
 * have no effect. Every indexer read first asks the refresher to refresh, then returns the value.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.AzureAppConfiguration;
using Microsoft.Extensions.Primitives;

namespace LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.AppConfiguration;

public class ConfigurationService : IConfiguration
{
    public static ConfigurationService Instance { get; } = new();
    public IConfigurationSection GetSection(string key) => _configuration.GetSection(key);

    public IEnumerable<IConfigurationSection> GetChildren() => _configuration.GetChildren();

    public IChangeToken GetReloadToken() => _configuration.GetReloadToken();

    public string this[string key]
    {
        get
        {
            _refresher.TryRefreshAsync().Wait();
            return _configuration[key];
        }
        set => _configuration[key] = value;
    }

    private static readonly IConfiguration _configuration;
    static ConfigurationService()
    {
        var builder = new ConfigurationBuilder();
        builder.AddAzureAppConfiguration(options =>
        {
            // Unlabelled keys are selected first and keys labelled with the environment second, so
            // for the same key the environment-labelled value wins.
            options.Connect(AzureConfiguration.ConnectionString)
                .ConfigureRefresh(refresh =>
                {
                    // A change to Settings:Sentinel reloads every key, but it is checked at most
                    // once per 120 minutes, so reads in between return cached values.
                    refresh.Register("Settings:Sentinel", refreshAll: true)
                        .SetCacheExpiration(TimeSpan.FromMinutes(120));
                })
                .Select(KeyFilter.Any, LabelFilter.Null)
                .Select(KeyFilter.Any, AzureConfiguration.Environment);

            _refresher = options.GetRefresher();
        });

        _configuration = builder.Build();
    }

    private static IConfigurationRefresher _refresher;
}

public static class AzureConfiguration
{
    public static string ConnectionString { get; set; }
    public static string Environment { get; set; }
}
