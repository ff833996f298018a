// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// A plain <button type="button"> with the caller's classes, content and click callback.

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components;

public class TelerikButton : ComponentBase
{
	[Parameter] public string Class { get; set; }
	[Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
	[Parameter] public RenderFragment ChildContent { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "button");
		builder.AddAttribute(1, "type", "button");
		builder.AddAttribute(2, "class", CssClass.Join("k-button", Class));
		builder.AddAttribute(3, "onclick", OnClick);
		builder.AddContent(4, ChildContent);
		builder.CloseElement();
	}
}
