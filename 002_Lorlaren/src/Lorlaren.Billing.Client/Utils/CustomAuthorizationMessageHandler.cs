/*
 * Message handler that attaches the user's access token to requests under the app's base address
 * and tells ReauthenticationService when sign-in is lost. A 401 answer is reported and still
 * returned to the caller. A missing token is reported and logged, and then the exception is
 * rethrown, so the request fails.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;
using Lorlaren.SharedUI.Blazor.Services;

namespace Lorlaren.Billing.Client.Utils;

public class CustomAuthorizationMessageHandler : AuthorizationMessageHandler
{
    private readonly ReauthenticationService _reauthenticationService;
    private readonly IJSRuntime _js;
    
    public CustomAuthorizationMessageHandler(
        IAccessTokenProvider provider, 
        NavigationManager navigationManager, 
        IWebAssemblyHostEnvironment env,
        ReauthenticationService reauthenticationService,
        IJSRuntime js
        ) : base(provider, navigationManager)
    {
        _reauthenticationService = reauthenticationService;
        _js = js;
        // Only URLs under env.BaseAddress are given a token by the base handler.
        ConfigureHandler(
            authorizedUrls: new[] { env.BaseAddress }
        );
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await base.SendAsync(request, cancellationToken);

            // The 401 is only reported, not retried or turned into an exception here, so the
            // caller still receives the 401 response.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                await _js.InvokeVoidAsync("console.warn", "Http request with 401 status. calling _reauthenticationService.SetAuthenticationLost");
                _reauthenticationService.SetAuthenticationLost();
            }

            return response;
        }
        catch (AccessTokenNotAvailableException ex)
        {
            // Authentication is marked lost before the JavaScript log call, so a failure while
            // logging cannot skip it; the bare throw keeps the original stack trace.
            _reauthenticationService.SetAuthenticationLost();
            await _js.InvokeVoidAsync("console.error", $"AccessTokenNotAvailableException: {ex}");
            throw;
        }
    }
}
