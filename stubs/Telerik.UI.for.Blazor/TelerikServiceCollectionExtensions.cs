// Stand-in for Telerik UI for Blazor (a paid package that can't be had here).
// AddTelerikBlazor() registration hook; the stand-in components need no services, so it only
// returns the collection.

namespace Microsoft.Extensions.DependencyInjection;

public static class TelerikServiceCollectionExtensions
{
	public static IServiceCollection AddTelerikBlazor(this IServiceCollection services) => services;
}
