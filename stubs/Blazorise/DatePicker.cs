// Stand-in for Blazorise (served, but a company needs a paid licence): a DatePicker that is a plain HTML
// date input, and the service registrations Program.Main calls.
using System.Globalization;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise
{
	public class BlazoriseOptions
	{
		/// <summary>When true, a date is taken as soon as it is typed, else when the input loses focus.</summary>
		public bool Immediate { get; set; }
	}

	public class DatePicker<TValue> : ComponentBase
	{
		[Inject]
		private BlazoriseOptions Options { get; set; }

		[Parameter]
		public TValue Date { get; set; }

		[Parameter]
		public EventCallback<TValue> DateChanged { get; set; }

		[Parameter]
		public string Class { get; set; }

		/// <summary>The browser's date input shows the date its own way; the value is always yyyy-MM-dd.</summary>
		[Parameter]
		public string DisplayFormat { get; set; }

		[Parameter]
		public string Placeholder { get; set; }

		[Parameter]
		public bool Disabled { get; set; }

		private async Task OnValueChanged(ChangeEventArgs e)
		{
			var text = e.Value as string;
			object date = DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : null;
			await DateChanged.InvokeAsync((TValue)date);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "input");
			builder.AddAttribute(1, "type", "date");
			builder.AddAttribute(2, "class", Class);
			builder.AddAttribute(3, "placeholder", Placeholder);
			builder.AddAttribute(4, "disabled", Disabled);
			builder.AddAttribute(5, "value", (Date as DateTime?)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "");
			builder.AddAttribute(6, Options.Immediate ? "oninput" : "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnValueChanged));
			builder.CloseElement();
		}
	}
}

namespace Blazorise.Bootstrap
{
	public static class BootstrapServiceCollectionExtensions
	{
		/// <summary>The stand-in's inputs take the page's own Bootstrap-like classes; nothing to register.</summary>
		public static Microsoft.Extensions.DependencyInjection.IServiceCollection AddBootstrapProviders(this Microsoft.Extensions.DependencyInjection.IServiceCollection services) => services;
	}
}

namespace Blazorise.Icons.FontAwesome
{
	public static class FontAwesomeServiceCollectionExtensions
	{
		/// <summary>Icons are CSS classes on the page; nothing to register.</summary>
		public static Microsoft.Extensions.DependencyInjection.IServiceCollection AddFontAwesomeIcons(this Microsoft.Extensions.DependencyInjection.IServiceCollection services) => services;
	}
}

namespace Microsoft.Extensions.DependencyInjection
{
	public static class BlazoriseServiceCollectionExtensions
	{
		public static IServiceCollection AddBlazorise(this IServiceCollection services, Action<BlazoriseOptions> configure)
		{
			var options = new BlazoriseOptions();
			configure(options);
			return services.AddSingleton(options);
		}
	}
}
