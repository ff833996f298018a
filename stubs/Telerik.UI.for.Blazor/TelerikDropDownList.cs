// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// A drop-down list as a native <select>: one <option> per Data item (text/value read from the
// TextField/ValueField properties), two-way Value binding and an OnChange callback.

using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

public class TelerikDropDownList<TItem, TValue> : ComponentBase
{
	[Parameter] public IEnumerable<TItem> Data { get; set; }
	[Parameter] public string TextField { get; set; } = "Text";
	[Parameter] public string ValueField { get; set; } = "Value";
	[Parameter] public TValue Value { get; set; }
	[Parameter] public EventCallback<TValue> ValueChanged { get; set; }
	[Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
	/// <summary>Raised after ValueChanged with the newly chosen value (boxed).</summary>
	[Parameter] public EventCallback<object> OnChange { get; set; }
	[Parameter] public string Class { get; set; }
	[Parameter] public bool Enabled { get; set; } = true;
	/// <summary>Holds a DropDownListPopupSettings; rendered so it is accepted, it shows nothing.</summary>
	[Parameter] public RenderFragment DropDownListSettings { get; set; }

	private bool _initialized;

	protected override void OnInitialized() => _initialized = true;

	/// <summary>Renders again with the current Data; does nothing while the list is not rendered.</summary>
	public void Rebind()
	{
		if (_initialized)
		{
			_ = InvokeAsync(StateHasChanged);
		}
	}

	private async Task OnSelectChangedAsync(ChangeEventArgs e)
	{
		var items = Data?.ToList() ?? new List<TItem>();
		if (!int.TryParse(e.Value?.ToString(), out var index) || index < 0 || index >= items.Count)
		{
			return;
		}

		var newValue = ToValue(ItemReflection.GetValue(items[index], ValueField));
		Value = newValue;
		await ValueChanged.InvokeAsync(newValue);
		await OnChange.InvokeAsync(newValue);
	}

	// A boxed int also matches TValue int?; null (or a mismatching type) gives default.
	private static TValue ToValue(object raw) => raw is TValue value ? value : default;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		var items = Data?.ToList() ?? new List<TItem>();
		var selectedIndex = items.FindIndex(item => Equals(ItemReflection.GetValue(item, ValueField), (object)Value));

		builder.OpenElement(0, "select");
		builder.AddAttribute(1, "class", CssClass.Join("k-dropdownlist", Class));
		builder.AddAttribute(2, "disabled", !Enabled);
		// Options are addressed by index, so null values and any TValue type work.
		builder.AddAttribute(3, "value", selectedIndex >= 0 ? selectedIndex.ToString() : string.Empty);
		builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSelectChangedAsync));
		for (var i = 0; i < items.Count; i++)
		{
			builder.OpenElement(5, "option");
			builder.AddAttribute(6, "value", i.ToString());
			builder.AddContent(7, ItemReflection.GetText(items[i], TextField));
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.AddContent(8, DropDownListSettings);
	}
}

/// <summary>Popup size settings of TelerikDropDownList; a native select has no popup, so it renders nothing.</summary>
public class DropDownListPopupSettings : ComponentBase
{
	[Parameter] public string Width { get; set; }
	[Parameter] public string Height { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}
