/*
 * A Blazor component that shows a dropdown of the user's cultures and a modal confirmation window.
 * Picking a language only records it and opens the dialog. The culture is saved and the page
 * reloaded only after confirmation. On init it reads the current UI culture's two-letter code and
 * fetches every culture's display name in parallel, sorted by that name. _currentBeforeChange
 * keeps the language at load, _current the pending choice, and ConfirmationDialogVisible links the
 * dropdown to the window.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Lorlaren.SharedUI.Blazor.Interfaces;
using Lorlaren.SharedUI.Blazor.Services;
using SoloX.BlazorJsonLocalization;
using System.Globalization;
using System.Linq.Expressions;
using Telerik.Blazor.Components;

namespace Lorlaren.SharedUI.Blazor.Components
{
    public class LanguageSelector : ComponentBase
    {
        [Inject] private IUserCultureService _userCultureService { get; set; } = default!;
        [Inject] private IStringLocalizer<LanguageSelector> L { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private ILanguageNameProvider _languageNameProvider { get; set; } = default!;

        /// <summary>
        /// The two-letter code in effect at initialization; used to restore the dropdown on cancel
        /// and to skip saving when the confirmed choice is unchanged.
        /// </summary>
        private string _currentBeforeChange = string.Empty;
        /// <summary>
        /// Bound to the dropdown, so while the dialog is open it can differ from
        /// _currentBeforeChange.
        /// </summary>
        private string _current = string.Empty;

        private List<LanguageOption> _options = default!;

        protected override async Task OnInitializedAsync()
        {
            // Reads the process-wide default UI culture rather than the current thread's; its
            // two-letter code, such as en, is the key that the options and SetCulture use.
            _currentBeforeChange = CultureInfo.DefaultThreadCurrentUICulture!.TwoLetterISOLanguageName;
            _current = _currentBeforeChange;
            await L.LoadAsync(true);

            // All name lookups start together and Task.WhenAll waits for every one; ordering by
            // Text means the list follows the shown names, not the order of Cultures.
            var options = (await Task.WhenAll(_userCultureService.Cultures.Select(async x =>
            {
                var value = x.TwoLetterISOLanguageName;
                var name = await _languageNameProvider.GetName(x.TwoLetterISOLanguageName);
                return new LanguageOption(value, name);
            }))).OrderBy(x => x.Text);

            _options = options.ToList();

            base.OnInitialized();
        }

        /// <summary>
        /// Runs on the dropdown's OnChange with the selected Value; it sets the pending choice and
        /// opens the dialog, leaving the saved culture untouched until ChangeLanguage.
        /// </summary>
        private void SelectLanguage(object newValue)
        {
            var selectedOption = (string) newValue;
            // First throws if no culture in Cultures has the selected code.
            var selectedCulture = _userCultureService.Cultures.First(x => x.TwoLetterISOLanguageName! == selectedOption);
            _current = selectedOption;
            ConfirmationDialogVisible = true;
            StateHasChanged();
        }

        /// <summary>
        /// Handles the No button: puts the dropdown back to the language in effect at load and
        /// hides the dialog without saving.
        /// </summary>
        private void CancelSelection()
        {
            _current = _currentBeforeChange; 
            ConfirmationDialogVisible = false; 
            StateHasChanged();
        }

        private async Task ChangeLanguage()
        {
            // Confirming the language already in use saves nothing and does not reload; it only
            // closes the dialog.
            ConfirmationDialogVisible = false;
            if (_currentBeforeChange != _current)
            {
                await _userCultureService.SetCulture(_current);
                // forceLoad reloads the current address from the server instead of routing
                // client-side, so the newly saved culture applies on the next load.
                Navigation.NavigateTo(Navigation.Uri, forceLoad: true);
            }
        }

        /// <summary>
        /// Hand-written render tree: a div holding the dropdown, then a modal TelerikWindow. Each
        /// sequence number is fixed per call site so Blazor's diffing can match frames across
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "user-language");
            builder.OpenComponent<TelerikDropDownList<LanguageOption, string>>(2);
            builder.AddAttribute(3, "Data", _options);
            builder.AddAttribute(4, "Class", "language-selector-select");
            builder.AddAttribute(5, "TextField", "Text");
            builder.AddAttribute(6, "ValueField", "Value");
            builder.AddAttribute(7, "OnChange", EventCallback.Factory.Create<object>(this, SelectLanguage));
            builder.AddAttribute(8, "Value", _current);
            // Value, ValueChanged and ValueExpression form the two-way binding on _current;
            // OnChange fires separately and opens the dialog.
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _current = value; }));
            builder.AddAttribute(10, "ValueExpression", (Expression<Func<string>>)(() => _current));
            builder.AddAttribute(11, "DropDownListSettings", (RenderFragment)(settings =>
            {
                settings.OpenComponent<DropDownListPopupSettings>(12);
                settings.AddAttribute(13, "Height", "75px");
                settings.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n\n\n");

            builder.OpenComponent<TelerikWindow>(15);
            builder.AddAttribute(16, "Class", "custom-dialog-window");
            builder.AddAttribute(17, "Modal", true);
            builder.AddAttribute(18, "Visible", ConfirmationDialogVisible);
            // Closing the window itself only updates visibility and does not run CancelSelection,
            // so _current keeps the pending choice.
            builder.AddAttribute(19, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { ConfirmationDialogVisible = value; }));
            builder.AddAttribute(20, "WindowTitle", (RenderFragment)(title =>
            {
                title.OpenElement(21, "strong");
                // Title, message and button labels come from the localizer keys ConfirmationTitle,
                // ConfirmationMessage, Yes and No.
                title.AddContent(22, L["ConfirmationTitle"].Value);
                title.CloseElement();
            }));
            builder.AddAttribute(23, "WindowContent", (RenderFragment)(content =>
            {
                content.OpenElement(24, "div");
                content.AddAttribute(25, "class", "custom-dialog-content");
                content.OpenElement(26, "p");
                content.AddContent(27, L["ConfirmationMessage"].Value);
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(28, "\n        ");
                content.OpenElement(29, "div");
                content.AddAttribute(30, "class", "custom-dialog-buttons");
                content.OpenComponent<TelerikButton>(31);
                content.AddAttribute(32, "Class", "btn btn-primary");
                // Yes runs ChangeLanguage; the second button runs CancelSelection.
                content.AddAttribute(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeLanguage));
                content.AddAttribute(34, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(35, L["Yes"].Value);
                }));
                content.CloseComponent();
                content.AddMarkupContent(36, "\n            ");
                content.OpenComponent<TelerikButton>(37);
                content.AddAttribute(38, "Class", "btn btn-secondary");
                content.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSelection));
                content.AddAttribute(40, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(41, L["No"].Value);
                }));
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Set by SelectLanguage; cleared by CancelSelection, ChangeLanguage and the window's
        /// VisibleChanged.
        /// </summary>
        private bool ConfirmationDialogVisible;

        /// <summary>
        /// Value is the two-letter code bound to the dropdown; Text is the display name shown and
        /// used for sorting.
        /// </summary>
        private record LanguageOption(string Value, string Text);
    }
}
