/*
 * Renders a CascadingValue component for any value type, with TValue inferred from the value
 * passed. It sets Value, Name and ChildContent at the caller's sequence numbers, so descendants
 * can receive the value under that name.
 */
#pragma warning disable 1591

namespace __Blazor.Lorlaren.SharedUI.Blazor.Components.MediaSizes
{
    internal static class TypeInference
    {
        public static void CreateCascadingValue_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TValue __arg0, int __seq1, global::System.String __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<TValue>>(seq);
            __builder.AddAttribute(__seq0, "Value", __arg0);
            __builder.AddAttribute(__seq1, "Name", __arg1);
            __builder.AddAttribute(__seq2, "ChildContent", __arg2);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
