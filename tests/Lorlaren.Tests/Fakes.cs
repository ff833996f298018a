/*
 * Shared test support: a localizer that returns each key as its text, a language-name provider
 * that echoes its input, API clients that record the queries they get and return answers set by
 * the test, an HTTP handler with a set reply, and UiTest, the bunit context every component test
 * derives from. The assembly attribute runs tests one at a time, which keeps tests that set the
 * process-wide default cultures from seeing each other's values.
 */
using System.Globalization;
using Blazorise;
using Bunit.TestDoubles;
using Lorlaren.Billing.Client;
using Lorlaren.Billing.Client.Api;
using Lorlaren.Billing.Client.Utils;
using Lorlaren.Billing.Shared.Invoices;
using Lorlaren.SharedUI.Blazor.Interfaces;
using Lorlaren.SharedUI.Blazor.Services;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorlaren.Tests;

/// <summary>
/// Both indexers return the key as value, and the formatted one ignores its arguments, so rendered
/// text shows bare keys; GetAllStrings yields nothing.
/// </summary>
public class KeyLocalizer<T> : IStringLocalizer<T>
{
    public LocalizedString this[string name] => new(name, name);
    public LocalizedString this[string name, params object[] arguments] => new(name, name);
    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => [];
}

public class Names : ILanguageNameProvider
{
    /// <summary>
    /// The name is the code itself, so language lists show "en" and "fr".
    /// </summary>
    public Task<string> GetName(string languageName) => Task.FromResult(languageName);
}

/// <summary>
/// Settings returns this object, so code that goes through IApiService.Settings reaches GetAsync
/// and GetVersionAsync here; GetVersionAsync answers with the constructor's version, "" by default.
/// </summary>
public class FakeSettings(string version = "") : IApiService, ISettingsClient
{
    /// <summary>
    /// Counts GetAsync calls so caching tests can check the server was asked once.
    /// </summary>
    public int Calls;
    public ISettingsClient Settings => this;
    public Task<SysSettings> GetAsync(CancellationToken c = default) { Calls++; return Task.FromResult(new SysSettings()); }
    public Task<string> GetVersionAsync(CancellationToken c = default) => Task.FromResult(version);
}

public class FakeInvoices : IAuthorizedApiService, IInvoicesClient
{
    /// <summary>
    /// Tests replace this delegate to answer true or false or to throw when the page checks access.
    /// </summary>
    public Func<Task<bool>> Access = () => Task.FromResult(true);
    public string[] Accounts = [];
    public List<ClientGroup> Groups = [];
    /// <summary>
    /// SearchInvoicesAsync records the query first and only then throws this, so tests that wait
    /// for Search still see the query.
    /// </summary>
    public Exception? SearchError;
    public SearchClientAccountQuery? AccountQuery;
    public SearchInvoiceQuery? Search;
    public IInvoicesClient Invoices => this;
    public IHeartbeatClient Heartbeat => null!;
    public Task<bool> CheckIfUserHasAccessAsync(CancellationToken c = default) => Access();
    /// <summary>
    /// Keeps the last account query and answers with the Accounts set by the test.
    /// </summary>
    public Task<SearchClientAccountQueryResponse> SearchClientsAccountingAsync(SearchClientAccountQuery body, CancellationToken c = default)
    { AccountQuery = body; return Task.FromResult(new SearchClientAccountQueryResponse { AccountingIds = Accounts }); }
    public Task<SearchClientGroupsQueryResponse> SearchClientGroupsAccountingAsync(SearchClientGroupsQuery body, CancellationToken c = default)
        => Task.FromResult(new SearchClientGroupsQueryResponse { ClientsGroups = Groups });
    public Task<SearchInvoiceQueryResponse> SearchInvoicesAsync(SearchInvoiceQuery body, CancellationToken c = default)
    {
        Search = body;
        if (SearchError != null) throw SearchError;
        return Task.FromResult(new SearchInvoiceQueryResponse { InvoiceInformation = new() { Items = [] } });
    }
    public Task<FileResponse> GetInvoiceDocumentAsync(string caseNumber, CancellationToken c = default) => throw new NotImplementedException();
    public Task<FileResponse> GetAllDocumentsAsync(DownloadAllInvoicesCommand body, CancellationToken c = default) => throw new NotImplementedException();
}

/// <summary>
/// Keeps the last request it received and answers every request with the result of the given
/// function, so no network is used.
/// </summary>
public class Handler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
{
    public HttpRequestMessage? Request;
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken c)
    { Request = request; return Task.FromResult(answer(request)); }
}

/// <summary>A bunit context with the services the shared UI and the client's pages inject; the UI culture is "fr" during the test.</summary>
public abstract class UiTest : BunitContext
{
    /// <summary>
    /// The UI culture in force before the test, put back in Dispose.
    /// </summary>
    private readonly CultureInfo? _culture = CultureInfo.DefaultThreadCurrentUICulture;
    protected readonly BunitAuthorizationContext Auth;
    protected readonly List<ApplicationErrorArgs> Errors = [];

    protected UiTest()
    {
        // Every component test runs with "fr" as the default UI culture.
        CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("fr");
        // Loose mode lets JS calls that a test did not set up return default values instead of
        // failing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Auth = AddAuthorization();
        Services.AddSingleton(typeof(IStringLocalizer<>), typeof(KeyLocalizer<>));
        // Supported cultures are "fr" and "en", and culture calls go to the bunit JS runtime so
        // tests can set up and verify them.
        Services.AddSingleton<IUserCultureService>(sp => new UserCultureService([new("fr"), new("en")], JSInterop.JSRuntime));
        Services.AddSingleton<ILanguageNameProvider, Names>();
        Services.AddSingleton<IJsInteropService, JsInteropService>();
        Services.AddSingleton<SignOutSessionStateManager, BunitSignOutSessionStateManager>();
        Services.AddSingleton<ReauthenticationService>();
        Services.AddSingleton<ISystemService>(sp =>
        {
            var s = new SystemService(JSInterop.JSRuntime, sp.GetRequiredService<IServiceScopeFactory>());
            // Every error SystemService raises is collected in Errors for tests to assert on.
            s.OnError += a => { Errors.Add(a); return Task.CompletedTask; };
            return s;
        });
        Services.AddSingleton(new BlazoriseOptions());
    }

    protected override void Dispose(bool disposing)
    {
        // Restores the saved UI culture before the bunit context is disposed.
        CultureInfo.DefaultThreadCurrentUICulture = _culture;
        base.Dispose(disposing);
    }
}
