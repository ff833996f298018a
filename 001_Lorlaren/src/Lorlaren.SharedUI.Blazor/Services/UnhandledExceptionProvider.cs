#nullable enable
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lorlaren.SharedUI.Blazor.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Lorlaren.SharedUI.Blazor.Services
{
    /// <summary>
    /// This class allows us to intercept logged errors
    /// Logged errors are unhandled exceptions.
    /// This logger wil intercept those unhandled exceptions, 
    /// in order to display a frieldy message to the user
    /// </summary>
    public class UnhandledExceptionProvider : ILoggerProvider
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        public UnhandledExceptionProvider(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }
        public ILogger CreateLogger(string categoryName)
        {
            return new UnhandledExceptionLogger(categoryName, _serviceScopeFactory);
        }

        public void Dispose() { }

        /// <summary>
        /// https://referencesource.microsoft.com/#Microsoft.Extensions.Logging/Logging/Logger.cs,15db7011ed159fb2
        /// </summary>
        public class UnhandledExceptionLogger : ILogger
        {
            private readonly string _categoryName;
            private readonly IServiceScopeFactory _serviceScopeFactory;
            public UnhandledExceptionLogger(string categoryName, IServiceScopeFactory serviceScopeFactory)
            {
                _serviceScopeFactory = serviceScopeFactory;
                _categoryName = categoryName;
            }

            /// <summary>
            /// Every level is enabled, but Log acts only on Critical entries.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => true;
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            {
                // Only critical entries are handled; lower levels are dropped without output.
                if (logLevel == LogLevel.Critical)
                {
                    using (var scope = _serviceScopeFactory.CreateScope())
                    {
                        // For some reason, when an unhandled exception is thrown, this provider is of another implementation, which prints
                        // the unhandled exception to the console using it's own ExceptionConsumer and Options model
                        // It still calls the Log method, so when an `AccessTokenNotAvailableException` is thrown
                        // we detect if the user has logged out in our service and show the UnauthenticatedModal.
                        // The unhandled exception is however still printed to the console and is an known, so it is
                        // mitigated by using a <NoReferences /> on the type.
                        var exceptionMessage = exception?.Message;
                        // A missing access token is treated as a lost sign-in rather than an
                        // error, and no error message is shown.
                        if (exception is AccessTokenNotAvailableException)
                        {
                            scope.ServiceProvider.GetService<ReauthenticationService>()!.SetAuthenticationLost();
                            return;
                        }
                        var systemService = scope.ServiceProvider.GetService<ISystemService>()!;
                        // When the exception has a message it is appended to the formatted text,
                        // so the user sees both the log message and the exception text.
                        if (!string.IsNullOrEmpty(exceptionMessage))
                        {
                            systemService.SetError(formatter(state, exception) + System.Environment.NewLine + "Exception:" + exceptionMessage, exception);
                            System.Console.WriteLine($"UnhandledExceptionLogger: {formatter(state, exception)}{Environment.NewLine}Exception:{exceptionMessage}");
                        }
                        else
                        {
                            // Without an exception message only the formatted log text is shown,
                            // with an empty string in place of null.
                            systemService.SetError(formatter(state, exception) ?? "");
                            System.Console.WriteLine($"UnhandledExceptionLogger: " + formatter(state, exception));
                        }
                    }
                }
            }

            /// <summary>
            /// Scopes are not tracked; each call returns a fresh object whose Dispose does nothing.
            /// </summary>
            public IDisposable? BeginScope<TState>(TState state) => new NoopDisposable();
            private class NoopDisposable : IDisposable
            {
                public void Dispose() { }
            }
        }
    }
}
