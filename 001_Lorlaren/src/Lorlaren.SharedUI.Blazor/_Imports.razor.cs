/*
 * Declares a component whose render tree stays empty, with missing XML doc comment warnings turned
 * off around it.
 */
#pragma warning disable 1591

namespace Lorlaren.SharedUI.Blazor
{
    public class _Imports : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }
    }
}
#pragma warning restore 1591
