/*
 * Renders the side menu from its parameters alone. The collapse state belongs to the parent, and
 * the toggle button asks the parent to change it. Links are an optional home entry followed by
 * Items, each built by AddLink as a NavLink, or as a plain span when disabled, with AddLinkContent
 * supplying icon and title.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Lorlaren.SharedUI.Blazor.Models;
using SoloX.BlazorJsonLocalization;

namespace Lorlaren.SharedUI.Blazor.Components;

/// <summary>
/// Side menu: a toggle that collapses it, an optional home link, then one link per item; a disabled
/// item is shown but can't be followed.
/// </summary>
public class NavMenu : ComponentBase
{
	[Inject]
	private IStringLocalizer<NavMenu> L { get; set; }

	[Parameter]
	public List<NavMenuLinkModel> Items { get; set; } = new();

	[Parameter]
	public bool ShowHomeLink { get; set; } = true;

	[Parameter]
	public bool Collapsed { get; set; }

	[Parameter]
	public EventCallback<bool> CollapsedChanged { get; set; }

	protected async override Task OnInitializedAsync()
	{
		await L.LoadAsync(true);
	}

	/// <summary>
	/// Sends the opposite of the current value (false gives true) without changing Collapsed
	/// itself; the menu changes look only once the parent passes the new value back.
	/// </summary>
	private Task ToggleCollapsed() => CollapsedChanged.InvokeAsync(!Collapsed);

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "nav-menu" + (Collapsed ? " collapsed" : ""));

		builder.OpenElement(2, "button");
		builder.AddAttribute(3, "type", "button");
		builder.AddAttribute(4, "class", "navbar-toggler");
		builder.AddAttribute(5, "title", L["ToggleMenu"].Value);
		builder.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, ToggleCollapsed));
		builder.AddContent(7, "☰");
		builder.CloseElement();

		builder.OpenElement(8, "nav");
		if (ShowHomeLink)
		{
			AddLink(builder, new NavMenuLinkModel { Href = "", Icon = "fa-solid fa-house", Title = L["Home"] });
		}
		// A null Items list renders no item links.
		foreach (var item in Items ?? new())
		{
			AddLink(builder, item);
		}
		builder.CloseElement();

		builder.CloseElement();
	}

	private static void AddLink(RenderTreeBuilder builder, NavMenuLinkModel item)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "nav-item");
		// A span has no href, so the item keeps its icon and title but offers nothing to follow.
		if (item.IsDisabled)
		{
			builder.OpenElement(2, "span");
			builder.AddAttribute(3, "class", "nav-link disabled");
			AddLinkContent(builder, item);
			builder.CloseElement();
		}
		else
		{
			builder.OpenComponent<NavLink>(4);
			builder.AddAttribute(5, "class", "nav-link");
			builder.AddAttribute(6, "href", item.Href);
			builder.AddAttribute(7, "Match", item.Match);
			builder.AddAttribute(8, "title", item.Title);
			builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => AddLinkContent(content, item)));
			builder.CloseComponent();
		}
		builder.CloseElement();
	}

	/// <summary>
	/// Uses sequence numbers 10–14, apart from AddLink's. It writes into the outer builder for a
	/// disabled item and into NavLink's child content otherwise.
	/// </summary>
	private static void AddLinkContent(RenderTreeBuilder builder, NavMenuLinkModel item)
	{
		builder.OpenElement(10, "i");
		builder.AddAttribute(11, "class", item.Icon);
		builder.CloseElement();
		builder.OpenElement(12, "span");
		builder.AddAttribute(13, "class", "title");
		builder.AddContent(14, item.Title);
		builder.CloseElement();
	}
}
