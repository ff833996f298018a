using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Lorlaren.SharedUI.Blazor.Interfaces;
using SoloX.BlazorJsonLocalization;

namespace Lorlaren.SharedUI.Blazor.Components;

/// <summary>
/// Shows a bar once ISystemService reports a new application version; a click reloads the app so the
/// new version is fetched.
/// </summary>
public class UpdateAvailableDetector : ComponentBase, IDisposable
{
	[Inject]
	private ISystemService SystemService { get; set; }

	[Inject]
	private NavigationManager Navigation { get; set; }

	[Inject]
	private IStringLocalizer<UpdateAvailableDetector> L { get; set; }

	private bool _newVersionAvailable;

	protected async override Task OnInitializedAsync()
	{
		SystemService.OnNewAppVersion += HandleNewAppVersion;
		await L.LoadAsync(true);
	}

	/// <summary>
	/// Raised from the version check's timer, so the render is marshalled back to the renderer.
	/// </summary>
	private void HandleNewAppVersion(object sender, EventArgs e)
	{
		_newVersionAvailable = true;
		_ = InvokeAsync(StateHasChanged);
	}

	private void Reload() => Navigation.NavigateTo(Navigation.Uri, forceLoad: true);

	public void Dispose()
	{
		SystemService.OnNewAppVersion -= HandleNewAppVersion;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (!_newVersionAvailable)
		{
			return;
		}

		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "message-bar update-bar");
		builder.AddAttribute(2, "onclick", EventCallback.Factory.Create(this, Reload));
		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "bar-wrapper");
		builder.AddMarkupContent(5, "<div class=\"info-color info\"></div>");
		builder.OpenElement(6, "div");
		builder.AddAttribute(7, "class", "bar-content link");
		builder.AddContent(8, L["NewVersion"].Value);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}
}
