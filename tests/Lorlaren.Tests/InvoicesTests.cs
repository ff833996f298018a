/*
 * Renders the Invoices page as a user with the given roles against FakeInvoices, then checks which
 * account or group filter is offered, which queries reach the API and where a refused user is
 * sent. RenderAs sets the user and registers the API before rendering, so tests set their answers
 * on _api before calling it. The page loads its data asynchronously, so most tests wait up to Wait
 * for the search query to arrive.
 */
using Bunit.TestDoubles;
using Lorlaren.Billing.Client.Api;
using Lorlaren.Billing.Client.Pages;
using Lorlaren.Billing.Shared.Invoices;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;

namespace Lorlaren.Tests;

public class InvoicesTests : UiTest
{
    /// <summary>
    /// The default role and the role that opens access to all client groups.
    /// </summary>
    private const string Default = "BillingPortal.DefaultAccess", All = "BillingPortal.Invoices.AccessAllClientsAndGroups";
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(3);
    private readonly FakeInvoices _api = new();

    /// <summary>
    /// The user, roles and API must be in place before Render, since the page reads them while it
    /// initializes.
    /// </summary>
    private IRenderedComponent<Invoices> RenderAs(params string[] roles)
    {
        Auth.SetAuthorized("u");
        Auth.SetRoles(roles);
        Services.AddSingleton<IAuthorizedApiService>(_api);
        return Render<Invoices>();
    }

    /// <summary>
    /// Joins the option texts of a select with commas, for example "AllAccounts,A1,A2".
    /// </summary>
    private static string Options(AngleSharp.Dom.IElement select) => string.Join(",", select.QuerySelectorAll("option").Select(o => o.TextContent));

    [Theory]
    [InlineData("A1", "A1", null)]                   // one account: preselected, no drop-down
    [InlineData("A1,A2", null, "AllAccounts,A1,A2")] // two: "all" first, the drop-down shows
    public void Own_group_user_gets_the_account_list(string accounts, string? selected, string? options)
    {
        _api.Accounts = accounts.Split(',');
        var cut = RenderAs(Default);
        cut.WaitForAssertion(() => Assert.NotNull(_api.Search), Wait);
        // With one account the search uses "A1"; with two the AccountingId is null, which the page
        // pairs with the "AllAccounts" choice.
        Assert.Equal(selected, _api.Search!.AccountingId);
        var selects = cut.FindAll("select"); // the period list is always there
        // The period select is always counted, so one select means no account drop-down and two
        // means it is shown.
        Assert.Equal(options == null ? 1 : 2, selects.Count);
        if (options != null) Assert.Equal(options, Options(selects[0]));
    }

    [Theory]
    [InlineData("G1", 1, "G1")]
    [InlineData("G1,G2", null, "AllClients,G1,G2")]
    public void All_clients_user_gets_the_group_list(string groups, int? selected, string options)
    {
        // Groups get ids 1, 2, … by position, so a single "G1" has id 1 and is expected in both
        // the account query and the search; two groups give null.
        _api.Groups = groups.Split(',').Select((g, i) => new ClientGroup { GroupId = i + 1, Name = g }).ToList();
        var cut = RenderAs(Default, All);
        cut.WaitForAssertion(() => Assert.NotNull(_api.Search), Wait);
        Assert.Equal(selected, _api.AccountQuery!.ClientGroupId);
        Assert.Equal(selected, _api.Search!.ClientGroupId);
        Assert.Equal(options, Options(cut.Find(".groups-filter")));
    }

    [Theory]
    [InlineData("", "yes")]
    [InlineData(Default, "no")]
    [InlineData(Default, "throw")]
    public void Refused_user_is_sent_to_access_denied(string role, string serverAnswer)
    {
        // "throw" makes the access check raise a 403 ApiException when called; the first case
        // answers "yes" yet the user lacks the default role and must still be refused.
        _api.Access = () => serverAnswer == "throw"
            ? throw new ApiException<UnauthorizedAccessDetails>("no", 403, "", null!, new() { Message = "no" }, null!)
            : Task.FromResult(serverAnswer == "yes");
        RenderAs(role);
        // The redirect is checked right after rendering, without waiting, and the account query
        // must never have been sent.
        Assert.Equal("http://localhost/access-denied", Services.GetRequiredService<BunitNavigationManager>().Uri);
        Assert.Null(_api.AccountQuery);
    }

    [Fact]
    public void Failed_invoice_search_shows_the_error()
    {
        _api.SearchError = new InvalidOperationException("down");
        _api.Accounts = ["A1"];
        var cut = RenderAs(Default);
        // The search failure must reach the SystemService errors as the same exception instance.
        cut.WaitForAssertion(() => Assert.Contains(Errors, e => e.Exception == _api.SearchError), Wait);
    }

    [Fact]
    public void Search_without_access_token_shows_an_empty_list_and_no_error()
    {
        // A token failure that asks for a login redirect must leave the grid empty with its
        // no-rows text and raise no error.
        _api.SearchError = new AccessTokenNotAvailableException(null!, new AccessTokenResult(AccessTokenResultStatus.RequiresRedirect, null!, "authentication/login", null), null);
        _api.Accounts = ["A1"];
        var cut = RenderAs(Default);
        cut.WaitForAssertion(() => Assert.NotNull(_api.Search), Wait);
        cut.WaitForAssertion(() => Assert.Equal("NoRowsMessage", cut.Find(".k-grid-norecords").TextContent), Wait);
        Assert.Empty(Errors);
    }
}
