/*
 * Registers the shared UI services on a WebAssembly host builder from a single options object.
 * AddSharedUI checks the system service type, then adds a logger provider that handles critical
 * log entries and the system service. It then adds Telerik components, screen size listeners, the
 * reauthentication watcher, language names and JS interop, and finally the culture and
 * localization setup. SharedUIOptions carries the assembly, cultures, system service type and app
 * version that this setup needs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BlazorPro.BlazorSize;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Lorlaren.SharedUI.Blazor.Interfaces;
using Lorlaren.SharedUI.Blazor.Services;
using SoloX.BlazorJsonLocalization.WebAssembly;

namespace Lorlaren.SharedUI.Blazor
{
    public static class SharedUIExtensions
    {
        public static void AddSharedUI(this WebAssemblyHostBuilder builder, SharedUIOptions options)
        {
            // Checked up front, so a wrong type fails at startup with an ArgumentException rather
            // than when ISystemService is first resolved.
            if (!typeof(ISystemService).IsAssignableFrom(options.SystemServiceType))
            {
                throw new ArgumentException("SystemServiceType must implement ISystemService", nameof(options));
            }
            builder.Logging.Services.AddSingleton<ILoggerProvider, UnhandledExceptionProvider>();
            builder.Services.AddSingleton(typeof(ISystemService), options.SystemServiceType);
            builder.Services.AddTelerikBlazor();
            builder.Services.AddScoped<BlazorPro.BlazorSize.ResizeListener>();
            builder.Services.AddMediaQueryService();
            // Registered as a singleton, so the logger provider's scoped lookups and the
            // components all share one instance and its events.
            builder.Services.AddSingleton<ReauthenticationService>();
            builder.Services.AddSingleton<ILanguageNameProvider, StaticLanguageNameProvider>();
            builder.Services.AddSingleton<IJsInteropService, JsInteropService>();
            builder.AddUserCultureService(options.Assembly, options.Cultures, options.AppVersion);
        }
    }
    public class SharedUIOptions
    {
        public SharedUIOptions(Assembly assembly, ICollection<CultureInfo> cultures, Type systemServiceType, string appVersion)
        {
            Assembly = assembly;
            Cultures = cultures;
            SystemServiceType = systemServiceType;
            AppVersion = appVersion;
        }

        public Assembly Assembly { get; set; }
        public ICollection<CultureInfo> Cultures { get; set; }
        public Type SystemServiceType { get; set; }
        public string AppVersion { get; set; }
    }
}
