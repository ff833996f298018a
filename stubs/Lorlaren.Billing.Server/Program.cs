// Stand-in for the portal's invoice server and Keycloak realm: hosts the built Blazor WebAssembly client,
// the invoice API (InvoiceApi.cs) and an OpenID Connect sign-in realm (Realm.cs) on one origin.
using System.Text.Json;
using Lorlaren.Billing.Server;

var builder = WebApplication.CreateBuilder(args);
// Finds the referenced client's static web assets (wwwroot, _framework) from build output in any environment.
builder.WebHost.UseStaticWebAssets();

var config = builder.Configuration;
var version = config["Version"] ?? "1.0.0";
var dataFile = Path.Combine(builder.Environment.ContentRootPath, config["DataFile"] ?? "data.json");
var data = JsonSerializer.Deserialize<BillingData>(File.ReadAllText(dataFile),
               new JsonSerializerOptions(JsonSerializerOptions.Web) { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })
           ?? throw new InvalidOperationException($"Empty data file {dataFile}");
var realm = new Realm(data, TimeSpan.FromSeconds(config.GetValue("TokenLifetimeSeconds", 300)));

var app = builder.Build();
app.Logger.LogInformation("Data file {File}: {Groups} client groups, {Users} users, {Invoices} invoices",
    dataFile, data.ClientGroups.Count, data.Users.Count, data.Invoices.Count);

// The client's index.html, with the version placeholder filled in; never cached so a new version is picked up.
async Task ServeIndex(HttpContext ctx)
{
    var file = app.Environment.WebRootFileProvider.GetFileInfo("index.html");
    if (!file.Exists)
    {
        ctx.Response.StatusCode = StatusCodes.Status404NotFound;
        await ctx.Response.WriteAsync("index.html not found: build the client (Lorlaren.Billing.Client) first.");
        return;
    }
    using var reader = new StreamReader(file.CreateReadStream());
    var html = (await reader.ReadToEndAsync()).Replace("@currentVesion", version);
    ctx.Response.Headers.CacheControl = "no-cache";
    ctx.Response.ContentType = "text/html; charset=utf-8";
    await ctx.Response.WriteAsync(html);
}

// /index.html must not be served raw by the static file middleware below.
app.Use(async (ctx, next) =>
{
    if (HttpMethods.IsGet(ctx.Request.Method) && ctx.Request.Path.Equals("/index.html", StringComparison.OrdinalIgnoreCase))
        await ServeIndex(ctx);
    else
        await next();
});
// Every api/invoices/* and api/heartbeat call needs a live access token of the realm; the caller is kept for the handlers.
app.Use(async (ctx, next) =>
{
    var path = ctx.Request.Path;
    if (path.StartsWithSegments("/api/invoices") || path.StartsWithSegments("/api/heartbeat"))
    {
        if (realm.UserFromBearer(ctx.Request) is not { } user)
        {
            ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        ctx.Items[typeof(User)] = user;
    }
    await next();
});
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

realm.Map(app);
app.MapInvoiceApi(data, version);

// Client-side routes: any other GET path that is not a file gets index.html; unknown api/ and realms/ paths stay 404.
app.MapGet("/{**path:nonfile}", async (HttpContext ctx, string? path) =>
{
    var first = path?.Split('/')[0];
    if (string.Equals(first, "api", StringComparison.OrdinalIgnoreCase) || string.Equals(first, "realms", StringComparison.OrdinalIgnoreCase))
        ctx.Response.StatusCode = StatusCodes.Status404NotFound;
    else
        await ServeIndex(ctx);
});

app.Run();
