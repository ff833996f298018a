/*
 * Declares one asynchronous call that yields the current theme as a string.
 */
using System.Threading.Tasks;

namespace Lorlaren.SharedUI.Blazor.Interfaces
{
    public interface IJsInteropService
    {
        Task<string> GetCurrentTheme();
    }
}
