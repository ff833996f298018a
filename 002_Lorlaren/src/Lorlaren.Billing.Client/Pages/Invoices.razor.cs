/*
 * Runs an invoice search page: after login and role checks it loads client group, account and
 * period choices into one shared filter object, then fills a server-paged grid from that filter
 * and downloads single invoices or a ZIP of all matches. Every filter change writes into _filters
 * and goes through RebindGrid, which waits 500 ms so that only the newest of several quick changes
 * rebinds the grid. Grid reads come through ReadItems and LoadData, which query the invoice API
 * with the current filters and record TotalCount. Downloads hand the response stream to a browser
 * function by name, and TotalCount caps the bulk download at 1000 invoices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Lorlaren.Billing.Client.Api;
using Lorlaren.Billing.Client.Global;
using Lorlaren.Billing.Shared.Invoices;
using Lorlaren.Billing.Shared.Invoices.Information;
using Lorlaren.Billing.Shared.Models;
using Lorlaren.Common.Utils;
using Lorlaren.SharedUI.Blazor.Services;
using Lorlaren.SharedUI.Blazor.Interfaces;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Components.Authorization;
using SoloX.BlazorJsonLocalization;

namespace Lorlaren.Billing.Client.Pages;

[Route("/invoices")]
public partial class Invoices : ComponentBase
{
    /// <summary>
    /// Shared filter state read by every search, download and account query; each handler mutates
    /// it in place before rebinding.
    /// </summary>
    private InvoiceFilters _filters = new InvoiceFilters
    {
        Period = InvoicePeriod.CurrentMonth
    };
    /// <summary>
    /// Total matches from the latest search, or 0 after an empty response;
    /// DownloadAllInvoiceHandler compares it to 1000 before starting a bulk download.
    /// </summary>
    public int TotalCount;

    /// <summary>
    /// Search text as of the last applied search, so a blur only triggers a search when the text
    /// actually differs.
    /// </summary>
    private string _lastSearchText;

    private bool _downloadButtonLoading = false;

    private List<SelectOption<string>> _accountData;
    /// <summary>
    /// Created up front so the Rebind calls in the initialization methods always have an instance
    /// to call.
    /// </summary>
    private TelerikDropDownList<SelectOption<string>, string> _accountsComponent = new TelerikDropDownList<SelectOption<string>, string>();
    private List<SelectOption<int?>> _clientGroupData;
    private TelerikDropDownList<SelectOption<int?>, int?> _clientGroupsComponent = new TelerikDropDownList<SelectOption<int?>, int?>();

    /// <summary>
    /// Shared between successive RebindGrid calls; each call cancels the previous source so an
    /// older pending rebind stops waiting.
    /// </summary>
    private CancellationTokenSource _filterCTS;

    private bool _canAccessAllClientsAndGroups;
    private bool _isPeriodDatesInputDisabled;
    /// <summary>
    /// Set only in LoadData's finally block; until then RebindGrid rebinds only when forced.
    /// </summary>
    private bool _isFirstLoadFinished = false;
    private bool _isLoading = false;

    /// <summary>
    /// Name of the browser function that receives a file name and a stream reference and saves the
    /// file.
    /// </summary>
    private const string DOWNLOAD_FILE_FROM_STREM_JS_FUNCTION = "downloadFileFromStream";

    [Inject]
    private IStringLocalizer<Invoices> L_Invoices { get; set; }

    [Inject]
    private IStringLocalizer<Resources> L_Resources { get; set; }

    [Inject]
    private IAuthorizedApiService Api { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }

    [Inject]
    private ISystemService SystemService { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; }

    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;

    [Inject]
    private ReauthenticationService ReauthenticationService { get; set; } = default!;


    private TelerikGrid<InvoiceInformation> _telerikGrid { get; set; }

    private List<SelectOption<InvoicePeriod>> _periodData { get; set; }

    bool isFirstLoad;
    bool showTooManyFilesWarning;

    /// <summary>
    /// Access is checked in three gates in order: authentication, the default page role, then the
    /// API's own check; any failure redirects and stops initialization.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            var userLoggedIn = await IsUserLoggedIn();
            if (!userLoggedIn)
            {
                ReauthenticationService.RedirectToLogin();
                return;
            }


            var canAccessPage = await CheckIfUserCanAccessPage();
            if (!canAccessPage)
            {
                Navigation.NavigateTo("access-denied");
                return;
            }


            var apiResult = await Api.Invoices.CheckIfUserHasAccessAsync();

            if (apiResult == false)
            {
                Navigation.NavigateTo("access-denied");
                return;
            }

            StateHasChanged();
            isFirstLoad = true;
            await L_Invoices.LoadAsync(true);

            // Must be set before InitializeControls, because the group list is skipped and the
            // account list is filtered according to this flag.
            _canAccessAllClientsAndGroups = await CheckIfUserCanAccessAllClientsAndGroups();

            await InitializeControls();

            await base.OnInitializedAsync();
        }
        catch (ApiException<UnauthorizedAccessDetails> ex)
        {
            Navigation.NavigateTo("access-denied");
        }

    }

    private async Task<bool> IsUserLoggedIn()
    {
        var currentPrincipal = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        return currentPrincipal?.User?.Identity?.IsAuthenticated ?? false;
    }

    private async Task InitializeControls()
    {
        // Groups load first because the account query is scoped by the _filters.ClientGroupId they
        // may set; the final forced rebind runs before any load has finished, which an unforced
        // rebind would ignore.
        await InitializeClientGroupsAsync();
        await InitializeAccountsAsync();
        InitializePeriods();
        InitializeDateInputs();
        await RebindGrid(force: true);
    }

    /// <summary>
    /// Permet de vérifier si l'utilisateur pourra chercher les comptes de n'importe quel client-groupe, ou bien uniquement des comptes associés à son groupe.
    /// </summary>
    /// <returns>Bool associé à l'autorisation de l'utilisateur.</returns>
    public async Task<bool> CheckIfUserCanAccessAllClientsAndGroups()
    {
        var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        return authState.User.IsInRole("BillingPortal.Invoices.AccessAllClientsAndGroups");
    }

    /// <summary>
    /// Permet de vérifier si l'utilisateur peut voir la page des factures.
    /// </summary>
    /// <returns>Bool associé à l'accès de l'utilisateur à la page.</returns>
    public async Task<bool> CheckIfUserCanAccessPage()
    {
        var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        return authState.User.IsInRole("BillingPortal.DefaultAccess");
    }

    private void InitializeDateInputs()
    {
        var today = DateTimeService.Now;
        // Example: on the 15th, AddMonths(-1) gives the 15th of the previous month and
        // AddDays(-14) moves it to that month's 1st; subtracting 15 days from today gives the
        // previous month's last day.
        var startDayOfLastMonth = today.AddMonths(-1).AddDays(1 - today.Day);
        var lastDayOfLastMonth = today.AddDays(-today.Day);

        _filters.StartDate = startDayOfLastMonth;
        _filters.EndDate = lastDayOfLastMonth;
    }

    /// <summary>
    /// Initialiser la combobox des périodes prédéfinies.
    /// </summary>
    private void InitializePeriods()
    {
        _isPeriodDatesInputDisabled = true;
        // Built only once; later calls keep the existing list and only disable the date inputs
        // again.
        _periodData ??= new List<SelectOption<InvoicePeriod>>()
        {
            new SelectOption<InvoicePeriod>(InvoicePeriod.CurrentMonth, L_Invoices[$"ComboPeriodItem{InvoicePeriod.CurrentMonth}"]),
            new SelectOption<InvoicePeriod>(InvoicePeriod.CurrentYear, L_Invoices[$"ComboPeriodItem{InvoicePeriod.CurrentYear}"]),
            new SelectOption<InvoicePeriod>(InvoicePeriod.PreviousMonth, L_Invoices[$"ComboPeriodItem{InvoicePeriod.PreviousMonth}"]),
            new SelectOption<InvoicePeriod>(InvoicePeriod.Custom, L_Invoices[$"ComboPeriodItem{InvoicePeriod.Custom}"])
        };
    }

    /// <summary>
    /// Permet d'initialiser la liste de comptes (ID SAGE) du filtre à l'ouverture, ainsi que la valeur sélectionnée à la première.
    /// </summary>
    /// <returns>Tache asynchrone.</returns>
    private async Task InitializeAccountsAsync()
    {
        var apiResult = await Api.Invoices.SearchClientsAccountingAsync(new SearchClientAccountQuery { ClientGroupId = _filters.ClientGroupId });
        var accountings = apiResult.AccountingIds.Select(x => new SelectOption<string>(x, x)) ?? Enumerable.Empty<SelectOption<string>>();

        _accountData = [];
        // The "All accounts" option (null value) is offered when there are no accounts or at least
        // two; Take(2) keeps the count check from enumerating the whole list.
        if (accountings.Any() == false || accountings.Take(2).Count() > 1)
        {
            _accountData.Add(new SelectOption<string>(null, L_Invoices["AllAccounts"]));
        }

        // A single account is selected automatically; with several, they are listed only when a
        // group is chosen or the user is limited to their own accounts, otherwise only "All
        // accounts" appears.
        if (accountings.Take(2).Count() == 1)
        {
            _filters.Account = accountings.First().Value;
            _accountData.AddRange(accountings);
        }
        else if (_filters.ClientGroupId is not null || !_canAccessAllClientsAndGroups)
        {
            _accountData.AddRange(accountings);
        }

        // Clears a selection that is no longer among the options, e.g. after the group changed and
        // the new list lacks it.
        if (_filters.Account is not null && !_accountData.Any(x => x.Value == _filters.Account))
        {
            _filters.Account = null;
        }

        _accountsComponent.Rebind();
    }

    /// <summary>
    /// Permet d'initialiser la liste de groupe de client (ID SAGE) du filtre à l'ouverture, ainsi que la valeur sélectionnée à la première.
    /// </summary>
    /// <returns>Tache asynchrone.</returns>
    private async Task InitializeClientGroupsAsync()
    {
        if (!_canAccessAllClientsAndGroups)
        {
            return;
        }

        var apiResult = await Api.Invoices.SearchClientGroupsAccountingAsync(new SearchClientGroupsQuery());
        _clientGroupData = new List<SelectOption<int?>>();

        // One group is preselected and no "All clients" option is added; zero or several groups
        // reset the selection to null and offer "All clients" first.
        if (apiResult.ClientsGroups.Count == 1)
        {
            _filters.ClientGroupId = apiResult.ClientsGroups.First().GroupId;
        }
        else
        {
            _filters.ClientGroupId = null;
            _clientGroupData.Add(new SelectOption<int?>(null, L_Invoices["AllClients"]));
        }

        _clientGroupData.AddRange(apiResult.ClientsGroups?.Select(x => new SelectOption<int?>(x.GroupId, x.Name)) ?? Enumerable.Empty<SelectOption<int?>>());
        _clientGroupsComponent.Rebind();
    }


    /// <summary>
    /// Modifier la période et mettre à jour les dates en fonction des attributs choisis à la modification de la valeur de la combobox.
    /// </summary>
    /// <param name="period">La période sélectionnée par l'utilisateur.</param>
    private async Task OnChangeComboPeriodValueHandler(InvoicePeriod? period)
    {
        // Selecting the period already in effect does nothing, so no extra rebind happens.
        if (_filters.Period != period)
        {
            _filters.Period = period;
            var today = DateTime.Now;

            switch (period)
            {
                case InvoicePeriod.CurrentMonth:
                    InitializeDateInputs();
                    _isPeriodDatesInputDisabled = true;
                    await RebindGrid();
                    break;
                case InvoicePeriod.CurrentYear:
                    // Start is the 1st of the current month; end adds one month and subtracts a
                    // day, so a start on the 1st of a 30-day month gives an end on the 30th.
                    _filters.StartDate = today.AddDays(1 - today.Day);
                    _filters.EndDate = _filters.StartDate?.AddMonths(1).AddDays(-1);
                    _isPeriodDatesInputDisabled = true;
                    await RebindGrid();
                    break;
                case InvoicePeriod.PreviousMonth:
                    _filters.StartDate = null;
                    _filters.EndDate = null;
                    _isPeriodDatesInputDisabled = true;
                    await RebindGrid();
                    break;
                case InvoicePeriod.Custom:
                    // Custom only unlocks the date inputs; the grid refreshes later when a date
                    // actually changes.
                    _isPeriodDatesInputDisabled = false;
                    break;
            }
        }
    }


    private async Task OnSearchBlur()
    {
        if (_filters?.GeneralSearch != _lastSearchText)
        {
            await ApplySearchHandler();
        }
    }
    private async Task StartDateChangedHandler(DateTime? newStartValue)
    {
        if (_filters.StartDate != newStartValue)
        {
            _filters.StartDate = newStartValue;
            await RebindGrid();
        }
    }

    private async Task EndDateChangedHandler(DateTime? newEndValue)
    {
        if (_filters.EndDate != newEndValue)
        {
            _filters.EndDate = newEndValue;
            await RebindGrid();
        }
    }

    /// <summary>
    /// Debounce: each call cancels the previous call's wait, so of several changes within 500 ms
    /// only the last reaches Rebind.
    /// </summary>
    private async Task RebindGrid(bool force = false)
    {
        if (_filterCTS != null)
        {
            _filterCTS.Cancel();
        }
        _filterCTS = new CancellationTokenSource();
        CancellationToken cancellationToken = _filterCTS.Token;
        await Task.Delay(500, cancellationToken);

        // Before the first load completes, only a forced call (the one from initialization) may
        // rebind.
        if (cancellationToken.IsCancellationRequested == false && (_isFirstLoadFinished || force))
        {
            _telerikGrid?.Rebind();
        }
    }

    private async Task ApplySearchHandler()
    {
        _lastSearchText = _filters?.GeneralSearch;

        await RebindGrid();
    }

    private void DateInputClickedHandler()
    {
        // Started without awaiting, so the click handler returns immediately while the period
        // switches to Custom.
        _ = OnChangeComboPeriodValueHandler(InvoicePeriod.Custom);
    }

    private async Task ComboBoxGroupChangedHandler(int? userInput)
    {
        if (_filters.ClientGroupId != userInput)
        {
            _filters.ClientGroupId = userInput;
            // The account is cleared before the list reloads so an account from the old group is
            // not carried into the new query.
            _filters.Account = null;
            await InitializeAccountsAsync();
            await RebindGrid();
        }
    }

    private async Task ComboboxAccountChangedHandler(string userInput)
    {
        if (_filters.Account != userInput)
        {
            _filters.Account = userInput;
            await RebindGrid();
        }
    }

    /// <summary>
    /// Télécharger toutes les factures associées à la recherche actuelle. Les factures sont compilées dans un dossier ZIP.
    /// </summary>
    private async Task DownloadAllInvoiceHandler()
    {
        try
        {
            // The warning flag is raised and nothing is requested when more than 1000 invoices
            // match; the finally block still runs and resets the button state.
            if (TotalCount > 1000)
            {
                showTooManyFilesWarning = true;
                StateHasChanged();
                return;
            }

            _downloadButtonLoading = true;
            StateHasChanged();

            // Uses the same filter values as the grid search so the ZIP matches what the grid
            // shows.
            var request = new DownloadAllInvoicesCommand
            {
                GeneralSearch = _filters?.GeneralSearch,
                StartDate = _filters?.StartDate,
                EndDate = _filters?.EndDate,
                AccountingId = _filters?.Account,
                ClientGroupId = _filters?.ClientGroupId
            };

            var zipFileResponse = await Api.Invoices.GetAllDocumentsAsync(request);
            var fileName = TryGetFilename(zipFileResponse);

            // Declared with using so the stream reference is disposed when the try block ends,
            // after the browser function has returned.
            using var streamRef = new DotNetStreamReference(stream: zipFileResponse.Stream);
            await JS.InvokeVoidAsync(DOWNLOAD_FILE_FROM_STREM_JS_FUNCTION, fileName, streamRef);
        }
        finally
        {
            _downloadButtonLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Télécharger une facture associée à l'information spécifiée en paramètre.
    /// </summary>
    /// <param name="invoiceInformation">Informations de la facture.</param>
    private async Task DownloadInvoiceHandler(InvoiceInformation invoiceInformation)
    {
        if (invoiceInformation == null)
        {
            return;
        }

        var invoiceFileResponse = await Api.Invoices.GetInvoiceDocumentAsync(invoiceInformation.CaseNumber);
        var streamRef = new DotNetStreamReference(stream: invoiceFileResponse.Stream);

        try
        {
            var fileName = TryGetFilename(invoiceFileResponse);
            await JS.InvokeVoidAsync(DOWNLOAD_FILE_FROM_STREM_JS_FUNCTION, fileName, streamRef);
        }
        finally
        {
            // Disposed after the browser call whether it succeeds or throws.
            streamRef?.Dispose();
        }
    }

    /// <summary>
    /// Permet d'extraire le nom d'un fichier depuis les headers d'une requête http.
    /// </summary>
    /// <returns>Le nom du fichier téléchargé.</returns>
    private static string TryGetFilename(FileResponse response)
    {
        // Takes the first Content-Disposition value, or an empty string when the header has none,
        // and returns the parsed FileName.
        var contentDisposition = response.Headers["Content-Disposition"].FirstOrDefault() ?? "";
        return ContentDispositionHeaderValue.Parse(contentDisposition).FileName;
    }

    /// <summary>
    /// Fills the grid's total and current page items from LoadData; LoadData catches its own
    /// errors, so a failed search still gives the grid an empty page.
    /// </summary>
    protected async Task ReadItems(GridReadEventArgs args)
    {
        if (isFirstLoad)
        {
            isFirstLoad = false;
        }

        var response = await LoadData(args);

        args.Total = response.InvoiceInformation.TotalItems;
        args.Data = response.InvoiceInformation.Items;

        StateHasChanged();
    }


    private async Task<SearchInvoiceQueryResponse> GetInvoices(GridReadEventArgs args)
    {
        var response = await Api.Invoices.SearchInvoicesAsync(new SearchInvoiceQuery
        {
            GridRequest = args.Request,
            GeneralSearch = _filters?.GeneralSearch,
            StartDate = _filters?.StartDate,
            EndDate = _filters?.EndDate,
            AccountingId = _filters?.Account,
            ClientGroupId = _filters?.ClientGroupId,
        });

        // Stored so the bulk download can check the match count without another request.
        TotalCount = response.InvoiceInformation.TotalItems;

        return response;
    }

    private async Task<SearchInvoiceQueryResponse> LoadData(GridReadEventArgs args)
    {
        // Si la dernière période sélectionnée pour la recherche remplie les conditions, le chargement de la liste est sauté.
        if (_filters.StartDate == null
        && _filters.EndDate == null
        && _isFirstLoadFinished == false
        && _filters.Period != InvoicePeriod.PreviousMonth)
        {
            return CreateEmptyResponse();
        }

        var cts = new CancellationTokenSource();

        // Not awaited: the spinner appears only if the search takes longer than 500 ms, because
        // the finally block cancels this token as soon as the search ends.
        ShowLoadingWithDebounce(cts.Token);
        try
        {
            return await GetInvoices(args);
        }
        catch (AccessTokenNotAvailableException ex)
        {
            await JS.InvokeVoidAsync("console.error", "CATCH: " + ex.ToString());
            // The message handler has already marked the session lost, so the disconnected bar
            // offers the login; the same call would only fail again.
            return CreateEmptyResponse();
        }
        catch (Exception ex)
        {
            await JS.InvokeVoidAsync("console.error", "CATCH: " + ex.ToString());
            // Any other error is logged and passed to the system service, then the grid gets an
            // empty page.
            SystemService.SetError(ex);
            return CreateEmptyResponse();
        }
        finally
        {
            cts.Cancel();
            // Marks the first load as finished even after an error, which lets later unforced
            // rebinds reach the grid.
            _isFirstLoadFinished = true;
            _isLoading = false;
        }
    }

    /// <summary>
    /// Each clear routes through ApplySearchHandler, which also updates _lastSearchText before the
    /// debounced rebind.
    /// </summary>
    private async Task ClearGeneralSearch()
    {
        _filters.GeneralSearch = null;
        await ApplySearchHandler();
    }

    private async Task ClearStartFilterSearch()
    {
        _filters.StartDate = null;
        await ApplySearchHandler();
    }

    private async Task ClearEndFilterSearch()
    {
        _filters.EndDate = null;
        await ApplySearchHandler();
    }

    private async Task ShowLoadingWithDebounce(CancellationToken cancellationToken)
    {
        await Task.Delay(500, cancellationToken);
        if (!cancellationToken.IsCancellationRequested)
        {
            _isLoading = true;
            StateHasChanged();
        }
    }

    private SearchInvoiceQueryResponse CreateEmptyResponse()
    {
        // Resets TotalCount so a failed or skipped search does not leave an old count that the
        // bulk download limit would use.
        TotalCount = 0;
        return new SearchInvoiceQueryResponse
        {
            InvoiceInformation = new PagedListOfInvoiceInformation
            {
                Items = Array.Empty<InvoiceInformation>(),
                TotalItems = 0,
                Page = 1
            }
        };
    }
}
