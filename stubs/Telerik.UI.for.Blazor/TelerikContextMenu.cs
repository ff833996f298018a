// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// A context menu that stays hidden until ShowAsync(x, y); it then renders a fixed popup at that
// point (Template(Data), or a plain item list) over a transparent backdrop that closes it.

using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

public class TelerikContextMenu<TItem> : ComponentBase
{
	[Parameter] public string Class { get; set; }
	[Parameter] public IEnumerable<TItem> Data { get; set; }
	/// <summary>Accepted for compatibility; this stand-in only opens through ShowAsync.</summary>
	[Parameter] public string Selector { get; set; }
	/// <summary>Raised when an item of the default list is clicked.</summary>
	[Parameter] public EventCallback<TItem> OnClick { get; set; }
	/// <summary>Replaces the default item list; receives Data.</summary>
	[Parameter] public RenderFragment<IEnumerable<TItem>> Template { get; set; }

	private bool _open;
	private double _x;
	private double _y;

	/// <summary>Opens the menu with its top-left corner at (x, y) viewport pixels.</summary>
	public Task ShowAsync(double x, double y)
	{
		(_x, _y, _open) = (x, y, true);
		return InvokeAsync(StateHasChanged);
	}

	private void Close() => _open = false;

	private async Task ItemClickedAsync(TItem item)
	{
		_open = false;
		await OnClick.InvokeAsync(item);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (!_open)
		{
			return;
		}

		// The menu usually sits inside the element whose click opens it, so clicks must not bubble out.
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "k-context-menu-backdrop");
		builder.AddAttribute(2, "style", "position:fixed;inset:0;z-index:10000;background:transparent;");
		builder.AddAttribute(3, "onclick", EventCallback.Factory.Create(this, Close));
		builder.AddEventStopPropagationAttribute(4, "onclick", true);
		builder.CloseElement();
		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", CssClass.Join("k-context-menu-popup", Class));
		builder.AddAttribute(9, "style", string.Format(CultureInfo.InvariantCulture, "position:fixed;left:{0}px;top:{1}px;z-index:10001;", _x, _y));
		builder.AddEventStopPropagationAttribute(10, "onclick", true);
		if (Template != null)
		{
			builder.AddContent(11, Template(Data));
		}
		else
		{
			builder.OpenElement(12, "ul");
			builder.AddAttribute(13, "class", "k-context-menu k-menu k-menu-vertical");
			foreach (var item in Data ?? Enumerable.Empty<TItem>())
			{
				builder.OpenElement(15, "li");
				builder.AddAttribute(16, "class", "k-item k-menu-item");
				builder.AddAttribute(18, "onclick", EventCallback.Factory.Create(this, () => ItemClickedAsync(item)));
				builder.OpenElement(19, "span");
				builder.AddAttribute(20, "class", "k-link k-menu-link");
				builder.AddContent(21, ItemReflection.GetText(item, "Text"));
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
		}
		builder.CloseElement();
	}
}
