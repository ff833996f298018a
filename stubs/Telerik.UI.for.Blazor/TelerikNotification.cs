// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// A notification area: Show(NotificationModel) adds a message to the rendered list and removes it
// again after CloseAfter milliseconds (0 keeps it until its close button is clicked).

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

/// <summary>One message shown by TelerikNotification.</summary>
public class NotificationModel
{
	public string Text { get; set; }

	/// <summary>For example "info", "success", "warning" or "error"; becomes the k-notification-{ThemeColor} class.</summary>
	public string ThemeColor { get; set; }

	public bool ShowIcon { get; set; } = true;

	/// <summary>Milliseconds before the message closes by itself; 0 keeps it open.</summary>
	public int CloseAfter { get; set; } = 5000;
}

public class TelerikNotification : ComponentBase
{
	private readonly List<NotificationModel> _notifications = new();
	private bool _initialized;

	protected override void OnInitialized() => _initialized = true;

	/// <summary>Shows the message; safe to call from any code. Ignored while the component is not rendered.</summary>
	public void Show(NotificationModel model)
	{
		if (!_initialized || model == null)
		{
			return;
		}

		_ = InvokeAsync(() => { _notifications.Add(model); StateHasChanged(); });
		if (model.CloseAfter > 0)
		{
			_ = CloseLaterAsync(model);
		}
	}

	private async Task CloseLaterAsync(NotificationModel model)
	{
		await Task.Delay(model.CloseAfter);
		await InvokeAsync(() => Close(model));
	}

	private void Close(NotificationModel model)
	{
		if (_notifications.Remove(model))
		{
			StateHasChanged();
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "k-notification-group");
		foreach (var current in _notifications)
		{
			builder.OpenElement(2, "div");
			builder.SetKey(current);
			builder.AddAttribute(3, "class", CssClass.Join("k-notification", string.IsNullOrEmpty(current.ThemeColor) ? null : "k-notification-" + current.ThemeColor));
			if (current.ShowIcon)
			{
				builder.OpenElement(5, "span");
				builder.AddAttribute(6, "class", CssClass.Join("k-notification-status", "k-icon", string.IsNullOrEmpty(current.ThemeColor) ? null : "k-i-" + current.ThemeColor));
				builder.CloseElement();
			}
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "k-notification-content");
			builder.AddContent(9, current.Text);
			builder.CloseElement();
			builder.OpenElement(10, "button");
			builder.AddAttribute(11, "type", "button");
			builder.AddAttribute(12, "class", "k-notification-close");
			builder.AddAttribute(13, "aria-label", "Close");
			builder.AddAttribute(14, "onclick", EventCallback.Factory.Create(this, () => Close(current)));
			builder.AddContent(15, "×");
			builder.CloseElement();
			builder.CloseElement();
		}
		builder.CloseElement();
	}
}
