/*
 * Describes one navigation link. By default it matches the whole URL, and Icon starts as null
 * while Href and Title start empty.
 */
using Microsoft.AspNetCore.Components.Routing;

namespace Lorlaren.SharedUI.Blazor.Models
{
    public class NavMenuLinkModel
    {
        public string Href { get; set; } = string.Empty;
        public string Icon { get; set; }
        public NavLinkMatch Match { get; set; } = NavLinkMatch.All;
        public string Title { get; set; } = string.Empty;
        public bool IsDisabled { get; set; }
    }
}
