using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Lorlaren.SharedUI.Blazor.Interfaces;
using SoloX.BlazorJsonLocalization;

namespace Lorlaren.SharedUI.Blazor.Components;

/// <summary>
/// Shows the last application error; a click anywhere on the bar raises OnClick, which hides it.
/// </summary>
public class ErrorBar : ComponentBase
{
	[Inject]
	private IStringLocalizer<ErrorBar> L { get; set; }

	[Parameter]
	public ApplicationErrorArgs Args { get; set; }

	[Parameter]
	public EventCallback OnClick { get; set; }

	protected async override Task OnInitializedAsync()
	{
		await L.LoadAsync(true);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "message-bar error-bar");
		builder.AddAttribute(2, "onclick", OnClick);
		builder.AddMarkupContent(3, "<div class=\"message-bar-overlay\"></div>");

		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "bar-wrapper");
		builder.AddMarkupContent(6, "<div class=\"error-color error\"></div>");
		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "bar-content");
		builder.OpenElement(9, "strong");
		builder.AddContent(10, L["Error"].Value);
		builder.CloseElement();
		builder.OpenElement(11, "span");
		builder.AddAttribute(12, "class", "error-message");
		// An error set from an exception alone has no message of its own.
		builder.AddContent(13, Args?.Message ?? Args?.Exception?.Message);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
	}
}
