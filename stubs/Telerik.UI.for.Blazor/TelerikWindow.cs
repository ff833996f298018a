// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// A dialog window: while Visible it renders an optional modal overlay and a centred
// <div class="k-window"> with a title bar (WindowTitle + close button) and WindowContent.

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>
/// Renders nothing unless Visible; the close button hides the window and reports false through
/// VisibleChanged.
/// </summary>
public class TelerikWindow : ComponentBase
{
	[Parameter] public string Class { get; set; }
	[Parameter] public bool Modal { get; set; }
	[Parameter] public bool Visible { get; set; }
	[Parameter] public EventCallback<bool> VisibleChanged { get; set; }
	[Parameter] public RenderFragment WindowTitle { get; set; }
	[Parameter] public RenderFragment WindowContent { get; set; }

	private async Task CloseAsync()
	{
		Visible = false;
		await VisibleChanged.InvokeAsync(false);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (!Visible)
		{
			return;
		}

		if (Modal)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "k-overlay");
			builder.AddAttribute(2, "style", "position:fixed;inset:0;z-index:10002;");
			builder.CloseElement();
		}

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", CssClass.Join("k-window", Class));
		builder.AddAttribute(6, "style", "position:fixed;top:50%;left:50%;transform:translate(-50%,-50%);z-index:10003;");
		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "k-window-titlebar");
		builder.OpenElement(9, "span");
		builder.AddAttribute(10, "class", "k-window-title");
		builder.AddContent(11, WindowTitle);
		builder.CloseElement();
		// Always rendered here, unlike Telerik, which shows a close button only for a declared
		// Close action.
		builder.OpenElement(12, "button");
		builder.AddAttribute(13, "type", "button");
		builder.AddAttribute(14, "class", "k-window-titlebar-action");
		builder.AddAttribute(15, "aria-label", "Close");
		builder.AddAttribute(16, "onclick", EventCallback.Factory.Create(this, CloseAsync));
		builder.AddContent(17, "×");
		builder.CloseElement();
		builder.CloseElement();
		builder.OpenElement(18, "div");
		builder.AddAttribute(19, "class", "k-window-content");
		builder.AddContent(20, WindowContent);
		builder.CloseElement();
		builder.CloseElement();
	}
}
