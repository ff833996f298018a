/*
 * Wraps the browser JS runtime to read the saved display theme from local storage under the
 * DisplayMode key. When nothing is stored, getItem yields null.
 */
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace Lorlaren.SharedUI.Blazor.Interfaces
{
    public class JsInteropService : IJsInteropService
    {
        private readonly IJSRuntime _js;
        public JsInteropService(IJSRuntime js)
        {
            _js = js;
        }

        /// <summary>
        /// Gets the current theme
        /// </summary>
        public async Task<string> GetCurrentTheme() => await _js.InvokeAsync<string>("localStorage.getItem", "DisplayMode");
    }
}
