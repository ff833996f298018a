/*
 * Tracks which width band the browser is in. One MediaQuery is rendered per entry of Queries, and
 * its match state is read from and written to a single shared ActiveMediaSizes object. That object
 * is cascaded to ChildContent.
 */
using BlazorPro.BlazorSize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Lorlaren.SharedUI.Blazor.Models;
using Size = Lorlaren.SharedUI.Blazor.Models.ActiveMediaSizes.Size;

namespace Lorlaren.SharedUI.Blazor.Components;

/// <summary>
/// Cascades, under the name "ActiveMediaSizes", which of the Bootstrap width bands the window is in,
/// kept up to date from one media query per band.
/// </summary>
public class MediaSizes : ComponentBase
{
	private static readonly (Size Size, string Media)[] Queries =
	{
		(Size.XS, "(max-width: 575.98px)"),
		(Size.SM, "(min-width: 576px) and (max-width: 767.98px)"),
		(Size.MD, "(min-width: 768px) and (max-width: 991.98px)"),
		(Size.LG, "(min-width: 992px) and (max-width: 1199.98px)"),
		(Size.XL, "(min-width: 1200px)")
	};

	[Parameter]
	public RenderFragment ChildContent { get; set; }

	private readonly ActiveMediaSizes _activeMediaSizes = new();

	/// <summary>
	/// Any Size not listed, XL included, falls to the last arm.
	/// </summary>
	private bool IsActive(Size size) => size switch
	{
		Size.XS => _activeMediaSizes.IsXS,
		Size.SM => _activeMediaSizes.IsSM,
		Size.MD => _activeMediaSizes.IsMD,
		Size.LG => _activeMediaSizes.IsLG,
		_ => _activeMediaSizes.IsXL
	};

	private void SetActive(Size size, bool matches)
	{
		switch (size)
		{
			case Size.XS: _activeMediaSizes.IsXS = matches; break;
			case Size.SM: _activeMediaSizes.IsSM = matches; break;
			case Size.MD: _activeMediaSizes.IsMD = matches; break;
			case Size.LG: _activeMediaSizes.IsLG = matches; break;
			default: _activeMediaSizes.IsXL = matches; break;
		}
		// Current moves only when a band starts matching, never when one stops. Example: widening
		// from 800px to 1000px clears IsMD, sets IsLG and makes Current LG, whichever callback
		// comes first.
		if (matches)
		{
			_activeMediaSizes.Current = size;
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Each MediaQuery reuses sequence numbers 0–3; the loop always runs over the same five
		// entries, so the diff matches them by position.
		foreach (var query in Queries)
		{
			builder.OpenComponent<MediaQuery>(0);
			builder.AddAttribute(1, "Media", query.Media);
			builder.AddAttribute(2, "Matches", IsActive(query.Size));
			builder.AddAttribute(3, "MatchesChanged", EventCallback.Factory.Create<bool>(this, matches => SetActive(query.Size, matches)));
			builder.CloseComponent();
		}

		global::__Blazor.Lorlaren.SharedUI.Blazor.Components.MediaSizes.TypeInference.CreateCascadingValue_0(builder, 4, 5, _activeMediaSizes, 6, nameof(ActiveMediaSizes), 7, ChildContent);
	}
}
