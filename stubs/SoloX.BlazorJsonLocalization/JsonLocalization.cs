// Stand-in for SoloX.BlazorJsonLocalization and SoloX.BlazorJsonLocalization.WebAssembly (not served here):
// string localizers whose texts are flat JSON files fetched over HTTP from the app's host.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Http.Json;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace SoloX.BlazorJsonLocalization
{
	public static class StringLocalizerExtensions
	{
		/// <summary>
		/// Loads the texts of the current UI culture; with loadParentCulture, those of its parent cultures
		/// too, used for the keys the culture's own file lacks.
		/// </summary>
		public static Task LoadAsync(this IStringLocalizer localizer, bool loadParentCulture = false)
			=> localizer is IJsonStringLocalizer json ? json.LoadAsync(loadParentCulture) : Task.CompletedTask;
	}

	internal interface IJsonStringLocalizer
	{
		Task LoadAsync(bool loadParentCulture);
	}
}

namespace SoloX.BlazorJsonLocalization.WebAssembly
{
	public class HttpHostedJsonLocalizationOptions
	{
		public Assembly ApplicationAssembly { get; set; }
		public string ResourcesPath { get; set; } = "Resources";
		/// <summary>Gives the file URL from the base path and the culture name (empty for the invariant culture).</summary>
		public Func<string, string, Uri> NamingPolicy { get; set; }
	}

	public class JsonLocalizationOptionsBuilder
	{
		internal HttpHostedJsonLocalizationOptions Options { get; } = new();

		public JsonLocalizationOptionsBuilder UseHttpHostedJson(Action<HttpHostedJsonLocalizationOptions> configure)
		{
			configure(Options);
			return this;
		}
	}

	public static class JsonLocalizationServiceCollectionExtensions
	{
		public static IServiceCollection AddWebAssemblyJsonLocalization(this IServiceCollection services, Action<JsonLocalizationOptionsBuilder> configure)
		{
			var builder = new JsonLocalizationOptionsBuilder();
			configure(builder);
			services.AddSingleton(builder.Options);
			services.AddSingleton<JsonTextCache>();
			services.AddTransient(typeof(IStringLocalizer<>), typeof(JsonStringLocalizer<>));
			return services;
		}
	}

	/// <summary>
	/// Texts by file URL, each file fetched once and shared by every localizer of the same type; a
	/// missing (or non-JSON) file counts as empty.
	/// </summary>
	internal class JsonTextCache
	{
		private readonly ConcurrentDictionary<Uri, Task<Dictionary<string, string>>> _files = new();

		public Task<Dictionary<string, string>> LoadAsync(Uri url, HttpClient http)
			=> _files.GetOrAdd(url, async u =>
			{
				using var response = await http.GetAsync(u);
				return response.IsSuccessStatusCode && response.Content.Headers.ContentType?.MediaType == "application/json"
					? await response.Content.ReadFromJsonAsync<Dictionary<string, string>>() ?? new()
					: new();
			});

		public Dictionary<string, string> GetLoaded(Uri url)
			=> _files.TryGetValue(url, out var texts) && texts.IsCompletedSuccessfully ? texts.Result : null;
	}

	internal class JsonStringLocalizer<T> : IStringLocalizer<T>, SoloX.BlazorJsonLocalization.IJsonStringLocalizer
	{
		private readonly HttpHostedJsonLocalizationOptions _options;
		private readonly JsonTextCache _cache;
		private readonly HttpClient _http;

		public JsonStringLocalizer(HttpHostedJsonLocalizationOptions options, JsonTextCache cache, HttpClient http)
		{
			_options = options;
			_cache = cache;
			_http = http;
		}

		/// <summary>
		/// A component library's files come from its _content/&lt;assembly&gt;/ folder, the application's
		/// from the resources path itself.
		/// </summary>
		private string BasePath
		{
			get
			{
				var assembly = typeof(T).Assembly;
				var path = $"{_options.ResourcesPath}/{typeof(T).Name}";
				return assembly == _options.ApplicationAssembly ? path : $"_content/{assembly.GetName().Name}/{path}";
			}
		}

		/// <summary>The current UI culture's file first, then, with parents, those of its parent cultures.</summary>
		private IEnumerable<Uri> GetUrls(bool withParents)
		{
			for (var culture = CultureInfo.CurrentUICulture; ; culture = culture.Parent)
			{
				yield return _options.NamingPolicy?.Invoke(BasePath, culture.Name)
					?? new Uri(string.IsNullOrEmpty(culture.Name) ? $"{BasePath}.json" : $"{BasePath}.{culture.Name}.json", UriKind.Relative);
				if (!withParents || culture.Equals(CultureInfo.InvariantCulture))
					yield break;
			}
		}

		private IEnumerable<Dictionary<string, string>> LoadedTexts => GetUrls(true).Select(_cache.GetLoaded).Where(x => x != null);

		public Task LoadAsync(bool loadParentCulture)
			=> Task.WhenAll(GetUrls(loadParentCulture).Select(x => _cache.LoadAsync(x, _http)));

		public LocalizedString this[string name]
		{
			get
			{
				foreach (var texts in LoadedTexts)
				{
					if (texts.TryGetValue(name, out var value))
						return new LocalizedString(name, value, false, BasePath);
				}
				return new LocalizedString(name, name, true, BasePath);
			}
		}

		public LocalizedString this[string name, params object[] arguments]
		{
			get
			{
				var text = this[name];
				return new LocalizedString(name, string.Format(text.Value, arguments), text.ResourceNotFound, text.SearchedLocation);
			}
		}

		public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
			=> (includeParentCultures ? LoadedTexts : LoadedTexts.Take(1)).SelectMany(x => x.Keys).Distinct().Select(x => this[x]);
	}
}
