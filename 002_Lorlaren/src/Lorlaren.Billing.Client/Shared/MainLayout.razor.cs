/*
 * Builds the billing client's page layout by rendering a shared external layout component and
 * handing it fixed settings, a navigation menu and an authentication check. On initialization it
 * first loads the localized strings and then builds the menu from them, so the menu titles are
 * resolved only after loading. The authentication check calls the heartbeat endpoint and reports
 * false on any exception. The routed page body is passed through as the layout's child content.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Lorlaren.Billing.Client.Api;
using Lorlaren.SharedUI.Blazor.Components;
using Lorlaren.SharedUI.Blazor.Models;
using SoloX.BlazorJsonLocalization;


namespace Lorlaren.Billing.Client.Shared
{
    public class MainLayout : LayoutComponentBase
    {
        [Inject]
        IAuthorizedApiService Api { get; set; }

        public List<NavMenuLinkModel> _originalMenuItems = new List<NavMenuLinkModel>();

        public List<NavMenuLinkModel> MenuItems { get; set; } = new List<NavMenuLinkModel>();

        [Inject]
        IStringLocalizer<Global.Resources> L_Resources { get; set; }

        
        /// <summary>
        /// An exception from the heartbeat call counts as not authenticated and is not passed on.
        /// </summary>
        private async Task<bool> CheckAuth()
        {
            try
            {
                return await Api.Heartbeat.GetAsync();
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Must finish before GetMenuItems, which reads the localized Invoices title.
            await L_Resources.LoadAsync(true);

            _originalMenuItems = GetMenuItems();
            // Both fields now refer to the same list, so a change made through one shows in the
            // other.
            MenuItems = _originalMenuItems;
        }

        private List<NavMenuLinkModel> GetMenuItems()
        {
            return new List<NavMenuLinkModel>()
            {
                new NavMenuLinkModel() { Href = "invoices", Icon = "fa-solid fa-file-invoice-dollar", Title = L_Resources["Invoices"] }
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BaseMainLayoutExternal>(0);
            builder.AddComponentParameter(1, "ExtraPageCss", "touch");
            // Passed as a delegate, so the external layout decides when the heartbeat runs.
            builder.AddComponentParameter(2, "ValidateAuth", new Func<Task<bool>>(CheckAuth));
            builder.AddComponentParameter(3, "MenuItems", MenuItems);
            builder.AddComponentParameter(4, "LanguageSelectorEnabled", true);
            builder.AddComponentParameter(5, "ShowHomeLink", false);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(7, Body)));
            builder.CloseComponent();
        }
    }
}
