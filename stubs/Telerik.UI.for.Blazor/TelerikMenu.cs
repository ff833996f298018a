// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// A menu as nested <ul> lists: items show Icon and Text, "Separator" items render a divider,
// "Disabled" items ignore clicks, and items with child "Items" toggle a submenu on click.

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

public class TelerikMenu<TItem> : ComponentBase
{
	[Parameter] public string Class { get; set; }
	[Parameter] public IEnumerable<TItem> Data { get; set; }
	[Parameter] public MenuOrientation Orientation { get; set; } = MenuOrientation.Horizontal;
	/// <summary>Raised for every click on an enabled item, including items that open a submenu.</summary>
	[Parameter] public EventCallback<TItem> OnClick { get; set; }

	// Items whose submenu is open (compared with Equals, i.e. by reference for plain classes).
	private readonly HashSet<object> _expanded = new();

	private async Task ItemClickedAsync(TItem item, bool hasChildren)
	{
		if (hasChildren && !_expanded.Remove(item))
		{
			_expanded.Add(item);
		}

		await OnClick.InvokeAsync(item);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		var orientation = Orientation == MenuOrientation.Vertical ? "k-menu-vertical" : "k-menu-horizontal";
		BuildList(builder, Data, CssClass.Join("k-menu", orientation, Class));
	}

	private void BuildList(RenderTreeBuilder builder, IEnumerable<TItem> items, string cssClass)
	{
		builder.OpenRegion(0);
		builder.OpenElement(0, "ul");
		builder.AddAttribute(1, "class", cssClass);
		foreach (var item in items ?? Enumerable.Empty<TItem>())
		{
			if (ItemReflection.GetFlag(item, "Separator"))
			{
				builder.OpenElement(3, "li");
				builder.AddAttribute(4, "class", "k-item k-separator");
				builder.CloseElement();
				continue;
			}

			var disabled = ItemReflection.GetFlag(item, "Disabled");
			var children = ItemReflection.GetChildren<TItem>(item, "Items");
			var hasChildren = children.Count > 0;
			var expanded = hasChildren && _expanded.Contains(item);
			var icon = ItemReflection.GetText(item, "Icon");

			builder.OpenElement(6, "li");
			builder.AddAttribute(7, "class", CssClass.Join("k-item", "k-menu-item", disabled ? "k-disabled" : null, expanded ? "k-expanded" : null));
			builder.AddAttribute(9, "aria-disabled", disabled ? "true" : null);
			builder.AddAttribute(10, "aria-expanded", hasChildren ? (expanded ? "true" : "false") : null);
			builder.OpenElement(11, "span");
			builder.AddAttribute(12, "class", "k-link k-menu-link");
			if (!disabled)
			{
				builder.AddAttribute(13, "onclick", EventCallback.Factory.Create(this, () => ItemClickedAsync(item, hasChildren)));
			}
			if (!string.IsNullOrEmpty(icon))
			{
				builder.OpenElement(14, "i");
				builder.AddAttribute(15, "class", icon);
				builder.CloseElement();
			}
			builder.OpenElement(16, "span");
			builder.AddAttribute(17, "class", "k-menu-link-text");
			builder.AddContent(18, ItemReflection.GetText(item, "Text"));
			builder.CloseElement();
			if (hasChildren)
			{
				builder.OpenElement(19, "span");
				builder.AddAttribute(20, "class", "k-menu-expand-arrow");
				builder.AddContent(21, expanded ? "▾" : "▸");
				builder.CloseElement();
			}
			builder.CloseElement();
			if (expanded)
			{
				BuildList(builder, children, "k-menu-group");
			}
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseRegion();
	}
}
