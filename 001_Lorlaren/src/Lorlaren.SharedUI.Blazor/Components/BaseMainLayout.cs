/*
 * Lays out every page of the app: a Telerik root holds a page with a collapsible sidebar (NavMenu
 * and UserComponent), the page content inside MediaSizes, and a footer with the version, followed
 * by message bars. It listens to ISystemService errors and to ReauthenticationService sign-in
 * events. Each event sets a flag that picks a bar, then the layout re-renders. Only this component
 * changes the flags and errorArgs, through its handlers and the error bar's click. Handlers are
 * attached in OnInitializedAsync and detached in Dispose, so a disposed layout no longer receives
 * events.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Telerik.Blazor.Components;
using Lorlaren.SharedUI.Blazor.Services;
using Lorlaren.SharedUI.Blazor.Interfaces;
using Lorlaren.SharedUI.Blazor.Models;
using System;
using System.Threading.Tasks;
using BlazorPro.BlazorSize;

namespace Lorlaren.SharedUI.Blazor.Components;

public class BaseMainLayout : ComponentBase, IDisposable
{
	#region Parameters

	[Inject]
	private ReauthenticationService ReauthenticationService { get; set; }

	[Inject]
	private ISystemService SystemService { get; set; }

	[Inject]
	private IJSRuntime JS { get; set; }

	/// <summary>
	/// User component extra content
	/// </summary>
	[Parameter]
	public RenderFragment? ExtraUserComponentContent { get; set; } = null;

	/// <summary>
	/// Language selector enabled
	/// </summary>
	[Parameter]
	public bool LanguageSelectorEnabled { get; set; } = false;

	/// <summary>
	/// Extra CSS class on the page
	/// </summary>
	[Parameter]
	public string ExtraPageCss { get; set; } = "";

	/// <summary>
	/// Validate the auth when connection is restored
	/// </summary>
	[Parameter]
	public Func<Task<bool>> ValidateAuth { get; set; } = () => Task.FromResult(true);

	/// <summary>
	/// Items in the left menu
	/// </summary>
	[Parameter]
	public List<NavMenuLinkModel> MenuItems { get; set; } = new();

	/// <summary>
	/// Show the home link in the menu
	/// </summary>
	[Parameter]
	public bool ShowHomeLink { get; set; } = true;

	/// <summary>
	/// Page Content
	/// </summary>
	[Parameter]
	public RenderFragment ChildContent { get; set; }

	#endregion Parameters

	/// <summary>
	/// Owned here and passed down to NavMenu as Collapsed; NavMenu only asks for a change through
	/// CollapsedChanged.
	/// </summary>
	private bool sidebarCollapsed = false;
	/// <summary>
	/// Null until the getAppVersion JS call returns; ComponentBase renders once while
	/// OnInitializedAsync is still awaiting, so the footer first shows only "v".
	/// </summary>
	private string _version;

	private bool _showErrorBar = false;
	private bool _showDisconnectedBar = false;
	private bool _showReconnectedBar = false;
	private ApplicationErrorArgs errorArgs;

	private void HandleUnauthenticate(Object sender, EventArgs e)
	{
		_showDisconnectedBar = true;
		StateHasChanged();
	}

	/// <summary>
	/// Each error replaces the previous arguments, so the bar shows only the latest one until it is
	/// clicked.
	/// </summary>
	private Task OnErrorHandler(ApplicationErrorArgs e)
	{
		errorArgs = e;
		_showErrorBar = true;
		StateHasChanged();

		return Task.CompletedTask;
	}

	/// <summary>
	/// async void because it is an EventHandler; it swaps the disconnected bar for the reconnected
	/// one, waits five seconds, then hides that too.
	/// </summary>
	private async void HandleReauthenticate(Object sender, EventArgs e)
	{
		_showDisconnectedBar = false;
		_showReconnectedBar = true;
		StateHasChanged();

		await Task.Delay(TimeSpan.FromSeconds(5));

		_showReconnectedBar = false;
		StateHasChanged();
	}

	private void HandleErrorBarClicked()
	{
		errorArgs = null;
		_showErrorBar = false;
		StateHasChanged();
	}

	protected async override Task OnInitializedAsync()
    {
		// Handlers are attached before the JS call is awaited, so events raised while the version
		// loads are already handled.
		SystemService.OnError += OnErrorHandler;

		ReauthenticationService.OnUnauthenticate += HandleUnauthenticate;
		ReauthenticationService.OnReauthenticate += HandleReauthenticate;

		_version = await JS.InvokeAsync<string>("getAppVersion");

		await base.OnInitializedAsync();
	}

	/// <summary>
	/// Detaching here stops the injected services from holding this layout and re-rendering it
	/// after it is gone.
	/// </summary>
	public void Dispose()
	{
		SystemService.OnError -= OnErrorHandler;

		ReauthenticationService.OnUnauthenticate -= HandleUnauthenticate;
		ReauthenticationService.OnReauthenticate -= HandleReauthenticate;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<TelerikRootComponent>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(rootBuilder =>
		{
			rootBuilder.OpenComponent<MediaQueryList>(2);
			rootBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(pageBuilder =>
			{
				pageBuilder.OpenElement(4, "div");
				// Example: ExtraPageCss "wide" gives class "lorlaren-page wide"; null, empty or
				// whitespace gives just "lorlaren-page".
				pageBuilder.AddAttribute(5, "class", "lorlaren-page" + (!string.IsNullOrWhiteSpace(ExtraPageCss) ? " " + ExtraPageCss : string.Empty));

				pageBuilder.OpenElement(6, "div");
				pageBuilder.AddAttribute(7, "class", "lorlaren-sidebar" + (sidebarCollapsed ? " collapsed" : ""));

				pageBuilder.OpenComponent<NavMenu>(8);
				pageBuilder.AddAttribute(9, "Items", MenuItems);
				pageBuilder.AddAttribute(10, "ShowHomeLink", ShowHomeLink);
				pageBuilder.AddAttribute(11, "Collapsed", sidebarCollapsed);
				// Created with this layout as receiver, so once the value is stored the layout
				// re-renders and the sidebar class, NavMenu's Collapsed and the content padding
				// all follow it.
				pageBuilder.AddAttribute(12, "CollapsedChanged", EventCallback.Factory.Create<bool>(this, value =>
				{
					sidebarCollapsed = value;
				}));
				pageBuilder.CloseComponent();

				// The two branches use different sequence numbers, so switching
				// ExtraUserComponentContent between null and a fragment makes the diff replace the
				// UserComponent instead of updating it.
				if (ExtraUserComponentContent != null)
				{
					pageBuilder.OpenComponent<UserComponent>(13);
					pageBuilder.AddAttribute(14, "LanguageSelectorEnabled", LanguageSelectorEnabled);
					pageBuilder.AddAttribute(15, "ChildContent", ExtraUserComponentContent);
					pageBuilder.CloseComponent();
				}
				else
				{
					pageBuilder.OpenComponent<UserComponent>(16);
					pageBuilder.AddAttribute(17, "LanguageSelectorEnabled", LanguageSelectorEnabled);
					pageBuilder.CloseComponent();
				}

				pageBuilder.CloseElement();
				pageBuilder.AddMarkupContent(18, "\n\n            ");

				pageBuilder.OpenElement(19, "div");
				pageBuilder.AddAttribute(20, "class", "lorlaren-main");

				pageBuilder.OpenElement(21, "div");
				// Horizontal padding only while the sidebar is expanded.
				pageBuilder.AddAttribute(22, "class", "content" + (sidebarCollapsed ? "" : " px-4"));
				pageBuilder.OpenComponent<MediaSizes>(23);
				pageBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(contentBuilder =>
				{
					contentBuilder.AddContent(25, ChildContent);
				}));
				pageBuilder.CloseComponent();
				pageBuilder.CloseElement();

				pageBuilder.AddMarkupContent(26, "\n                ");

				pageBuilder.OpenElement(27, "div");
				pageBuilder.AddAttribute(28, "class", "footer");
				pageBuilder.OpenElement(29, "div");
				pageBuilder.AddAttribute(30, "class", "version");
				pageBuilder.AddContent(31, "v");
				pageBuilder.AddContent(32, _version);
				pageBuilder.CloseElement();
				pageBuilder.CloseElement();

				pageBuilder.CloseElement();
				pageBuilder.CloseElement();
			}));
			rootBuilder.CloseComponent();

			rootBuilder.AddMarkupContent(33, "\n    ");
			rootBuilder.OpenComponent<UpdateAvailableDetector>(34);
			rootBuilder.CloseComponent();

			// The bars come after the page inside the Telerik root; several flags can be true at
			// once, and then the bars render in this order.
			if (_showDisconnectedBar)
			{
				rootBuilder.OpenComponent<DisconnectedBar>(35);
				rootBuilder.AddAttribute(36, "ValidateAuth", ValidateAuth);
				rootBuilder.CloseComponent();
			}

			if (_showReconnectedBar)
			{
				rootBuilder.OpenComponent<ReconnectedBar>(37);
				rootBuilder.CloseComponent();
			}

			if (_showErrorBar)
			{
				rootBuilder.OpenComponent<ErrorBar>(38);
				// A click clears errorArgs and the flag, so the bar is gone on the next render.
				rootBuilder.AddAttribute(39, "OnClick", EventCallback.Factory.Create(this, HandleErrorBarClicked));
				rootBuilder.AddAttribute(40, "Args", errorArgs);
				rootBuilder.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}
}
