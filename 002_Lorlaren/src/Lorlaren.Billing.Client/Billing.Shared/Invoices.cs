using Lorlaren.Billing.Client.Api;
using Lorlaren.Billing.Shared.Invoices.Information;
using Telerik.DataSource;

namespace Lorlaren.Billing.Shared.Invoices
{
    /// <summary>
    /// Which dates a period sets: see Invoices.OnChangeComboPeriodValueHandler.
    /// </summary>
    public enum InvoicePeriod
    {
        CurrentMonth,
        CurrentYear,
        PreviousMonth,
        Custom
    }

    /// <summary>
    /// The filters of the Invoices page; a null value doesn't filter.
    /// </summary>
    public class InvoiceFilters
    {
        public InvoicePeriod? Period { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Account { get; set; }
        public int? ClientGroupId { get; set; }
        public string GeneralSearch { get; set; }
    }

    /// <summary>
    /// One page of the invoices matching the filters, sorted and paged as the grid asks.
    /// </summary>
    public class SearchInvoiceQuery
    {
        public DataSourceRequest GridRequest { get; set; }
        public string GeneralSearch { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string AccountingId { get; set; }
        public int? ClientGroupId { get; set; }
    }

    public class SearchInvoiceQueryResponse
    {
        public PagedListOfInvoiceInformation InvoiceInformation { get; set; }
    }

    /// <summary>
    /// The accounts of a client group, or of every group the user may see when none is given.
    /// </summary>
    public class SearchClientAccountQuery
    {
        public int? ClientGroupId { get; set; }
    }

    public class SearchClientAccountQueryResponse
    {
        public ICollection<string> AccountingIds { get; set; } = new List<string>();
    }

    public class SearchClientGroupsQuery
    {
    }

    public class SearchClientGroupsQueryResponse
    {
        public ICollection<ClientGroup> ClientsGroups { get; set; } = new List<ClientGroup>();
    }

    public class ClientGroup
    {
        public int GroupId { get; set; }
        public string Name { get; set; }
    }
}

namespace Lorlaren.Billing.Shared.Invoices.Information
{
    /// <summary>
    /// One row of the invoices grid.
    /// </summary>
    public class InvoiceInformation
    {
        public string InvoiceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string Account { get; set; }
        public string CaseNumber { get; set; }
        public string PractitionerName { get; set; }
        public string CaseIdentifier { get; set; }
    }
}
