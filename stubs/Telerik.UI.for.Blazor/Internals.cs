// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// Internal helpers: reading item properties by name (TextField, ValueField, Field, "Items", ...;
// a missing property reads as null) and joining CSS class names.

using System.Collections;
using System.Reflection;

namespace Telerik.Blazor.Components;

internal static class ItemReflection
{
	public static object GetValue(object item, string propertyName)
	{
		if (item == null || string.IsNullOrEmpty(propertyName))
		{
			return null;
		}

		var property = item.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
		return property?.GetValue(item);
	}

	public static string GetText(object item, string propertyName) => GetValue(item, propertyName)?.ToString() ?? string.Empty;

	public static bool GetFlag(object item, string propertyName) => GetValue(item, propertyName) is true;

	public static List<TItem> GetChildren<TItem>(object item, string propertyName)
	{
		return GetValue(item, propertyName) is IEnumerable children and not string
			? children.OfType<TItem>().ToList()
			: new List<TItem>();
	}
}

internal static class CssClass
{
	public static string Join(params string[] classes) => string.Join(" ", classes.Where(c => !string.IsNullOrWhiteSpace(c)));
}
