/*
 * Starts the billing WebAssembly client. It reads the app version and log level through
 * JavaScript, then registers shared UI, validation, HTTP clients, mapping, OIDC sign-in and
 * Blazorise. Finally it builds the host, sets the French culture and runs. Reading from JavaScript
 * needs an IJSRuntime, and only a built host provides one, hence the early Build.
 */
using System;
using System.Globalization;
using System.Net.Http.Headers;
using System.Reflection;
using Blazorise.Bootstrap;
using Blazorise.Icons.FontAwesome;
using Lorlaren.Billing.Client;
using Lorlaren.Billing.Client.Api;
using Lorlaren.Billing.Client.Auth;
using Lorlaren.Billing.Client.Utils;
using Lorlaren.Billing.Shared.Auth;
using Lorlaren.Billing.Shared.Culture;
using Lorlaren.SharedUI.Blazor;
using Lorlaren.SharedUI.Blazor.Interfaces;
using FluentValidation;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Lorlaren.Billing.Client;

public class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        // This first host is used only for its IJSRuntime; services registered below are not in
        // it.
        var tempJsRuntime = builder.Build().Services.GetRequiredService<Microsoft.JSInterop.IJSRuntime>();
        // The version string reaches the shared UI through SharedUIOptions.
        var appVersion = await tempJsRuntime.InvokeAsync<string>("AppVersion.Current");

        await SetLoggerLevel(builder, tempJsRuntime);

        builder.AddSharedUI(new SharedUIOptions(
            typeof(Program).Assembly,
            CultureConfig.AvailableCultures,
            typeof(SystemService),
            appVersion
        ));
        builder.Services.AddValidatorsFromAssemblyContaining<Program>();

        // The admin-api client below resolves this handler from DI for its requests.
        builder.Services.AddScoped<CustomAuthorizationMessageHandler>();
        AddAuthorizedApi(builder);
        AddAnnonymousApi(builder);
        builder.Services.AddAutoMapper([Assembly.GetExecutingAssembly()]);

        AddAuthentication(builder);

        builder.Services
            .AddBlazorise(options =>
            {
                options.Immediate = true;
            })
            .AddBootstrapProviders()
            .AddFontAwesomeIcons();
        
        builder.RootComponents.Add<Routes>("#app");
        builder.RootComponents.Add<HeadOutlet>("head::after");

        var host = builder.Build();

        // Enforce language here!
        var userCultureService = host.Services.GetRequiredService<IUserCultureService>();
        // Done after Build, because the service comes from the host, and before RunAsync, so the
        // app starts in that culture.
        await userCultureService.InitializeCulture(new CultureInfo("fr")); // Force set of french culture

        await host.RunAsync();
    }
    
    private static void AddAuthentication(WebAssemblyHostBuilder builder)
    {
        var (authority, realm, clientId) = builder.HostEnvironment.Environment.GetAuthInfo();

        // The Keycloak factory registered with it turns the token's role lists into role claims.
        builder.Services.AddOidcAuthentication(options =>
        {
            // GetAuthInfo gives an empty authority, realm lorlaren and client billing-portal. So
            // Authority is "/realms/lorlaren" and the metadata URL is
            // "/realms/lorlaren/.well-known/openid-configuration", both on the app's own host.
            options.ProviderOptions.Authority = $"{authority}/realms/{realm}";
            options.ProviderOptions.ClientId = clientId;
            // "code" selects the authorization code flow.
            options.ProviderOptions.ResponseType = "code";
            options.ProviderOptions.MetadataUrl = $"{authority}/realms/{realm}/.well-known/openid-configuration";
            AuthSetup.DefaultClientScopes.ForEach(options.ProviderOptions.DefaultScopes.Add);
        }).AddAccountClaimsPrincipalFactory<KeycloakClaimsPrincipalFactory<RemoteUserAccount>>();
    }
    
    private static void AddAnnonymousApi(WebAssemblyHostBuilder builder)
    {
        // annonymous API
        builder.Services.AddHttpClient("api", client =>
        {
            // Relative API paths resolve against the app's own base address.
            client.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress);
        });
        builder.Services.AddScoped<IApiService>(provider =>
            new DefaultApiService(
                provider.GetRequiredService<IHttpClientFactory>().CreateClient("api")));
        
        builder.Services.AddSingleton<AppState>();
        
        builder.Services.AddScoped<IApiService>(provider => 
            new DefaultApiService(provider.GetRequiredService<IHttpClientFactory>().CreateClient("api")));
    }

    private static void AddAuthorizedApi(WebAssemblyHostBuilder builder)
    {
        builder.Services.AddHttpClient("admin-api", client =>
        {
            // Same base address as api; the difference is the authorization handler added to every
            // request.
            client.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress);
        }).AddHttpMessageHandler<CustomAuthorizationMessageHandler>();
        
        builder.Services.AddScoped<IAuthorizedApiService>(provider =>
            new DefaultAuthorizedApiService(
                provider.GetRequiredService<IHttpClientFactory>().CreateClient("admin-api")));

        builder.Services.AddScoped<IAuthorizedApiService>(provider =>
        {
            var factory = provider.GetRequiredService<IHttpClientFactory>();
            _ = factory.CreateClient("api");
            return new DefaultAuthorizedApiService(factory.CreateClient("admin-api"));
        });
    }
    
    private static async Task SetLoggerLevel(WebAssemblyHostBuilder builder, Microsoft.JSInterop.IJSRuntime tempJsRuntime)
    {
        // The level is stored on the JavaScript side; an empty value outside PROD and TEST stays
        // empty and falls to Information below.
        var logLevel = await tempJsRuntime.InvokeAsync<string>("LogLevel.get");
        
        // In PROD and TEST an empty stored level is saved as Warning, for this load and later ones.
        if (new[] { "PROD", "TEST" }.Contains(builder.HostEnvironment.Environment) && string.IsNullOrWhiteSpace(logLevel))
        {
            await tempJsRuntime.InvokeAsync<string>("LogLevel.set", "Warning");
            logLevel = "Warning";
        }

        // Parsing ignores case, so "warning" gives Warning; any value that doesn't parse gives
        // Information.
        if (!Enum.TryParse(logLevel, true, out LogLevel parsedLogLevel))
        {
            parsedLogLevel = LogLevel.Information;
        }
        builder.Logging.SetMinimumLevel(parsedLogLevel);
    }
}
