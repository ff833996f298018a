/*
 * Polls the authentication state provider every 15 seconds and raises events when a signed-in
 * session is lost or restored. InitializedAsync starts the timer and records whether the user is
 * already signed in. Each tick then re-reads the state in a fresh service scope. Once the user has
 * been seen signed in, losing that state sets WasDisconnected and raises OnUnauthenticate, and
 * seeing it again clears the flag and raises OnReauthenticate. SetAuthenticationLost can also be
 * called directly, and the class builds a login URL that returns the user to the current page.
 */
#nullable enable
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Lorlaren.SharedUI.Blazor.Services
{
    public class ReauthenticationService : IDisposable
    {
        private System.Timers.Timer? _timer;

        public bool WasDisconnected { get; set; }
        private readonly IJSRuntime _js;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<ReauthenticationService> _logger;
        private readonly NavigationManager _navigation;
        private int _counter = 0;
        private bool _wasAuthenticated = false;

        /// <summary>
        /// called when the user has been unexpectedly logged out
        /// </summary>
        public event EventHandler? OnUnauthenticate;
        /// <summary>
        /// called when the user was lgged out and is reauthenticated
        /// </summary>
        public event EventHandler? OnReauthenticate;

        public ReauthenticationService(IJSRuntime js, IServiceScopeFactory serviceScopeFactory, NavigationManager navigation, ILogger<ReauthenticationService> logger)
        {
            _js = js;
            _serviceScopeFactory = serviceScopeFactory;
            _navigation = navigation;
            _logger = logger;
        }
        public string GetRedirectToLoginUrl()
        {
            // The trailing slash is trimmed so the path gets exactly one slash, and the whole
            // current URI is escaped into returnUrl.
            return _navigation.BaseUri.TrimEnd('/') + "/authentication/login?returnUrl=" + Uri.EscapeDataString(_navigation.Uri);
        }
        public void RedirectToLogin() => _navigation.NavigateTo(GetRedirectToLoginUrl(), false, false);
        /// <summary>
        /// Each call creates and starts a new timer, and Dispose stops only the latest one, so call
        /// this once.
        /// </summary>
        async public Task InitializedAsync()
        {
            // check every 15 seconds
            _timer = new(TimeSpan.FromSeconds(15).TotalMilliseconds);
            _timer.Elapsed += Timer_Elapsed!;
            _timer.Start();

            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var authState = await scope.ServiceProvider.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync();
                _wasAuthenticated = authState is { User.Identity.IsAuthenticated: true }; // Assume that the user logged in using a prerender before calling this
            }
        }
        public void SetAuthenticationLost()
        {
            WasDisconnected = true;
            OnUnauthenticate?.Invoke(this, EventArgs.Empty);
        }
        public void SetReauthenticated()
        {
            WasDisconnected = false;
            OnReauthenticate?.Invoke(this, EventArgs.Empty);
        }
        async private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var authState = await scope.ServiceProvider.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync();
                var isAuthenticated = authState is { User.Identity.IsAuthenticated: true };
                // Latches to true, so a user who signs in after startup is also watched; nothing
                // resets it to false.
                if (!_wasAuthenticated & isAuthenticated) _wasAuthenticated = true;
                _logger.LogInformation($"IsAuthenticated ({_counter++}): {isAuthenticated} (wasAuthenticated: {_wasAuthenticated})");
                // The WasDisconnected check makes OnUnauthenticate fire once per loss rather than
                // on every tick.
                if (_wasAuthenticated && !isAuthenticated && !WasDisconnected) SetAuthenticationLost();
                if (WasDisconnected && isAuthenticated) SetReauthenticated();
            }
        }

        public void Dispose()
        {
            _timer?.Stop();
            _timer?.Dispose();
        }
    }
}
