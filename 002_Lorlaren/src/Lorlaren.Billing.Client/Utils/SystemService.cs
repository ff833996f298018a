/*
 * Passes application errors to OnError subscribers and polls the server's version once a minute,
 * raising OnNewAppVersion when the version reported by the page differs.
 * InitializeCheckCurrentVersion starts the timer once and runs an immediate check. Each check
 * resolves IApiService in a new DI scope, reads the server version, and asks JavaScript for the
 * client's version.
 */
using Lorlaren.Billing.Client.Api;
using Lorlaren.Billing.Client.Utils;
using Microsoft.JSInterop;
using Lorlaren.SharedUI.Blazor.Interfaces;
using Lorlaren.Billing.Client;
using ApplicationErrorArgs = Lorlaren.SharedUI.Blazor.Interfaces.ApplicationErrorArgs;

namespace Lorlaren.Billing.Client.Utils;

public class SystemService : ISystemService
{
    private readonly IJSRuntime _js;
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public event EventHandler? OnNewAppVersion;
    public SystemService(IJSRuntime js, IServiceScopeFactory serviceScopeFactory)
    {
        _js = js;
        _serviceScopeFactory = serviceScopeFactory;
    }

    public event Func<ApplicationErrorArgs, Task>? OnError;

    /// <summary>
    /// The task from OnError is not awaited, so SetError returns without waiting for the handlers
    /// to finish; with no subscriber the message only goes to the console.
    /// </summary>
    public void SetError(string message, Exception? exception)
    {
        var args = new ApplicationErrorArgs { Message = message, Exception = exception };
        if (OnError != null)
            _ = OnError(args);
        else
            Console.WriteLine("----> OnError = null <----");
    }

    public void SetError(string message)
    {
        SetError(message, null);
    }

    public void SetError(Exception error)
    {
        SetError(null, error);
    }

    private System.Timers.Timer? _checkVersionTimer = null;
    public async Task<System.Timers.Timer> InitializeCheckCurrentVersion()
    {
        // Repeated calls reuse the first timer, so only one timer polls, but each call still runs
        // its own immediate check.
        if (_checkVersionTimer == null)
        {
            _checkVersionTimer = new System.Timers.Timer(TimeSpan.FromSeconds(60).TotalMilliseconds);
            _checkVersionTimer.Elapsed += CheckVersion_Elapsed;
            _checkVersionTimer.Start();
        }

        await CheckVersion();

        return _checkVersionTimer;
    }

    /// <summary>
    /// async void because Timer.Elapsed needs a void handler; CheckVersion catches the exceptions
    /// thrown by the check itself.
    /// </summary>
    private async void CheckVersion_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        await CheckVersion();
    }
    
    private async Task CheckVersion()
    {
        try
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var apiService = scope.ServiceProvider.GetRequiredService<IApiService>();
            var version = await apiService.Settings.GetVersionAsync();
            var clientVersion = await _js.InvokeAsync<string>("AppVersion.Current");
            Console.WriteLine($"Checking for a new Version. (Client: {clientVersion} - Server: {version})");
            // No event is raised when the page returns the literal "@currentVesion" or the
            // versions match. Any other difference, newer or older, raises OnNewAppVersion, again
            // on every tick while they differ.
            if (clientVersion != "@currentVesion" && clientVersion != version)
            {
                await _js.InvokeVoidAsync("console.warn", "New version found!");
                OnNewAppVersion?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (Exception e)
        {
            // Failures are only logged, so the timer keeps polling.
            await _js.InvokeVoidAsync("console.log", $"Failed to look for a new version: {e.ToString()}");
        }
    }
}
