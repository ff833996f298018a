/*
 * Renders a Telerik context menu over items of type TItem, with TItem inferred from the arguments.
 * It sets the CSS class, the data items, the target selector, the click callback and the template,
 * then captures the created component. Sequence numbers come from the caller, so each attribute
 * keeps a stable position across renders.
 */
namespace __Blazor.Lorlaren.SharedUI.Blazor.Components.UserComponent
{
    #pragma warning disable 1591

    internal static partial class TypeInference
    {
        public static void CreateTelerikContextMenu_0<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Collections.Generic.IEnumerable<TItem> __arg1, int __seq2, global::System.String __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TItem> __arg3, int __seq4, global::Microsoft.AspNetCore.Components.RenderFragment<global::System.Collections.Generic.IEnumerable<TItem>> __arg4, int __seq5, global::System.Action<global::Telerik.Blazor.Components.TelerikContextMenu<TItem>> __arg5)
        {
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikContextMenu<TItem>>(seq);
            __builder.AddAttribute(__seq0, "Class", __arg0);
            __builder.AddAttribute(__seq1, "Data", __arg1);
            __builder.AddAttribute(__seq2, "Selector", __arg2);
            __builder.AddAttribute(__seq3, "OnClick", __arg3);
            __builder.AddAttribute(__seq4, "Template", __arg4);
            // Hands the live menu instance, cast back to its typed form, to the caller's action so
            // the caller can hold a reference to it.
            __builder.AddComponentReferenceCapture(__seq5, (__value) => {
            __arg5((global::Telerik.Blazor.Components.TelerikContextMenu<TItem>)__value);
            }
            );
            __builder.CloseComponent();
        }
    }
}
