/*
 * Keeps the server's SysSettings for one minute, fetching them through an IApiService resolved in
 * a fresh DI scope.
 */
using Lorlaren.Billing.Client.Api;

namespace Lorlaren.Billing.Client.Utils;

public class AppState
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private SysSettings _config;
    private DateTime? _configCacheExpiration;

    public AppState(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
    }

    public async Task<SysSettings> GetConfig()
    {
        // Refetches when nothing is cached or the expiry has passed; if GetAsync throws, the
        // earlier settings and expiry stay as they were.
        if (_config == null || _configCacheExpiration < DateTime.Now)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var apiService = scope.ServiceProvider.GetRequiredService<IApiService>();
            _config = await apiService.Settings.GetAsync();
            _configCacheExpiration = DateTime.Now.AddMinutes(1);
        }
        return _config;
    }
}
