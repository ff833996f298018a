// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// Enums the callers pass to the components; only the members they use.

namespace Telerik.Blazor
{
	/// <summary>Layout of a TelerikMenu; turned into a k-menu-horizontal/k-menu-vertical CSS class.</summary>
	public enum MenuOrientation
	{
		Horizontal,
		Vertical
	}

	/// <summary>Filter mode of a TelerikGrid; this stand-in has no filtering, so only None exists.</summary>
	public enum GridFilterMode
	{
		None
	}
}

namespace Telerik.Blazor.Components
{
	/// <summary>Look of a TelerikLoader; turned into a k-loader-{type} CSS class.</summary>
	public enum LoaderType
	{
		InfiniteSpinner
	}
}
