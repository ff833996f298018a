/*
 * Renders a user menu for a Blazor WebAssembly app, with theme, optional language and logout
 * entries, and shows the signed-in user's names. OnInitialized records the starting UI language,
 * builds login and logout return URLs and subscribes to navigation and authentication events, and
 * Dispose removes those subscriptions. OnInitializedAsync loads the localizer before LoadMenu,
 * because menu texts come from it, and then fills the user fields through GetUserInfo. Menu clicks
 * run each item's Action, which can change the theme through JavaScript, request a language change
 * that ChangeLanguage later applies with a full reload, or start sign-out.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Lorlaren.SharedUI.Blazor.Interfaces;
using Lorlaren.SharedUI.Blazor.Services;
using SoloX.BlazorJsonLocalization;
using System.Globalization;
using System.Net;
using Telerik.Blazor.Components;

namespace Lorlaren.SharedUI.Blazor.Components;

public partial class UserComponent : IDisposable
{
    /// <summary>
    /// Element reference that OpenMenu measures through JavaScript to position the context menu.
    /// </summary>
    private ElementReference UserProfileElement;
    /// <summary>
    /// Set to true only by ConfirmLanguageChange when a different language is picked.
    /// </summary>
    private bool ConfirmationDialogVisible = false;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private SignOutSessionStateManager SignOutManager { get; set; } = default!;

    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;

    [Inject]
    private IStringLocalizer<UserComponent> L { get; set; } = default!;

    [Inject]
    private IJsInteropService JsInteropService { get; set; } = default!;

    [Parameter]
    public bool LanguageSelectorEnabled { get; set; } = true;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    private const string _defaultLoginUrl = "authentication/login";
    private const string _defaultLogoutUrl = "authentication/logout";
    private string? _userFullName;
    private string? _userName;
    private string? _userEmail;
    private string? _userLoginName;
    /// <summary>
    /// Holds the picked language, which ChangeLanguage compares with the language read at
    /// initialization.
    /// </summary>
    private string? _currentLanguage = string.Empty;
    private string? _currentLanguageBeforeChange = string.Empty;
    /// <summary>
    /// Both URLs carry the current location as an encoded returnUrl and are rebuilt by SetUrls on
    /// every navigation.
    /// </summary>
    private string? _logoutUrl = _defaultLogoutUrl;
    private string? _loginUrl = _defaultLoginUrl;

    /// <summary>
    /// Filled once by LoadMenu during initialization and only appended to afterwards.
    /// </summary>
    public List<MenuItem> MenuItems { get; set; } = new List<MenuItem>();

    [Inject]
    IJSRuntime _js { get; set; } = default!;

    protected override void OnInitialized()
    {
        _currentLanguageBeforeChange = CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName;
        _currentLanguage = _currentLanguageBeforeChange;
        SetUrls(Navigation.Uri);
        // These subscriptions are removed again in Dispose.
        Navigation.LocationChanged += LocationChangedHandler;
        AuthenticationStateProvider.AuthenticationStateChanged += AuthenticationStateProvider_AuthenticationStateChanged;
        base.OnInitialized();
    }

    /// <summary>
    /// The event delegate returns void, so the handler is async void; StateHasChanged runs after
    /// the user fields are updated so the new names render.
    /// </summary>
    private async void AuthenticationStateProvider_AuthenticationStateChanged(Task<AuthenticationState> authStateTask)
    {
        await UpdateUserInfo(authStateTask);
        StateHasChanged();
    }

    /// <summary>
    /// The tuple order must match the order GetUserInfo returns its values in.
    /// </summary>
    private async Task UpdateUserInfo(Task<AuthenticationState> authStateTask)
    {
        (_userName, _userFullName, _userLoginName, _userEmail) = await GetUserInfo(authStateTask);
    }

    protected override async Task OnInitializedAsync()
    {
        // The authentication task is started here and awaited later in UpdateUserInfo, so it can
        // run while localization and the menu load.
        var authStateTask = AuthenticationStateProvider.GetAuthenticationStateAsync();

        // Must finish before LoadMenu, which reads every item text from the localizer.
        await L.LoadAsync();

        await LoadMenu();

        await UpdateUserInfo(authStateTask);

        await base.OnInitializedAsync();
    }

    private async Task LoadMenu()
    {
        // A null theme from JavaScript is treated as "system", so the "same as system" item starts
        // selected.
        var currentTheme = await JsInteropService.GetCurrentTheme() ?? "system";
        MenuItems.Add(new MenuItem()
        {
            Id = "themes",
            Text = L["Theme"],
            IconClasses = ["fa-solid", "fa-circle-half-stroke"],
            Items = new MenuItem[]
            {
                new MenuItem
                {
                    Id = "theme_light",
                    Text = L["LightMode"],
                    IconClasses = ["fa-regular", "fa-sun"],
                    Selected = currentTheme == "light",
                    Action = () => SetTheme("light")
                },
                new MenuItem
                {
                    Id = "theme_dark",
                    Text = L["DarkMode"],
                    IconClasses = ["fa-solid", "fa-moon"],
                    Selected = currentTheme == "dark",
                    Action = () => SetTheme("dark")
                },
                new MenuItem
                {
                    Id = "theme_system",
                    Text = L["SameAsSystem"],
                    IconClasses = ["fa-solid", "fa-circle-half-stroke"],
                    Selected = currentTheme == "system",
                    Action = () => SetTheme("system")
                }
            }
        });

        if (LanguageSelectorEnabled)
        {
            MenuItems.Add(new MenuItem()
            {
                Id = "languages",
                Text = L["Language"],
                IconClasses = ["fa-solid", "fa-globe"],
                Items = (await Task.WhenAll(
                    _userCultureService.Cultures.Select(async x => new MenuItem()
                    {
                        Id = "language_" + x.TwoLetterISOLanguageName,
                        IconClasses = ["fa-solid", "fa-globe"],
                        Selected = _currentLanguage == x.TwoLetterISOLanguageName,
                        Text = await _languageNameProvider.GetName(x.TwoLetterISOLanguageName),
                        Action = () => ConfirmLanguageChange(x.TwoLetterISOLanguageName)
                    }))).OrderBy(x => x.Text).ToList()
            });
        }

        MenuItems.Add(new MenuItem()
        {
            Id = "logout",
            Text = L["Logout"],
            IconClasses = ["fa-solid", "fa-arrow-right-from-bracket"],
            Action = () => BeginLogout(default!)
        });
    }

    /// <summary>
    /// Applies the theme in JavaScript, then moves the check mark: for "dark" only the item with Id
    /// "theme_dark" ends up Selected, and if no "themes" group exists the loop runs over an empty
    /// set.
    /// </summary>
    private async Task SetTheme(string theme)
    {
        await _js.InvokeVoidAsync("onDisplayModeChanged", theme);
        foreach (var item in MenuItems.FirstOrDefault(x => x.Id == "themes")?.Items ?? [])
        {
            item.Selected = item.Id == $"theme_{theme}";
        }

        StateHasChanged();
    }

    [Inject]
    private IUserCultureService _userCultureService { get; set; } = default!;

    [Inject]
    private ILanguageNameProvider _languageNameProvider { get; set; } = default!;

    public class MenuItem
    {
        public string? Id { get; set; }

        public string? Text { get; set; }

        public bool Disabled { get; set; }

        public bool Separator { get; set; }

        public string[]? IconClasses { get; set; }

        /// <summary>
        /// Returns null when there are no icon classes; a selected item shows a check-box icon in
        /// place of its own classes, and otherwise the classes are joined, e.g. ["fa-solid",
        /// "fa-moon"] becomes "fa-solid fa-moon".
        /// </summary>
        public string? Icon
        {
            get
            {
                if (!(IconClasses?.Any() ?? false))
                {
                    return default;
                }

                return Selected ? "fa-solid fa-square-check icon-selected" : string.Join(" ", IconClasses);
            }
        }

        public IEnumerable<MenuItem>? Items { get; set; }

        public Action? Action { get; set; }

        public bool Selected { get; set; }
    }

    /// <summary>
    /// Group entries such as "themes" have no Action, so clicking them does nothing here.
    /// </summary>
    private void OnItemClick(MenuItem item)
    {
        if (item.Action != null)
        {
            item.Action();
        }
    }

    /// <summary>
    /// Picking the language that was active at initialization does nothing; any other choice is
    /// stored as pending and the confirmation dialog is opened.
    /// </summary>
    private void ConfirmLanguageChange(string language)
    {
        if (language != _currentLanguageBeforeChange)
        {
            _currentLanguage = language;
            ConfirmationDialogVisible = true;
        }
    }

    /// <summary>
    /// Stores the new culture and then forces a full page reload of the same URL, so the app starts
    /// again under that culture.
    /// </summary>
    private async Task ChangeLanguage()
    {
        if (_currentLanguage != _currentLanguageBeforeChange)
        {
            await _userCultureService.SetCulture(_currentLanguage!);
            Navigation.NavigateTo(Navigation.Uri, true);
        }
    }

    private async Task OpenMenu(MouseEventArgs e)
    {
        // Worked example: with right 300 and top 500 the menu opens at (300, 320), i.e. 180 pixels
        // above the element's top edge.
        var bounds = await _js.InvokeAsync<ElementBounds>("getBoundingClientRect", UserProfileElement);
        double x = bounds.right;
        double y = bounds.top - 180;

        ContextMenu!.ShowAsync(x, y);
    }

    public TelerikContextMenu<MenuItem> ContextMenu { get; set; } = default!;

    /// <summary>
    /// Returns a short name and a full name; given name "Jo" and family name "Smith" give "Jo S."
    /// and "Jo Smith", while a family name of one character or empty is used whole.
    /// </summary>
    private static async Task<(string userName, string userFullName, string? userLoginName, string? userEmail)> GetUserInfo(Task<AuthenticationState> authStateTask)
    {
        var state = await authStateTask;
        foreach (var claim in state.User.Claims)
        {
            Console.WriteLine($"{claim.Type}: {claim.Value}");
        }

        string? userEmail = null;
        // The login name is read whether or not the user has an identity.
        var userLoginName = state?.User?.FindFirst("preferred_username")?.Value;
        // The email and given-name claims are read only when an identity exists; without a given
        // name the code falls through to the Identity.Name fallback below.
        if (state?.User?.Identity is not null)
        {
            userEmail = state?.User?.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")?.Value;
            var firstName = state?.User?.FindFirst("given_name")?.Value;
            if (firstName is not null)
            {
                var lastName = state?.User?.FindFirst("family_name")?.Value ?? "";
                return (firstName + " " + (lastName?.Length > 1 ? lastName[0] + "." : lastName), firstName + " " + lastName, userLoginName, userEmail);
            }
        }

        // When there is no identity or no given name, both names fall back to Identity.Name, which
        // may be null.
        return (state?.User?.Identity?.Name!, state?.User?.Identity?.Name!, userLoginName, userEmail);
    }

    /// <summary>
    /// Keeps the login and logout return URLs pointing at the page the user is on now.
    /// </summary>
    private void LocationChangedHandler(object? sender, LocationChangedEventArgs args)
    {
        SetUrls(args.Location);
        StateHasChanged();
    }

    /// <summary>
    /// The location is URL-encoded so that its own query string and special characters stay inside
    /// the returnUrl value.
    /// </summary>
    private void SetUrls(string location)
    {
        _logoutUrl = $"{_defaultLogoutUrl}?returnUrl={WebUtility.UrlEncode(location)}";
        _loginUrl = $"{_defaultLoginUrl}?returnUrl={WebUtility.UrlEncode(location)}";
    }

    /// <summary>
    /// The sign-out state has to be recorded before navigating, because the WebAssembly
    /// authentication logout route checks for it before it signs the user out.
    /// </summary>
    private async Task BeginLogout(MouseEventArgs e)
    {
        await SignOutManager.SetSignOutState();
        Navigation.NavigateTo(_defaultLogoutUrl);
    }

    /// <summary>
    /// Receives the bounds object returned by the JavaScript call in OpenMenu; only right and top
    /// are read.
    /// </summary>
    public class ElementBounds
    {
        public double x { get; set; }
        public double y { get; set; }
        public double width { get; set; }
        public double height { get; set; }
        public double top { get; set; }
        public double bottom { get; set; }
        public double left { get; set; }
        public double right { get; set; }
    }

    /// <summary>
    /// Removes both handlers added in OnInitialized, so the navigation and authentication services
    /// stop calling into this component once it is gone.
    /// </summary>
    public void Dispose()
    {
        Navigation.LocationChanged -= LocationChangedHandler;
        AuthenticationStateProvider.AuthenticationStateChanged -= AuthenticationStateProvider_AuthenticationStateChanged;
    }
} 
