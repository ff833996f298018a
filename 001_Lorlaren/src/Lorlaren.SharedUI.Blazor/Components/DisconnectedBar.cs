/*
 * Renders a blocking overlay bar whose localized "LoginExpired" text links to a login URL from
 * ReauthenticationService. The URL is set during initialization and recomputed after every
 * navigation. Reauthenticate runs a JavaScript reauthentication, then ValidateAuth, and marks the
 * service reauthenticated only when both return true. Dispose detaches the navigation handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lorlaren.SharedUI.Blazor.Services;
using SoloX.BlazorJsonLocalization;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Web;
using Microsoft.Extensions.Logging;

namespace Lorlaren.SharedUI.Blazor.Components;

public class DisconnectedBar : ComponentBase, IDisposable
{
	[Inject]
	private IJSRuntime JS { get; set; }

	/// <summary>
	/// Validate the auth when connection is restored
	/// </summary>
	[Parameter]
	public Func<Task<bool>> ValidateAuth { get; set; } = () => Task.FromResult(true);

	[Inject]
	private ReauthenticationService ReauthenticationService { get; set; }

	[Inject]
	private IStringLocalizer<DisconnectedBar> L { get; set; }

	[Inject]
	private NavigationManager Navigation { get; set; }

	[Inject]
	private ILogger<DisconnectedBar> Logger { get; set; }

	/// <summary>
	/// Any render during the localization load still sees _loginUrl as null, since SetLoginUrl runs
	/// only after the await.
	/// </summary>
	protected async override Task OnInitializedAsync()
	{
		Navigation.LocationChanged += LocationChangedHandler;

		await L.LoadAsync(true);

		SetLoginUrl();

		await base.OnInitializedAsync();
	}

	/// <summary>
	/// NavigationManager outlives this bar, so the handler must be removed when the bar leaves the
	/// tree.
	/// </summary>
	public void Dispose()
	{
		Navigation.LocationChanged -= LocationChangedHandler;
	}

	private string _loginUrl;

	/// <summary>
	/// Recomputes the URL and re-renders so the link follows the current navigation.
	/// </summary>
	private void LocationChangedHandler(object sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs args)
	{
		SetLoginUrl();
		StateHasChanged();
	}

	private void SetLoginUrl()
	{
		_loginUrl = ReauthenticationService.GetRedirectToLoginUrl();
	}

	/// <summary>
	/// ValidateAuth is skipped when the JavaScript call returns false, and nothing changes unless
	/// both checks pass.
	/// </summary>
	private async Task Reauthenticate()
	{
		try
		{
			var result = await JS.InvokeAsync<bool>("reauthenticate");
			Logger.LogWarning("reauthenticate result: " + result);

			if (result)
			{
				if (await ValidateAuth())
				{
					ReauthenticationService.SetReauthenticated();
				}
			}
		}
		catch (Exception ex)
		{
			// Exceptions from the JavaScript call or ValidateAuth are logged and swallowed,
			// leaving the service in its unauthenticated state.
			Logger.LogError(ex, "Reauthenticate exception: " + ex);
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "message-bar");
		// The overlay div sits before the wrapper and covers the page behind the bar.
		builder.AddMarkupContent(2, "<div class=\"message-bar-overlay\"></div>\n    ");

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "bar-wrapper");
		builder.AddMarkupContent(5, "<div class=\"warning-color warning\"></div>\n        ");

		builder.OpenElement(6, "div");
		builder.OpenElement(7, "a");
		builder.AddAttribute(8, "class", "link");
		builder.AddAttribute(9, "href", _loginUrl);
		builder.OpenElement(10, "div");
		builder.AddAttribute(11, "class", "bar-content");
		// The whole message text is the link, so clicking anywhere on it goes to _loginUrl.
		builder.AddContent(12, L["LoginExpired"].Value);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();
	}
}
