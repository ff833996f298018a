/*
 * Renders a fixed success-styled bar with the localized Reconnected text; it has no parameters or
 * events, so its parent shows or hides it just by rendering it or not.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SoloX.BlazorJsonLocalization;

namespace Lorlaren.SharedUI.Blazor.Components;

/// <summary>
/// Tells that the lost sign-in is back; the layout decides how long it stays.
/// </summary>
public class ReconnectedBar : ComponentBase
{
	[Inject]
	private IStringLocalizer<ReconnectedBar> L { get; set; }

	protected async override Task OnInitializedAsync()
	{
		// The completing re-render follows this load, so the message ends up in the loaded
		// language.
		await L.LoadAsync(true);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "message-bar reconnected-bar");
		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "bar-wrapper");
		builder.AddMarkupContent(4, "<div class=\"success-color success\"></div>");
		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "bar-content");
		builder.AddContent(7, L["Reconnected"].Value);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}
}
