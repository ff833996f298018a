/*
 * Unit tests for services used without rendering: culture choice and storage through JS, Keycloak
 * role claims, the API clients over a handler with a set reply, the logger that turns critical
 * entries into errors, AppState caching, AddSharedUI argument checks and the app-version check.
 * Each test gets its own BunitJSInterop in loose mode and sets up only the JS calls it needs. The
 * class saves both process-wide default cultures and restores them in Dispose because
 * InitializeCulture changes them.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using Lorlaren.Billing.Client;
using Lorlaren.Billing.Client.Api;
using Lorlaren.Billing.Client.Auth;
using Lorlaren.Billing.Client.Utils;
using Lorlaren.SharedUI.Blazor;
using Lorlaren.SharedUI.Blazor.Interfaces;
using Lorlaren.SharedUI.Blazor.Services;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Lorlaren.Tests;

public class ServiceTests : IDisposable
{
    private readonly CultureInfo? _culture = CultureInfo.DefaultThreadCurrentCulture, _uiCulture = CultureInfo.DefaultThreadCurrentUICulture;
    private readonly BunitJSInterop _js = new() { Mode = JSRuntimeMode.Loose };

    public void Dispose()
    {
        CultureInfo.DefaultThreadCurrentCulture = _culture;
        CultureInfo.DefaultThreadCurrentUICulture = _uiCulture;
    }

    /// <summary>
    /// Gives the arguments of the single stored-culture call, or null when none was recorded; more
    /// than one call makes SingleOrDefault throw.
    /// </summary>
    private object?[]? Stored() => _js.Invocations["Lorlaren.userCulture.set"].SingleOrDefault().Arguments?.ToArray();

    [Theory]
    [InlineData("fr-CA", "en-GB", "fr-CA")] // a stored culture of a supported language wins
    [InlineData("de", "en-GB", "en")]       // unsupported stored value: browser default, mapped to the configured "en"
    [InlineData("throw", "en-GB", "en")]    // failing read: browser default
    [InlineData(null, "de-DE", "fr")]       // nothing usable: the given default
    public async Task InitializeCulture_picks_stored_then_browser_then_default(string? stored, string browser, string expected)
    {
        // The stored value is either returned or made to fail with a JSException; getDefault
        // supplies the browser's culture.
        var get = _js.Setup<string?>("Lorlaren.userCulture.get");
        if (stored == "throw") get.SetException(new JSException("no storage")); else get.SetResult(stored);
        _js.Setup<string?>("Lorlaren.userCulture.getDefault").SetResult(browser);

        // Supported languages are "fr" and "en", and "fr" is the default passed in; for "de" the
        // browser's "en-GB" is mapped to "en".
        await new UserCultureService([new("fr"), new("en")], _js.JSRuntime).InitializeCulture(new CultureInfo("fr"));

        Assert.Equal(expected, CultureInfo.DefaultThreadCurrentCulture!.Name);
        Assert.Equal(expected, CultureInfo.DefaultThreadCurrentUICulture!.Name);
        // Only two-letter results are checked to have been written back to storage.
        if (expected.Length == 2) Assert.Equal(expected, Stored()?.Single());
    }

    [Theory]
    [InlineData("EN", "en")]
    [InlineData("de", null)]
    public async Task SetCulture_stores_supported_language_only(string code, string? stored)
    {
        // "EN" is stored as "en", while "de" is not supported and nothing is stored, so Stored()
        // gives null.
        await new UserCultureService([new("fr"), new("en")], _js.JSRuntime).SetCulture(code);
        Assert.Equal(stored, Stored()?.Single());
    }

    /// <summary>
    /// The factory needs an accessor, and these tests never use its token provider.
    /// </summary>
    private class Accessor : IAccessTokenProviderAccessor { public IAccessTokenProvider TokenProvider => null!; }

    [Theory]
    [InlineData("oidc", true)]
    [InlineData(null, false)]
    public async Task Keycloak_roles_become_role_claims_of_authenticated_users(string? authType, bool inRole)
    {
        // R1 is a realm role and C1 a role of the billing-portal client, both in the shape of
        // Keycloak's token claims.
        var account = new RemoteUserAccount
        {
            AdditionalProperties = new Dictionary<string, object>
            {
                ["realm_access"] = JsonDocument.Parse("""{"roles":["R1"]}""").RootElement,
                ["resource_access"] = JsonDocument.Parse("""{"billing-portal":{"roles":["C1"]}}""").RootElement,
            }
        };
        // With authentication type "oidc" the identity is authenticated and both roles must become
        // role claims; with null it is not, and neither role is added.
        var user = await new KeycloakClaimsPrincipalFactory<RemoteUserAccount>(new Accessor())
            .CreateUserAsync(account, new RemoteAuthenticationUserOptions { AuthenticationType = authType });
        Assert.Equal(inRole, user.IsInRole("R1"));
        Assert.Equal(inRole, user.IsInRole("C1"));
    }

    private static (HttpClient, Handler) Http(HttpStatusCode status, HttpContent content)
    {
        var handler = new Handler(_ => new HttpResponseMessage(status) { Content = content });
        return (new HttpClient(handler) { BaseAddress = new Uri("http://localhost/") }, handler);
    }

    [Fact]
    public async Task Api_reads_a_json_answer()
    {
        var (http, handler) = Http(HttpStatusCode.OK, new StringContent("""{"invoiceInformation":{"items":[{"invoiceNumber":"F1"}],"totalItems":3}}"""));
        var result = await new DefaultAuthorizedApiService(http).Invoices.SearchInvoicesAsync(new());
        Assert.Equal(HttpMethod.Post, handler.Request!.Method);
        // The search is a POST to api/invoices/search, resolved against the client's base address.
        Assert.Equal("http://localhost/api/invoices/search", handler.Request.RequestUri!.ToString());
        Assert.Equal("F1", result.InvoiceInformation.Items.Single().InvoiceNumber);
        Assert.Equal(3, result.InvoiceInformation.TotalItems);
    }

    [Theory]
    [InlineData(403)]
    [InlineData(500)]
    public async Task Api_error_statuses_throw(int status)
    {
        // Both statuses must throw; 403 gives ApiException<UnauthorizedAccessDetails> holding the
        // body's message, 500 a plain ApiException, which is why ThrowsAnyAsync is used.
        var (http, _) = Http((HttpStatusCode)status, new StringContent("""{"message":"x"}"""));
        var ex = await Assert.ThrowsAnyAsync<ApiException>(() => new DefaultApiService(http).Settings.GetVersionAsync());
        Assert.Equal(status, ex.StatusCode);
        if (status == 403) Assert.Equal("x", Assert.IsType<ApiException<UnauthorizedAccessDetails>>(ex).Result.Message);
        else Assert.IsType<ApiException>(ex);
    }

    [Fact]
    public async Task Api_file_answer_gives_headers_and_bytes()
    {
        var content = new ByteArrayContent([1, 2, 3]);
        content.Headers.Add("Content-Disposition", "attachment; filename=f.pdf");
        var (http, handler) = Http(HttpStatusCode.OK, content);
        using var file = await new DefaultAuthorizedApiService(http).Invoices.GetInvoiceDocumentAsync("C 1");
        // The case number "C 1" is escaped into the path as C%201.
        Assert.Equal("http://localhost/api/invoices/C%201/document", handler.Request!.RequestUri!.AbsoluteUri);
        // Headers of the response content, such as Content-Disposition, appear in the file's
        // header map.
        Assert.Equal("attachment; filename=f.pdf", file.Headers["Content-Disposition"].Single());
        var bytes = new MemoryStream();
        await file.Stream.CopyToAsync(bytes);
        Assert.Equal([1, 2, 3], bytes.ToArray());
    }

    [Theory]
    [InlineData(LogLevel.Critical, "boom", true)]
    [InlineData(LogLevel.Critical, null, true)]
    [InlineData(LogLevel.Error, "boom", false)]
    [InlineData(LogLevel.Critical, "token", false)]
    public void UnhandledExceptionLogger_turns_critical_entries_into_errors(LogLevel level, string? message, bool error)
    {
        // SystemService and ReauthenticationService get null dependencies; the test uses only
        // their events.
        var system = new SystemService(null!, null!);
        var errors = new List<ApplicationErrorArgs>();
        system.OnError += a => { errors.Add(a); return Task.CompletedTask; };
        var reauth = new ReauthenticationService(null!, null!, null!, null!);
        var lost = 0;
        reauth.OnUnauthenticate += (_, _) => lost++;
        // The logger finds both services through this scope factory.
        var scopes = new ServiceCollection().AddSingleton<ISystemService>(system).AddSingleton(reauth)
            .BuildServiceProvider().GetRequiredService<IServiceScopeFactory>();
        // No message means no exception; "token" gives an access-token failure that asks for a
        // redirect.
        Exception? ex = message switch
        {
            null => null,
            "token" => new AccessTokenNotAvailableException(null!, new AccessTokenResult(AccessTokenResultStatus.RequiresRedirect, null!, "x", null!), null),
            _ => new Exception(message),
        };

        // The formatter turns the state into "fmt state".
        new UnhandledExceptionProvider(scopes).CreateLogger("c").Log(level, default, "state", ex, (s, _) => "fmt " + s);

        // A token failure must mark authentication lost once and raise no error, while a Critical
        // entry raises one error and an Error entry none.
        Assert.Equal(message == "token" ? 1 : 0, lost);
        Assert.Equal(error ? 1 : 0, errors.Count);
        if (!error) return;
        // The error text is the formatted message, followed by a line "Exception:" plus the
        // exception's message when there is one, for example "fmt state" then "Exception:boom".
        Assert.Equal(ex == null ? "fmt state" : "fmt state" + Environment.NewLine + "Exception:boom", errors[0].Message);
        Assert.Same(ex, errors[0].Exception);
    }

    [Fact]
    public async Task AppState_caches_the_settings()
    {
        var api = new FakeSettings();
        // The scoped factory always returns the same FakeSettings, so its Calls counter sees every
        // request AppState makes.
        var state = new AppState(new ServiceCollection().AddScoped<IApiService>(_ => api).BuildServiceProvider().GetRequiredService<IServiceScopeFactory>());
        // Two GetConfig calls must return the same object with only one GetAsync call.
        Assert.Same(await state.GetConfig(), await state.GetConfig());
        Assert.Equal(1, api.Calls);
    }

    [Theory]
    [InlineData(typeof(string), typeof(ArgumentException))]
    [InlineData(typeof(SystemService), typeof(NullReferenceException))] // passes the check, then needs the builder
    public void AddSharedUI_requires_an_ISystemService_type(Type systemService, Type thrown)
    {
        // The third argument is the ISystemService type being checked; a string type fails with
        // ArgumentException before the builder is used.
        var options = new SharedUIOptions(typeof(Program).Assembly, [new("fr")], systemService, "1");
        Assert.IsType(thrown, Record.Exception(() => SharedUIExtensions.AddSharedUI(null!, options)));
    }

    [Theory]
    [InlineData("2", "1", 1)]
    [InlineData("1", "1", 0)]
    [InlineData("2", "@currentVesion", 0)]
    public async Task Version_check_reports_a_different_server_version(string server, string client, int raised)
    {
        // The client's version is read from JS through AppVersion.Current.
        _js.Setup<string>("AppVersion.Current").SetResult(client);
        var scopes = new ServiceCollection().AddScoped<IApiService>(_ => new FakeSettings(server)).BuildServiceProvider().GetRequiredService<IServiceScopeFactory>();
        var system = new SystemService(_js.JSRuntime, scopes);
        var count = 0;
        system.OnNewAppVersion += (_, _) => count++;
        // The first check has run by the time the returned timer is given back, since the count is
        // checked right away: server "2" against client "1" raises one event, equal versions none,
        // and client "@currentVesion" none.
        using var timer = await system.InitializeCheckCurrentVersion();
        Assert.Equal(raised, count);
    }
}
