/*
 * Renders shared UI components in the bunit context that UiTest sets up, then checks their markup,
 * the JS calls they make and the navigation they cause. Each test sets up JSInterop answers and
 * the signed-in user first, renders, clicks or changes rendered elements, and then asserts on
 * found elements, recorded JS invocations or the navigation history. UiTest's localizer returns
 * each key as its text, so expected texts such as "DarkMode", "LoginExpired" or "NoRowsMessage"
 * are resource keys.
 */
using System.Security.Claims;
using Bunit.TestDoubles;
using Lorlaren.Billing.Client.Utils;
using Lorlaren.SharedUI.Blazor.Components;
using Lorlaren.SharedUI.Blazor.Interfaces;
using Lorlaren.SharedUI.Blazor.Models;
using Lorlaren.SharedUI.Blazor.Services;
using BlazorPro.BlazorSize;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Telerik.Blazor.Components;

namespace Lorlaren.Tests;

public class ComponentTests : UiTest
{
    /// <summary>
    /// The expected display name is the given name plus the family name's first letter and a dot
    /// ("Lopez" gives "Ana L."), while a one-letter family name is shown whole ("X" gives "Ana X").
    /// </summary>
    [Theory]
    [InlineData("Lopez", "Ana L.")]
    [InlineData("X", "Ana X")]
    public void UserComponent_shortens_the_last_name(string lastName, string shown)
    {
        Auth.SetAuthorized("ana");
        // The login line is expected to come from preferred_username, not from the name passed to
        // SetAuthorized.
        Auth.SetClaims(new Claim("given_name", "Ana"), new Claim("family_name", lastName), new Claim("preferred_username", "alopez"));
        var cut = Render<UserComponent>();
        Assert.Equal(shown, cut.Find(".user-display-name").TextContent);
        Assert.Equal("alopez", cut.Find(".user-login-name").TextContent);
    }

    [Fact]
    public void UserComponent_dark_theme_item_tells_the_page()
    {
        Auth.SetAuthorized("ana");
        // Every getBoundingClientRect call is answered with these bounds, read as
        // UserComponent.ElementBounds; in loose mode the call would otherwise get a default value.
        JSInterop.Setup<UserComponent.ElementBounds>("getBoundingClientRect", _ => true).SetResult(new() { top = 500, right = 260 });
        var cut = Render<UserComponent>();
        cut.Find(".user-info").Click();
        // The menu is opened first, then the Theme submenu, then its DarkMode item, which is found
        // by its localizer key.
        cut.FindAll(".k-menu-link").Single(e => e.TextContent.StartsWith("Theme")).Click();
        cut.FindAll(".k-menu-link").Single(e => e.TextContent == "DarkMode").Click();
        // VerifyInvoke fails unless onDisplayModeChanged was called, and here its first argument
        // must be "dark".
        Assert.Equal("dark", JSInterop.VerifyInvoke("onDisplayModeChanged").Arguments[0]);
    }

    [Fact]
    public void UserComponent_language_is_stored_before_the_reload()
    {
        Auth.SetAuthorized("ana");
        // No result is set on this handler yet, so the component's call to store the culture stays
        // pending until SetVoidResult below.
        var store = JSInterop.SetupVoid("Lorlaren.userCulture.set", _ => true);
        var nav = Services.GetRequiredService<BunitNavigationManager>();
        JSInterop.Setup<UserComponent.ElementBounds>("getBoundingClientRect", _ => true).SetResult(new());
        var cut = Render<UserComponent>();
        cut.Find(".user-info").Click();
        cut.FindAll(".k-menu-link").Single(e => e.TextContent.StartsWith("Language")).Click();
        cut.FindAll(".k-menu-link").Single(e => e.TextContent == "en").Click();
        // The primary button of the confirmation dialog accepts the language change.
        cut.Find(".btn-primary").Click();
        Assert.Equal("en", store.VerifyInvoke("Lorlaren.userCulture.set").Arguments[0]);
        // While the store call is still pending no navigation may happen, which shows the culture
        // is saved before the page reloads.
        Assert.Empty(nav.History);
        store.SetVoidResult();
        // Once the store completes, the single navigation must be a forced full reload, checked
        // with retries because it follows asynchronously.
        cut.WaitForAssertion(() => Assert.True(nav.History.Single().Options.ForceLoad));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void LanguageSelector_asks_before_changing(bool confirm)
    {
        var store = JSInterop.SetupVoid("Lorlaren.userCulture.set", _ => true);
        var cut = Render<LanguageSelector>();
        var nav = Services.GetRequiredService<BunitNavigationManager>();
        Assert.Equal("1", cut.Find("select").GetAttribute("value")); // options "en", "fr"; current "fr"
        // Choosing option index 0 ("en") must open a confirmation window rather than switch the
        // language at once.
        cut.Find("select").Change("0");
        Assert.NotNull(cut.Find(".k-window"));
        cut.Find(confirm ? ".btn-primary" : ".btn-secondary").Click();
        if (confirm)
        {
            Assert.Equal("en", store.VerifyInvoke("Lorlaren.userCulture.set").Arguments[0]);
            Assert.Empty(nav.History);
            store.SetVoidResult();
            cut.WaitForAssertion(() => Assert.True(nav.History.Single().Options.ForceLoad));
            return;
        }
        // Cancelling closes the window, puts the select back to "fr", navigates nowhere and never
        // calls the store function.
        Assert.Empty(cut.FindAll(".k-window"));
        Assert.Equal("1", cut.Find("select").GetAttribute("value"));
        Assert.Empty(nav.History);
        Assert.Empty(JSInterop.Invocations["Lorlaren.userCulture.set"]);
    }

    [Fact]
    public void BaseMainLayout_shows_menu_version_error_and_disconnected_bars()
    {
        JSInterop.Setup<string>("getAppVersion").SetResult("1.2.3");
        // One menu link is passed in; it must render as an anchor with that href and a .title
        // element holding the title.
        var cut = Render<BaseMainLayout>(p => p.Add(x => x.MenuItems, [new NavMenuLinkModel { Href = "invoices", Title = "Invoices" }]));
        Assert.Equal("Invoices", cut.Find("a[href='invoices'] .title").TextContent);
        // The version text is the getAppVersion result with a "v" put in front.
        Assert.Equal("v1.2.3", cut.Find(".version").TextContent);

        // SetError runs through cut.InvokeAsync so the layout's update happens on the renderer's
        // dispatcher; clicking the bar must then remove it.
        cut.InvokeAsync(() => Services.GetRequiredService<ISystemService>().SetError("oops"));
        Assert.Equal("oops", cut.Find(".error-bar .error-message").TextContent);
        cut.Find(".error-bar").Click();
        Assert.Empty(cut.FindAll(".error-bar"));

        Assert.Empty(cut.FindAll("a.link"));
        // No a.link exists before the authentication is marked lost; afterwards the link carries
        // the LoginExpired key.
        cut.InvokeAsync(() => Services.GetRequiredService<ReauthenticationService>().SetAuthenticationLost());
        Assert.Contains("LoginExpired", cut.Find("a.link").TextContent);
    }

    [Fact]
    public void MediaSizes_cascades_the_matching_size()
    {
        // Only the "(min-width: 1200px)" query is answered true; in loose mode every other listen
        // call gets false.
        JSInterop.SetupModule("./_content/BlazorPro.BlazorSize/blazorSize.js")
            .Setup<bool>("listen", i => (string?)i.Arguments[1] == "(min-width: 1200px)").SetResult(true);
        var cut = Render<MediaQueryList>(p => p.AddChildContent<MediaSizes>());
        // The cascaded value arrives asynchronously, so the assertion is retried for up to three
        // seconds.
        cut.WaitForAssertion(() =>
        {
            var cascade = cut.FindComponent<CascadingValue<ActiveMediaSizes>>().Instance;
            Assert.Equal("ActiveMediaSizes", cascade.Name);
            Assert.Equal(ActiveMediaSizes.Size.XL, cascade.Value.Current);
            Assert.True(cascade.Value.IsXL);
            Assert.False(cascade.Value.IsLG);
        }, TimeSpan.FromSeconds(3));
    }

    [Fact]
    public void ShowError_shows_the_message_in_the_error_theme()
    {
        // Show adds the message through InvokeAsync, so the test waits for the render and expects
        // ShowError to use the "error" theme class.
        var cut = Render<TelerikNotification>();
        cut.Instance.ShowError("msg");
        cut.WaitForAssertion(() => Assert.Equal("msg", cut.Find(".k-notification.k-notification-error .k-notification-content").TextContent), TimeSpan.FromSeconds(3));
    }
}
