// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// TelerikLoader renders a CSS-only spinner element; TelerikLoaderContainer shows, while Visible,
// an overlay with that spinner (or its Template) and an optional Text.

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

public class TelerikLoader : ComponentBase
{
	[Parameter] public LoaderType Type { get; set; } = LoaderType.InfiniteSpinner;
	/// <summary>"sm", "md" or "lg"; becomes the k-loader-{Size} class.</summary>
	[Parameter] public string Size { get; set; } = "md";

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", CssClass.Join("k-loader", "k-loader-" + Size, Type == LoaderType.InfiniteSpinner ? "k-loader-infinite-spinner" : null));
		for (var i = 0; i < 3; i++)
		{
			builder.OpenElement(3, "span");
			builder.AddAttribute(4, "class", "k-loader-segment");
			builder.CloseElement();
		}
		builder.CloseElement();
	}
}

public class TelerikLoaderContainer : ComponentBase
{
	[Parameter] public bool Visible { get; set; } = true;
	[Parameter] public string Text { get; set; }
	[Parameter] public string Class { get; set; }
	/// <summary>"light" or "dark"; becomes the k-overlay-{OverlayThemeColor} class of the overlay.</summary>
	[Parameter] public string OverlayThemeColor { get; set; } = "dark";
	/// <summary>Replaces the default spinner.</summary>
	[Parameter] public RenderFragment Template { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (!Visible)
		{
			return;
		}

		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", CssClass.Join("k-loader-container", Class));
		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", CssClass.Join("k-loader-container-overlay", string.IsNullOrEmpty(OverlayThemeColor) ? null : "k-overlay-" + OverlayThemeColor));
		builder.CloseElement();
		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "k-loader-container-inner");
		if (Template != null)
		{
			builder.AddContent(6, Template);
		}
		else
		{
			builder.OpenComponent<TelerikLoader>(7);
			builder.CloseComponent();
		}

		if (!string.IsNullOrEmpty(Text))
		{
			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "k-loader-container-label");
			builder.AddContent(10, Text);
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();
	}
}
