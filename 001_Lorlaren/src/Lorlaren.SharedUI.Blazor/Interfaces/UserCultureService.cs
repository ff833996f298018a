/*
 * Chooses the app's culture from a fixed list of supported cultures and stores the choice through
 * browser-side Lorlaren.userCulture functions. InitializeCulture first tries the stored culture
 * through GetCulture. If that fails, it falls back to GetDefault, which maps the browser's default
 * to a supported culture, then to the given default or English. The chosen culture becomes the
 * default culture for all threads and is written back with SetCulture. AddUserCultureService
 * registers this service as a singleton, together with an HttpClient and JSON resource files
 * fetched by relative, versioned URLs.
 */
#nullable enable
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SoloX.BlazorJsonLocalization.WebAssembly;
using Microsoft.Extensions.Localization;
using System.Net.Http;

namespace Lorlaren.SharedUI.Blazor.Interfaces
{
    public class UserCultureService : IUserCultureService
    {
        private readonly IJSRuntime _js;
        public ICollection<CultureInfo> Cultures { get; }
        public UserCultureService(ICollection<CultureInfo> cultures, IJSRuntime js)
        {
            Cultures = cultures;
            _js = js;
        }

        public async Task SetCulture(string cultureId)
        {
            // Matches by two-letter language or by a supported culture's full name, such as "fr-CA",
            // case-insensitive; unknown codes are ignored and nothing is stored.
            var culture = Cultures.FirstOrDefault(x => x.TwoLetterISOLanguageName.Equals(cultureId, StringComparison.OrdinalIgnoreCase) || x.Name.Equals(cultureId, StringComparison.OrdinalIgnoreCase));
            if (culture != null)
            {
                await _js.InvokeVoidAsync("Lorlaren.userCulture.set", culture.TwoLetterISOLanguageName);
            }
        }
        /// <summary>
        /// Accepts a stored code only when its language matches a supported culture's language. It
        /// returns the stored culture itself, not the matching entry. A missing code, an
        /// unsupported language, a code CultureInfo rejects or a failed JS call all give null.
        /// </summary>
        public async Task<CultureInfo?> GetCulture()
        {
            try
            {
                var cultureCode = await _js.InvokeAsync<string?>("Lorlaren.userCulture.get", Array.Empty<object>());
                if (cultureCode != null)
                {
                    var culture = new CultureInfo(cultureCode);
                    if (Cultures.Any(x => x.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName))
                    {
                        return culture;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task InitializeCulture(CultureInfo? defaultCulture)
        {
            // The ?? operator short-circuits, so the browser default is only asked for when
            // nothing usable was stored.
            var culture = await GetCulture() ?? await GetDefault(defaultCulture);

            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            // SetCulture stores only the two-letter language, so fr-CA is persisted as fr.
            await SetCulture(culture.Name);
        }

        /// <summary>
        /// Reads the process-wide UI culture that InitializeCulture sets; before that call it can
        /// be null despite the !.
        /// </summary>
        public CultureInfo Current => CultureInfo.DefaultThreadCurrentUICulture!;

        /// <summary>
        /// An exact name match wins, then the first supported culture with the same language, then
        /// the fallback. For example, with Cultures {en, fr} and a browser default of fr-CA,
        /// nothing matches by name, so fr is returned. A null code reaches the CultureInfo
        /// constructor, which throws.
        /// </summary>
        public async Task<CultureInfo> GetDefault(CultureInfo? defaultCulture)
        {
            var cultureCode = await _js.InvokeAsync<string?>("Lorlaren.userCulture.getDefault", Array.Empty<object>());
            var culture = new CultureInfo(cultureCode!);
            if (Cultures.Any(x => x.Name == culture.Name))
            {
                return culture;
            }
            if (Cultures.Any(x => x.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName))
            {
                return Cultures.First(x => x.TwoLetterISOLanguageName == culture.TwoLetterISOLanguageName);
            }
            return defaultCulture ?? new CultureInfo("en");
        }
    }

    public static class UserCultureServiceExtensions
    {
        public static void AddUserCultureService(this WebAssemblyHostBuilder builder, Assembly assembly, ICollection<CultureInfo> cultures, string appVersion)
        {
            // The base address is the app's host base, so the relative JSON URLs resolve against
            // it.
            builder.Services.AddScoped<HttpClient>(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
            builder.Services.AddLocalization();
            builder.Services.AddSingleton<IUserCultureService>(sp => new UserCultureService(cultures, sp.GetRequiredService<IJSRuntime>()));
            builder.Services.AddWebAssemblyJsonLocalization(e => e.UseHttpHostedJson(options =>
            {
                options.ApplicationAssembly = assembly;
                options.ResourcesPath = "resources";
                // Adds the culture name only when one is given and always appends the app version
                // as a query string. For example, basePath "Strings", culture "fr" and version "3"
                // give "Strings.fr.json?v=3"; with no culture the result is "Strings.json?v=3".
                options.NamingPolicy = (basePath, cultureName) =>
                {
                    return string.IsNullOrEmpty(cultureName) ?
                        new Uri(basePath + ".json?v=" + appVersion, UriKind.Relative) :
                        new Uri($"{basePath}.{cultureName}.json?v={appVersion}", UriKind.Relative);
                };
            }));
        }
    }
}
