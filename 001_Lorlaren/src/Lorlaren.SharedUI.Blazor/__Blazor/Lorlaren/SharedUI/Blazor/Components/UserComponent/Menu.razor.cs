/*
 * Renders a Telerik menu over items of type TItem, with TItem inferred from the data passed in. It
 * sets the CSS class, the items, the orientation and a click callback that receives the clicked
 * item, each at its caller-supplied sequence number.
 */
#pragma warning disable 1591

namespace __Blazor.Lorlaren.SharedUI.Blazor.Components.UserComponent
{
    internal static partial class TypeInference
    {
        public static void CreateTelerikMenu_1<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Collections.Generic.IEnumerable<TItem> __arg1, int __seq2, global::Telerik.Blazor.MenuOrientation __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TItem> __arg3)
        {
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikMenu<TItem>>(seq);
            __builder.AddAttribute(__seq0, "Class", __arg0);
            __builder.AddAttribute(__seq1, "Data", __arg1);
            __builder.AddAttribute(__seq2, "Orientation", __arg2);
            __builder.AddAttribute(__seq3, "OnClick", __arg3);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
