// Stand-in for the portal's invoice server: the data model read from the data file and the invoice API
// (settings, heartbeat, access check, client groups, accounts, search, PDF and ZIP downloads).
using System.IO.Compression;

namespace Lorlaren.Billing.Server;

public record ClientGroup(int GroupId, string Name, List<string> Accounts);
public record User(string Username, string Password, string? FirstName, string? LastName, string? Email,
                   List<string>? Roles, int? GroupId, bool Access = true);
public record Invoice(string InvoiceNumber, DateTime InvoiceDate, string Account, string CaseNumber,
                      string PractitionerName, string CaseIdentifier);
public record BillingData(List<ClientGroup> ClientGroups, List<User> Users, List<Invoice> Invoices);

public record AccountsRequest(int? ClientGroupId);
public record GridSort(string? Member, int SortDirection);
public record GridRequest(int Page, int PageSize, List<GridSort>? Sorts);
// Body of both the search (with gridRequest) and the ZIP download (without it).
public record InvoiceQuery(GridRequest? GridRequest, string? GeneralSearch, DateTimeOffset? StartDate,
                           DateTimeOffset? EndDate, string? AccountingId, int? ClientGroupId);

public static class InvoiceApi
{
    public const string AllClientsRole = "BillingPortal.Invoices.AccessAllClientsAndGroups";

    public static void MapInvoiceApi(this WebApplication app, BillingData data, string version)
    {
        // The caller was put there by the bearer-token middleware in Program.cs.
        static User Caller(HttpContext ctx) => (User)ctx.Items[typeof(User)]!;
        static bool SeesAll(User u) => u.Roles?.Contains(AllClientsRole) == true;
        ClientGroup? Group(int? id) => data.ClientGroups.FirstOrDefault(g => g.GroupId == id);

        // Invoices the user may see: all for all-clients users, otherwise those of the user's own group.
        IEnumerable<Invoice> Visible(User u) =>
            SeesAll(u) ? data.Invoices : data.Invoices.Where(i => Group(u.GroupId)?.Accounts.Contains(i.Account) == true);

        IEnumerable<Invoice> Filter(User u, InvoiceQuery? q)
        {
            var result = Visible(u);
            if (q is null) return result;
            if (q.ClientGroupId is not null)
                result = result.Where(i => Group(q.ClientGroupId)?.Accounts.Contains(i.Account) == true);
            if (!string.IsNullOrEmpty(q.AccountingId))
                result = result.Where(i => i.Account == q.AccountingId);
            // Whole days, inclusive; the date is taken as written, whatever offset came with it.
            if (q.StartDate is { } start)
                result = result.Where(i => i.InvoiceDate.Date >= start.DateTime.Date);
            if (q.EndDate is { } end)
                result = result.Where(i => i.InvoiceDate.Date <= end.DateTime.Date);
            if (!string.IsNullOrEmpty(q.GeneralSearch))
                result = result.Where(i => new[] { i.InvoiceNumber, i.CaseNumber, i.Account, i.PractitionerName, i.CaseIdentifier }
                    .Any(v => v?.Contains(q.GeneralSearch, StringComparison.OrdinalIgnoreCase) == true));
            return result;
        }

        app.MapGet("/api/settings", () => new { version, clientSettings = new { } });
        app.MapGet("/api/settings/version", () => Results.Json(version));
        app.MapGet("/api/heartbeat", () => true);

        app.MapGet("/api/invoices/access", (HttpContext ctx) => Caller(ctx).Access
            ? Results.Json(true)
            : Results.Json(new { message = "Your account has no access to the billing portal." }, statusCode: StatusCodes.Status403Forbidden));

        app.MapPost("/api/invoices/client-groups", (HttpContext ctx) =>
        {
            var user = Caller(ctx);
            var groups = SeesAll(user) ? data.ClientGroups : data.ClientGroups.Where(g => g.GroupId == user.GroupId);
            return new { clientsGroups = groups.Select(g => new { g.GroupId, g.Name }) };
        });

        app.MapPost("/api/invoices/accounts", (HttpContext ctx, AccountsRequest? request) =>
        {
            var user = Caller(ctx);
            IEnumerable<string> accounts = !SeesAll(user) ? Group(user.GroupId)?.Accounts ?? []
                : request?.ClientGroupId is null ? data.ClientGroups.SelectMany(g => g.Accounts).Distinct()
                : Group(request.ClientGroupId)?.Accounts ?? [];
            return new { accountingIds = accounts };
        });

        app.MapPost("/api/invoices/search", (HttpContext ctx, InvoiceQuery? query) =>
        {
            var all = Sort(Filter(Caller(ctx), query), query?.GridRequest?.Sorts?.FirstOrDefault()).ToList();
            var page = Math.Max(1, query?.GridRequest?.Page ?? 1);
            var size = query?.GridRequest?.PageSize ?? 0;
            var items = size > 0 ? all.Skip((page - 1) * size).Take(size).ToList() : all;
            return new { invoiceInformation = new { items, totalItems = all.Count, page } };
        });

        app.MapGet("/api/invoices/{caseNumber}/document", (HttpContext ctx, string caseNumber) =>
            Visible(Caller(ctx)).FirstOrDefault(i => i.CaseNumber == caseNumber) is { } invoice
                ? Results.File(InvoicePdf.Render(invoice), "application/pdf", $"{invoice.InvoiceNumber}.pdf")
                : Results.NotFound());

        app.MapPost("/api/invoices/documents", (HttpContext ctx, InvoiceQuery? query) =>
        {
            using var buffer = new MemoryStream();
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
                foreach (var invoice in Sort(Filter(Caller(ctx), query), null))
                {
                    using var entry = zip.CreateEntry($"{invoice.InvoiceNumber}.pdf").Open();
                    entry.Write(InvoicePdf.Render(invoice));
                }
            return Results.File(buffer.ToArray(), "application/zip", "invoices.zip");
        });
    }

    // Sorts by the PascalCase item property named in the grid sort (0 ascending, 1 descending); default: newest first.
    static IEnumerable<Invoice> Sort(IEnumerable<Invoice> invoices, GridSort? sort)
    {
        Func<Invoice, IComparable>? key = sort?.Member?.ToLowerInvariant() switch
        {
            "invoicenumber" => i => i.InvoiceNumber,
            "invoicedate" => i => i.InvoiceDate,
            "account" => i => i.Account,
            "casenumber" => i => i.CaseNumber,
            "practitionername" => i => i.PractitionerName,
            "caseidentifier" => i => i.CaseIdentifier,
            _ => null,
        };
        if (key is null) return invoices.OrderByDescending(i => i.InvoiceDate);
        return sort!.SortDirection == 1 ? invoices.OrderByDescending(key) : invoices.OrderBy(key);
    }
}
