using System;
using System.Threading.Tasks;

namespace Lorlaren.SharedUI.Blazor.Interfaces
{
    /// <summary>
    /// The application's error and version notices, given by the app through SharedUIOptions.SystemServiceType.
    /// </summary>
    public interface ISystemService
    {
        event Func<ApplicationErrorArgs, Task> OnError;
        event EventHandler OnNewAppVersion;
        void SetError(string message, Exception exception);
        void SetError(string message);
        void SetError(Exception error);
        Task<System.Timers.Timer> InitializeCheckCurrentVersion();
    }
}
