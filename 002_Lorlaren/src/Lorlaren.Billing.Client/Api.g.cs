namespace Lorlaren.Billing.Client
{
    using System = global::System;
    
    /// <summary>Download all Invoice file as in zip archive. Will provide all invoice related to client group or account matching filters.</summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class DownloadAllInvoicesCommand 
    {

        [Newtonsoft.Json.JsonProperty("accountingId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AccountingId { get; set; }

        [Newtonsoft.Json.JsonProperty("clientGroupId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ClientGroupId { get; set; }

        [Newtonsoft.Json.JsonProperty("generalSearch", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string GeneralSearch { get; set; }

        [Newtonsoft.Json.JsonProperty("startDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? StartDate { get; set; }

        [Newtonsoft.Json.JsonProperty("endDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? EndDate { get; set; }

    
    }

    /// <summary>System settings for the client.</summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class SysSettings 
    {
        /// <summary>Version of the API server.</summary>
        [Newtonsoft.Json.JsonProperty("version", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Version { get; set; }

        [Newtonsoft.Json.JsonProperty("clientSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ClientSettingsConfig ClientSettings { get; set; }

    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class ClientSettingsConfig 
    {
    
    }

}

namespace Lorlaren.Billing.Client.Api
{
    using System = global::System;
    using Lorlaren.Billing.Shared.Invoices;
    using Lorlaren.Billing.Shared.Invoices.Information;

    /// <summary>The calls anyone may make, sent without a token.</summary>
    public partial interface IApiService
    {
        ISettingsClient Settings { get; }
    }

    /// <summary>The calls that need the signed-in user's token.</summary>
    public partial interface IAuthorizedApiService
    {
        IInvoicesClient Invoices { get; }
        IHeartbeatClient Heartbeat { get; }
    }

    public partial class DefaultApiService : IApiService
    {
        public DefaultApiService(System.Net.Http.HttpClient httpClient)
        {
            Settings = new SettingsClient(httpClient);
        }

        public ISettingsClient Settings { get; }
    }

    public partial class DefaultAuthorizedApiService : IAuthorizedApiService
    {
        public DefaultAuthorizedApiService(System.Net.Http.HttpClient httpClient)
        {
            Invoices = new InvoicesClient(httpClient);
            Heartbeat = new HeartbeatClient(httpClient);
        }

        public IInvoicesClient Invoices { get; }
        public IHeartbeatClient Heartbeat { get; }
    }

    public partial interface ISettingsClient
    {
        System.Threading.Tasks.Task<SysSettings> GetAsync(System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<string> GetVersionAsync(System.Threading.CancellationToken cancellationToken = default);
    }

    public partial interface IHeartbeatClient
    {
        System.Threading.Tasks.Task<bool> GetAsync(System.Threading.CancellationToken cancellationToken = default);
    }

    public partial interface IInvoicesClient
    {
        System.Threading.Tasks.Task<bool> CheckIfUserHasAccessAsync(System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<SearchClientAccountQueryResponse> SearchClientsAccountingAsync(SearchClientAccountQuery body, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<SearchClientGroupsQueryResponse> SearchClientGroupsAccountingAsync(SearchClientGroupsQuery body, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<SearchInvoiceQueryResponse> SearchInvoicesAsync(SearchInvoiceQuery body, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<FileResponse> GetInvoiceDocumentAsync(string caseNumber, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<FileResponse> GetAllDocumentsAsync(DownloadAllInvoicesCommand body, System.Threading.CancellationToken cancellationToken = default);
    }

    public partial class SettingsClient : ApiClientBase, ISettingsClient
    {
        public SettingsClient(System.Net.Http.HttpClient httpClient) : base(httpClient) { }

        public virtual System.Threading.Tasks.Task<SysSettings> GetAsync(System.Threading.CancellationToken cancellationToken = default)
            => SendAsync<SysSettings>(System.Net.Http.HttpMethod.Get, "api/settings", null, cancellationToken);

        public virtual System.Threading.Tasks.Task<string> GetVersionAsync(System.Threading.CancellationToken cancellationToken = default)
            => SendAsync<string>(System.Net.Http.HttpMethod.Get, "api/settings/version", null, cancellationToken);
    }

    public partial class HeartbeatClient : ApiClientBase, IHeartbeatClient
    {
        public HeartbeatClient(System.Net.Http.HttpClient httpClient) : base(httpClient) { }

        public virtual System.Threading.Tasks.Task<bool> GetAsync(System.Threading.CancellationToken cancellationToken = default)
            => SendAsync<bool>(System.Net.Http.HttpMethod.Get, "api/heartbeat", null, cancellationToken);
    }

    public partial class InvoicesClient : ApiClientBase, IInvoicesClient
    {
        public InvoicesClient(System.Net.Http.HttpClient httpClient) : base(httpClient) { }

        /// <summary>True when the server lets the user see invoices; a refusal comes as ApiException&lt;UnauthorizedAccessDetails&gt;.</summary>
        public virtual System.Threading.Tasks.Task<bool> CheckIfUserHasAccessAsync(System.Threading.CancellationToken cancellationToken = default)
            => SendAsync<bool>(System.Net.Http.HttpMethod.Get, "api/invoices/access", null, cancellationToken);

        public virtual System.Threading.Tasks.Task<SearchClientAccountQueryResponse> SearchClientsAccountingAsync(SearchClientAccountQuery body, System.Threading.CancellationToken cancellationToken = default)
            => SendAsync<SearchClientAccountQueryResponse>(System.Net.Http.HttpMethod.Post, "api/invoices/accounts", body, cancellationToken);

        public virtual System.Threading.Tasks.Task<SearchClientGroupsQueryResponse> SearchClientGroupsAccountingAsync(SearchClientGroupsQuery body, System.Threading.CancellationToken cancellationToken = default)
            => SendAsync<SearchClientGroupsQueryResponse>(System.Net.Http.HttpMethod.Post, "api/invoices/client-groups", body, cancellationToken);

        public virtual System.Threading.Tasks.Task<SearchInvoiceQueryResponse> SearchInvoicesAsync(SearchInvoiceQuery body, System.Threading.CancellationToken cancellationToken = default)
            => SendAsync<SearchInvoiceQueryResponse>(System.Net.Http.HttpMethod.Post, "api/invoices/search", body, cancellationToken);

        public virtual System.Threading.Tasks.Task<FileResponse> GetInvoiceDocumentAsync(string caseNumber, System.Threading.CancellationToken cancellationToken = default)
            => SendFileAsync(System.Net.Http.HttpMethod.Get, "api/invoices/" + System.Uri.EscapeDataString(caseNumber) + "/document", null, cancellationToken);

        public virtual System.Threading.Tasks.Task<FileResponse> GetAllDocumentsAsync(DownloadAllInvoicesCommand body, System.Threading.CancellationToken cancellationToken = default)
            => SendFileAsync(System.Net.Http.HttpMethod.Post, "api/invoices/documents", body, cancellationToken);
    }

    /// <summary>
    /// Sends a call relative to the HttpClient's base address with a JSON body, and reads the answer:
    /// 200 gives the result, 403 an ApiException&lt;UnauthorizedAccessDetails&gt;, any other status an ApiException.
    /// </summary>
    public abstract class ApiClientBase
    {
        private readonly System.Net.Http.HttpClient _httpClient;

        protected ApiClientBase(System.Net.Http.HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        protected async System.Threading.Tasks.Task<T> SendAsync<T>(System.Net.Http.HttpMethod method, string url, object body, System.Threading.CancellationToken cancellationToken)
        {
            using var response = await SendRequestAsync(method, url, body, "application/json", cancellationToken).ConfigureAwait(false);
            var responseText = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(responseText);
            }
            catch (Newtonsoft.Json.JsonException exception)
            {
                throw new ApiException("Could not deserialize the response body string as " + typeof(T).FullName + ".", (int)response.StatusCode, responseText, GetHeaders(response), exception);
            }
        }

        protected async System.Threading.Tasks.Task<FileResponse> SendFileAsync(System.Net.Http.HttpMethod method, string url, object body, System.Threading.CancellationToken cancellationToken)
        {
            var response = await SendRequestAsync(method, url, body, "application/octet-stream", cancellationToken).ConfigureAwait(false);
            var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            return new FileResponse((int)response.StatusCode, GetHeaders(response), stream, response);
        }

        private async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SendRequestAsync(System.Net.Http.HttpMethod method, string url, object body, string accept, System.Threading.CancellationToken cancellationToken)
        {
            using var request = new System.Net.Http.HttpRequestMessage(method, url);
            request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse(accept));
            if (body != null)
            {
                request.Content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");
            }

            var response = await _httpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return response;
            }

            using (response)
            {
                var status = (int)response.StatusCode;
                var responseText = response.Content == null ? null : await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                if (status == 403)
                {
                    var details = Newtonsoft.Json.JsonConvert.DeserializeObject<UnauthorizedAccessDetails>(responseText ?? "null");
                    throw new ApiException<UnauthorizedAccessDetails>("The user is not allowed to use this call.", status, responseText, GetHeaders(response), details, null);
                }
                throw new ApiException("The HTTP status code of the response was not expected (" + status + ").", status, responseText, GetHeaders(response), null);
            }
        }

        /// <summary>Response and content headers together, looked up without regard to case.</summary>
        private static System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> GetHeaders(System.Net.Http.HttpResponseMessage response)
        {
            var headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var item in response.Headers)
                headers[item.Key] = item.Value;
            if (response.Content != null)
            {
                foreach (var item in response.Content.Headers)
                    headers[item.Key] = item.Value;
            }
            return headers;
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class PagedListOfInvoiceInformation 
    {
        [Newtonsoft.Json.JsonProperty("items", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<InvoiceInformation> Items { get; set; }

        [Newtonsoft.Json.JsonProperty("totalItems", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int TotalItems { get; set; }

        [Newtonsoft.Json.JsonProperty("page", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Page { get; set; }
    
    }

    /// <summary>Why the server refuses the user.</summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class UnauthorizedAccessDetails 
    {
        [Newtonsoft.Json.JsonProperty("message", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Message { get; set; }
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class FileResponse : System.IDisposable
    {
        private System.IDisposable _response;

        public int StatusCode { get; private set; }

        public System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> Headers { get; private set; }

        public System.IO.Stream Stream { get; private set; }

        public FileResponse(int statusCode, System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> headers, System.IO.Stream stream, System.IDisposable response)
        {
            StatusCode = statusCode;
            Headers = headers;
            Stream = stream;
            _response = response;
        }

        public void Dispose()
        {
            Stream.Dispose();
            _response?.Dispose();
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class ApiException : System.Exception
    {
        public int StatusCode { get; private set; }

        public string Response { get; private set; }

        public System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> Headers { get; private set; }

        public ApiException(string message, int statusCode, string response, System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> headers, System.Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Response = response;
            Headers = headers;
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class ApiException<TResult> : ApiException
    {
        public TResult Result { get; private set; }

        public ApiException(string message, int statusCode, string response, System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> headers, TResult result, System.Exception innerException)
            : base(message, statusCode, response, headers, innerException)
        {
            Result = result;
        }
    }
}

#pragma warning restore 1591
