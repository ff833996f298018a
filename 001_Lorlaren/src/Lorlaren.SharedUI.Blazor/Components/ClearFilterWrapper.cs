/*
 * Renders its child content in a div and, only while Show is true, a × button after it whose click
 * invokes OnClear.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SoloX.BlazorJsonLocalization;

namespace Lorlaren.SharedUI.Blazor.Components;

/// <summary>
/// Wraps a filter input and, while Show is true, puts a clear button beside it that raises OnClear.
/// </summary>
public class ClearFilterWrapper : ComponentBase
{
	[Inject]
	private IStringLocalizer<ClearFilterWrapper> L { get; set; }

	[Parameter]
	public bool Show { get; set; }

	[Parameter]
	public EventCallback OnClear { get; set; }

	[Parameter]
	public RenderFragment ChildContent { get; set; }

	protected async override Task OnInitializedAsync()
	{
		// The component renders again once this completes, so the button title then uses the
		// loaded text.
		await L.LoadAsync(true);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "clear-filter-wrapper");
		builder.AddContent(2, ChildContent);
		if (Show)
		{
			builder.OpenElement(3, "button");
			builder.AddAttribute(4, "type", "button");
			builder.AddAttribute(5, "class", "clear-filter");
			builder.AddAttribute(6, "title", L["Clear"].Value);
			builder.AddAttribute(7, "onclick", OnClear);
			// Keeps the click from bubbling to enclosing elements, so clearing doesn't also fire a
			// click handler around the filter.
			builder.AddEventStopPropagationAttribute(8, "onclick", true);
			builder.AddContent(9, "×");
			builder.CloseElement();
		}
		builder.CloseElement();
	}
}
