// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// A server-data grid: it asks OnRead for one page of rows (on start, Rebind, sorting and paging)
// and renders them in a <table> with the GridColumn definitions, sortable headers and a pager.

using System.Collections;
using System.ComponentModel;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.DataSource;

namespace Telerik.Blazor.Components;

/// <summary>Passed to TelerikGrid.OnRead: the handler reads Request and fills Data and Total.</summary>
public class GridReadEventArgs
{
	public DataSourceRequest Request { get; set; } = new();

	/// <summary>Rows of the requested page.</summary>
	public IEnumerable Data { get; set; }

	/// <summary>Row count over all pages, used by the pager.</summary>
	public int Total { get; set; }
}

// Lets GridColumn (not generic) register with the generic grid through a cascading value.
internal interface IGridColumnHost
{
	void AddColumn(GridColumn column);
	void RemoveColumn(GridColumn column);
	void ColumnChanged();
}

public class TelerikGrid<TItem> : ComponentBase, IGridColumnHost
{
	[Parameter] public EventCallback<GridReadEventArgs> OnRead { get; set; }
	[Parameter] public bool Pageable { get; set; }
	[Parameter] public int PageSize { get; set; } = 10;
	[Parameter] public bool Sortable { get; set; }
	/// <summary>Accepted for compatibility; this stand-in never shows its own loader.</summary>
	[Parameter] public bool EnableLoaderContainer { get; set; }
	/// <summary>Accepted for compatibility; this stand-in has no filtering.</summary>
	[Parameter] public GridFilterMode FilterMode { get; set; }
	[Parameter] public string Class { get; set; }
	[Parameter] public RenderFragment GridColumns { get; set; }
	[Parameter] public RenderFragment NoDataTemplate { get; set; }

	private readonly List<GridColumn> _columns = new();
	private List<object> _rows = new();
	private int _total;
	private int _page = 1;
	private SortDescriptor _sort;
	private int _readVersion;
	private bool _initialized;

	private int PageCount => Math.Max(1, (int)Math.Ceiling(_total / (double)Math.Max(1, PageSize)));

	protected override async Task OnInitializedAsync()
	{
		_initialized = true;
		await ReadAsync();
	}

	/// <summary>Reads the current page again through OnRead; does nothing while the grid is not rendered.</summary>
	public void Rebind()
	{
		if (_initialized)
		{
			_ = InvokeAsync(ReadAsync);
		}
	}

	private async Task ReadAsync()
	{
		var version = ++_readVersion;
		var args = new GridReadEventArgs();
		args.Request.Page = _page;
		args.Request.PageSize = PageSize;
		if (_sort != null)
		{
			args.Request.Sorts.Add(new SortDescriptor { Member = _sort.Member, SortDirection = _sort.SortDirection });
		}

		await OnRead.InvokeAsync(args);

		// A slower, older read must not overwrite the result of a newer one.
		if (version != _readVersion)
		{
			return;
		}

		_rows = args.Data?.Cast<object>().ToList() ?? new List<object>();
		_total = args.Total;
		// A read after the filters changed may leave the page past the last one: show the last page instead.
		if (_page > PageCount)
		{
			_page = PageCount;
			await ReadAsync();
			return;
		}
		StateHasChanged();
	}

	private Task SortAsync(GridColumn column)
	{
		// Cycles ascending -> descending -> none; sorting another column starts over at ascending.
		if (_sort == null || _sort.Member != column.Field)
		{
			_sort = new SortDescriptor { Member = column.Field, SortDirection = ListSortDirection.Ascending };
		}
		else if (_sort.SortDirection == ListSortDirection.Ascending)
		{
			_sort.SortDirection = ListSortDirection.Descending;
		}
		else
		{
			_sort = null;
		}

		_page = 1;
		return ReadAsync();
	}

	private Task GoToPageAsync(int page)
	{
		_page = Math.Clamp(page, 1, PageCount);
		return ReadAsync();
	}

	void IGridColumnHost.AddColumn(GridColumn column) => _columns.Add(column);

	void IGridColumnHost.RemoveColumn(GridColumn column)
	{
		if (_columns.Remove(column))
		{
			StateHasChanged();
		}
	}

	void IGridColumnHost.ColumnChanged() => StateHasChanged();

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		var columns = _columns.Where(c => c.Visible).ToList();

		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", CssClass.Join("k-grid", Class));
		builder.OpenComponent<CascadingValue<IGridColumnHost>>(2);
		builder.AddAttribute(3, "Value", (IGridColumnHost)this);
		builder.AddAttribute(4, "IsFixed", true);
		builder.AddAttribute(5, "ChildContent", GridColumns);
		builder.CloseComponent();
		builder.OpenElement(6, "table");
		builder.AddAttribute(7, "class", "k-grid-table");
		builder.OpenElement(8, "thead");
		builder.OpenElement(9, "tr");
		foreach (var column in columns)
		{
			var sortable = Sortable && column.Sortable && !string.IsNullOrEmpty(column.Field);
			var direction = _sort != null && _sort.Member == column.Field ? _sort.SortDirection : (ListSortDirection?)null;
			builder.OpenElement(10, "th");
			builder.AddAttribute(11, "class", CssClass.Join("k-header", sortable ? "k-sortable" : null));
			builder.AddAttribute(12, "style", string.IsNullOrEmpty(column.Width) ? null : "width:" + column.Width);
			if (sortable)
			{
				builder.AddAttribute(13, "onclick", EventCallback.Factory.Create(this, () => SortAsync(column)));
			}
			builder.OpenElement(15, "span");
			builder.AddAttribute(16, "class", "k-column-title");
			builder.AddContent(17, column.Title);
			builder.CloseElement();
			if (direction != null)
			{
				builder.OpenElement(18, "span");
				builder.AddAttribute(19, "class", direction == ListSortDirection.Ascending ? "k-sort-icon k-sort-asc" : "k-sort-icon k-sort-desc");
				builder.AddContent(20, direction == ListSortDirection.Ascending ? "▲" : "▼");
				builder.CloseElement();
			}
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();
		builder.OpenElement(21, "tbody");
		if (_rows.Count == 0)
		{
			builder.OpenElement(22, "tr");
			builder.AddAttribute(23, "class", "k-grid-norecords");
			builder.OpenElement(24, "td");
			builder.AddAttribute(25, "colspan", Math.Max(1, columns.Count));
			builder.AddContent(26, NoDataTemplate);
			builder.CloseElement();
			builder.CloseElement();
		}
		for (var i = 0; i < _rows.Count; i++)
		{
			var row = _rows[i];
			builder.OpenElement(27, "tr");
			builder.AddAttribute(28, "class", i % 2 == 1 ? "k-master-row k-alt" : "k-master-row");
			foreach (var column in columns)
			{
				builder.OpenElement(29, "td");
				if (column.Template != null)
				{
					builder.AddContent(30, column.Template(row));
				}
				else
				{
					builder.AddContent(31, FormatCell(row, column));
				}
				builder.CloseElement();
			}
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();
		if (Pageable)
		{
			BuildPager(builder);
		}

		builder.CloseElement();
	}

	// A null value formats as an empty string.
	private static string FormatCell(object row, GridColumn column) =>
		string.Format(CultureInfo.CurrentCulture, string.IsNullOrEmpty(column.DisplayFormat) ? "{0}" : column.DisplayFormat, ItemReflection.GetValue(row, column.Field));

	private void BuildPager(RenderTreeBuilder builder)
	{
		builder.OpenRegion(40);
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "k-pager");
		BuildPagerButton(builder, 2, "k-pager-nav k-pager-prev", "‹", _page - 1);
		builder.OpenElement(3, "span");
		builder.AddAttribute(4, "class", "k-pager-info");
		builder.AddContent(5, $"{_page} / {PageCount}");
		builder.CloseElement();
		BuildPagerButton(builder, 6, "k-pager-nav k-pager-next", "›", _page + 1);
		builder.CloseElement();
		builder.CloseRegion();
	}

	private void BuildPagerButton(RenderTreeBuilder builder, int sequence, string cssClass, string text, int page)
	{
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "button");
		builder.AddAttribute(1, "type", "button");
		builder.AddAttribute(2, "class", cssClass);
		builder.AddAttribute(3, "disabled", page < 1 || page > PageCount);
		builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () => GoToPageAsync(page)));
		builder.AddContent(5, text);
		builder.CloseElement();
		builder.CloseRegion();
	}
}

/// <summary>
/// One grid column. It renders nothing itself; it registers with the grid and asks it to render
/// again only when a displayed setting really changed (RenderFragment parameters always count as
/// changed, so re-rendering on every parameter set would loop).
/// </summary>
public class GridColumn : ComponentBase, IDisposable
{
	[CascadingParameter] private IGridColumnHost Grid { get; set; }
	/// <summary>Name of the item property shown (and sorted on) in this column.</summary>
	[Parameter] public string Field { get; set; }
	[Parameter] public string Title { get; set; }
	/// <summary>Accepted for compatibility; values are formatted from their runtime type.</summary>
	[Parameter] public Type FieldType { get; set; }
	/// <summary>A composite format such as "{0:yyyy-MM-dd HH:mm}".</summary>
	[Parameter] public string DisplayFormat { get; set; }
	[Parameter] public bool Sortable { get; set; } = true;
	[Parameter] public string Width { get; set; }
	[Parameter] public bool Visible { get; set; } = true;
	/// <summary>Accepted for compatibility; the grid does no editing.</summary>
	[Parameter] public bool Editable { get; set; } = true;
	/// <summary>Cell content; receives the row item.</summary>
	[Parameter] public RenderFragment<object> Template { get; set; }

	private bool _registered;
	private string _shownState;

	protected override void OnParametersSet()
	{
		var state = string.Join("\u001f", Field, Title, DisplayFormat, Width, Visible, Sortable, Template != null);
		if (!_registered)
		{
			_registered = true;
			Grid?.AddColumn(this);
		}
		else if (state == _shownState)
		{
			return;
		}

		_shownState = state;
		Grid?.ColumnChanged();
	}

	protected override bool ShouldRender() => false;

	protected override void BuildRenderTree(RenderTreeBuilder builder) { }

	public void Dispose() => Grid?.RemoveColumn(this);
}
