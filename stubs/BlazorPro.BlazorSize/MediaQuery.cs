// Stand-in for BlazorPro.BlazorSize (not served here): media queries on window.matchMedia, listened to
// through MediaQueryList, with Matches kept up to date as the window changes.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace BlazorPro.BlazorSize
{
	/// <summary>Holds the page's media queries; MediaQuery components must stand inside it.</summary>
	public class MediaQueryList : ComponentBase
	{
		[Inject]
		private IJSRuntime JS { get; set; }

		[Parameter]
		public RenderFragment ChildContent { get; set; }

		private Task<IJSObjectReference> _module;

		/// <summary>Starts listening to the query's changes and returns whether it matches now.</summary>
		internal async Task<bool> ListenAsync(MediaQuery query)
		{
			_module ??= JS.InvokeAsync<IJSObjectReference>("import", "./_content/BlazorPro.BlazorSize/blazorSize.js").AsTask();
			return await (await _module).InvokeAsync<bool>("listen", query.Reference, query.Media);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<CascadingValue<MediaQueryList>>(0);
			builder.AddAttribute(1, "Value", this);
			builder.AddAttribute(2, "IsFixed", true);
			builder.AddAttribute(3, "ChildContent", ChildContent);
			builder.CloseComponent();
		}
	}

	/// <summary>Renders nothing; Matches tells whether the CSS media query Media applies.</summary>
	public class MediaQuery : ComponentBase, IDisposable
	{
		[CascadingParameter]
		private MediaQueryList List { get; set; }

		[Parameter]
		public string Media { get; set; }

		[Parameter]
		public bool Matches { get; set; }

		[Parameter]
		public EventCallback<bool> MatchesChanged { get; set; }

		internal DotNetObjectReference<MediaQuery> Reference { get; private set; }

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				Reference = DotNetObjectReference.Create(this);
				await OnMediaChanged(await List.ListenAsync(this));
			}
		}

		[JSInvokable]
		public async Task OnMediaChanged(bool matches)
		{
			if (matches != Matches)
			{
				Matches = matches;
				await MatchesChanged.InvokeAsync(matches);
			}
		}

		public void Dispose() => Reference?.Dispose();
	}

	/// <summary>Registered by the shared UI; none of its code listens to resizes through it.</summary>
	public class ResizeListener
	{
	}

	public static class MediaQueryServiceExtensions
	{
		/// <summary>The stand-in's media queries need no service of their own.</summary>
		public static IServiceCollection AddMediaQueryService(this IServiceCollection services) => services;
	}
}
