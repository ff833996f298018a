// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// Paging/sorting request that TelerikGrid hands to OnRead; plain POCOs because the app
// serializes them with Newtonsoft.Json and sends them to the server.

using System.ComponentModel;

namespace Telerik.DataSource;

/// <summary>What the grid asks for: 1-based page, page size and the active sorts.</summary>
public class DataSourceRequest
{
	public int Page { get; set; } = 1;

	public int PageSize { get; set; }

	public List<SortDescriptor> Sorts { get; set; } = new();
}

/// <summary>One sorted column: the item property name and its direction.</summary>
public class SortDescriptor
{
	public string Member { get; set; }

	public ListSortDirection SortDirection { get; set; }
}
