/*
 * Each public method builds a path relative to the service URL and sends it through one HttpClient
 * built on the handler given to the constructor. Plain reads go through GetAsync and SendAsync,
 * which deserialize a success body as JSON and read an error body with ReadErrorAsync. Uploads and
 * single-file downloads handle their own responses. Url and Escape build paths and query strings,
 * and logging goes through two replaceable callbacks that the constructor points at the SDK
 * context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Errors;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using LogLevel = PriraTor.Connectors.Sdk.Core.LogLevel;
using Regex = System.Text.RegularExpressions.Regex;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library
{
    #region Delegates

    public delegate void ClientLogger(Sdk.Core.LogLevel log_level, string message, params object[] args);
    public delegate void ClientExceptionLogger(Sdk.Core.LogLevel log_level, Exception ex, bool log_inner_exceptions = false);

    #endregion

    /// <summary>
    /// Client of the QuaviZo records service: each call is an HTTP request on the service URL,
    /// sent through the authentication handler. A failed call returns an error result with the
    /// service's message instead of throwing.
    /// </summary>
    public class QuaviZoClient : IQuaviZoClient
    {
        #region Private Types

        /// <summary>
        /// The folders and records that the service lists together.
        /// </summary>
        private class FolderChildren
        {
            [JsonProperty("folders")]
            public List<Folder> Folders { get; set; } = new List<Folder>();

            [JsonProperty("records")]
            public List<Record> Records { get; set; } = new List<Record>();

            /// <summary>
            /// Folders come first, then records, each in the service's order, typed through their
            /// shared interface.
            /// </summary>
            public List<IFolderChildren> All => Folders.Cast<IFolderChildren>().Concat(Records).ToList();
        }

        #endregion

        /// <summary>
        /// One HttpClient serves every call and holds the base address, so every request path is
        /// relative; Disconnect disposes it.
        /// </summary>
        private readonly HttpClient _http_client;

        #region Attributes

        public ClientLogger LoggerCallback { get; set; }

        public ClientExceptionLogger ExceptionLoggerCallback { get; set; }

        /// <summary>
        /// Each read of this property sends a hello request and blocks until it completes.
        /// </summary>
        public bool IsConnected => HelloAsync().GetAwaiter().GetResult().Success;

        #endregion

        public QuaviZoClient(Uri service_url, Sdk.Core.ILogContext context, HttpMessageHandler authentication_handler)
        {
            _http_client = new HttpClient(authentication_handler) { BaseAddress = service_url };
            // Formatting is applied only when arguments are given: ("{0} done", 3) logs "3 done",
            // while "a {b}" with no arguments is logged unchanged rather than throwing
            // FormatException.
            LoggerCallback = (log_level, message, args) => context.LogDebugMessage(log_level, args.Length == 0 ? message : string.Format(message, args));
            ExceptionLoggerCallback = context.LogException;
        }

        /// <summary>
        /// A null callback turns logging off; no arguments are passed, so the message is never
        /// formatted.
        /// </summary>
        public void LogMessage(LogLevel log_level, string message)
        {
            LoggerCallback?.Invoke(log_level, message);
        }

        public void LogException(LogLevel log_level, Exception ex, bool log_inner_exceptions = false)
        {
            ExceptionLoggerCallback?.Invoke(log_level, ex, log_inner_exceptions);
        }

        /// <summary>
        /// Cancels what is pending and drops the connection; later calls fail.
        /// </summary>
        public void Disconnect()
        {
            _http_client.Dispose();
        }

        public void Dispose()
        {
            Disconnect();
        }

        #region Configuration tab

        public Task<ClientResult<string>> HelloAsync()
        {
            return GetAsync<string>("api/hello");
        }

        #endregion

        #region User Actions

        public Task<ClientResult<List<User>>> SearchUsersAsync(string query = "", int max_results = 0)
        {
            // Url keeps only non-empty values: SearchUsersAsync("bob", 0) requests
            // api/users?query=bob&maxResults=0, because 0 is neither null nor an empty string.
            return GetAsync<List<User>>(Url("api/users", "query", query, "maxResults", max_results));
        }

        public Task<ClientResult<User>> GetUserAsync(string user_id)
        {
            // Ids are escaped as a single path segment: "a/b c" becomes api/users/a%2Fb%20c, and
            // null becomes an empty segment.
            return GetAsync<User>("api/users/" + Escape(user_id));
        }

        public Task<ClientResult<User>> GetUserByEmailAsync(string email_address)
        {
            return GetAsync<User>("api/emails/" + Escape(email_address));
        }

        public Task<ClientResult<List<Group>>> GetGroupsAsync(string query = "", int max_results = 0)
        {
            return GetAsync<List<Group>>(Url("api/groups", "query", query, "maxResults", max_results));
        }

        public Task<ClientResult<List<string>>> GetGroupsMembersEmailsAsync(string group_id)
        {
            return GetAsync<List<string>>("api/groups/" + Escape(group_id) + "/emails");
        }

        public Task<ClientResult<List<Role>>> GetRolesAsync(string query = "", int max_results = 0)
        {
            return GetAsync<List<Role>>(Url("api/roles", "query", query, "maxResults", max_results));
        }

        public Task<ClientResult<Role>> GetRoleByIdAsync(string role_id)
        {
            return GetAsync<Role>("api/roles/" + Escape(role_id));
        }

        public Task<ClientResult<List<Security>>> GetSecuritiesAsync(string query, string role_filter = "", int max_results = 0)
        {
            return GetAsync<List<Security>>(Url("api/securities", "query", query, "role", role_filter, "maxResults", max_results));
        }

        public Task<ClientResult<List<Parameter>>> GetParametersAsync(string group_code = "", string param_code = "", string search_desc = "", int max_results = 0)
        {
            return GetAsync<List<Parameter>>(Url("api/parameters", "group", group_code, "code", param_code, "search", search_desc, "maxResults", max_results));
        }

        #endregion

        #region Dictionaries

        public Task<ClientResult<QuaviZoDictionary>> GetDocumentTypesAsync()
        {
            return GetAsync<QuaviZoDictionary>("api/dictionaries/doctypes");
        }

        public Task<ClientResult<List<string>>> GetSummariesAsync()
        {
            return GetAsync<List<string>>("api/summaries");
        }

        public Task<ClientResult<QuaviZoDictionary>> GetDocumentStatusesAsync()
        {
            return GetAsync<QuaviZoDictionary>("api/dictionaries/statuses");
        }

        public Task<ClientResult<QuaviZoDictionary>> GetContentTypesAsync()
        {
            return GetAsync<QuaviZoDictionary>("api/dictionaries/contenttypes");
        }

        #endregion

        #region Folder Actions

        public Task<ClientResult<List<Folder>>> SearchFoldersAsync(string search_term = "", bool active_only = true, int max_results = 0)
        {
            // Url never drops a bool, so activeOnly is sent as true or false on every search.
            return GetAsync<List<Folder>>(Url("api/folders", "query", search_term, "activeOnly", active_only, "maxResults", max_results));
        }

        /// <summary>
        /// An empty parent id gives the top-level folders.
        /// </summary>
        public async Task<ClientResult<List<Folder>>> GetFoldersAsync(string parent_id = "")
        {
            // With the default empty parent id the query keeps only the flag, giving
            // api/children?records=false; only the folder part of the listing is returned.
            var result = await GetAsync<FolderChildren>(Url("api/children", "parentId", parent_id, "records", false)).ConfigureAwait(false);
            return result.Success ? ClientResult<List<Folder>>.Ok(result.Value.Folders) : ClientResult<List<Folder>>.Error(result);
        }

        /// <summary>
        /// A folder is found by its RecId, FolderId or FolderNumber.
        /// </summary>
        public Task<ClientResult<Folder>> GetFolderAsync(string folder_id)
        {
            // An empty id would otherwise request api/folders/ with no id segment, so the error is
            // returned without sending a request.
            if (string.IsNullOrEmpty(folder_id))
                return Task.FromResult(ClientResult<Folder>.Error("No folder id given"));
            return GetAsync<Folder>("api/folders/" + Escape(folder_id));
        }

        public async Task<ClientResult<List<IFolderChildren>>> GetFolderChildrenAsync(string folder_id, bool browsing_files = true)
        {
            // browsing_files is sent as the records query flag, and All lists the folders before
            // the records.
            var result = await GetAsync<FolderChildren>(Url("api/children", "parentId", folder_id, "records", browsing_files)).ConfigureAwait(false);
            return result.Success ? ClientResult<List<IFolderChildren>>.Ok(result.Value.All) : ClientResult<List<IFolderChildren>>.Error(result);
        }

        public Task<ClientResult<List<Folder>>> GetUserFavouriteFoldersAsync(string folder_number = "", string folder_name = "", string keywords = "", int max_results = 0)
        {
            return GetAsync<List<Folder>>(Url("api/favourites", "folderNo", folder_number, "folderName", folder_name, "keywords", keywords, "maxResults", max_results));
        }

        public Task<ClientResult<List<Folder>>> SearchUserFavouriteFoldersAsync(string search_term = "", int max_results = 0)
        {
            return GetAsync<List<Folder>>(Url("api/favourites", "query", search_term, "maxResults", max_results));
        }

        public Task<ClientResult<List<Folder>>> SearchFoldersByKeywordsAsync(string keywords = "")
        {
            return GetAsync<List<Folder>>(Url("api/folders", "keywords", keywords));
        }

        #endregion

        #region Record Actions

        public Task<ClientResult<List<Record>>> SearchRecordsAsync(string search_term = "", int max_results = 0)
        {
            return GetAsync<List<Record>>(Url("api/records", "query", search_term, "maxResults", max_results));
        }

        public async Task<ClientResult<List<IFolderChildren>>> SearchRecordsOrDocumentsAsync(string search_term = "", int max_results = 0)
        {
            var result = await GetAsync<FolderChildren>(Url("api/search", "query", search_term, "maxResults", max_results)).ConfigureAwait(false);
            return result.Success ? ClientResult<List<IFolderChildren>>.Ok(result.Value.All) : ClientResult<List<IFolderChildren>>.Error(result);
        }

        public Task<ClientResult<Record>> GetRecordAsync(string record_id)
        {
            return GetAsync<Record>("api/records/" + Escape(record_id));
        }

        public Task<ClientResult<List<Attachment>>> GetAttachmentsAsync(string record_id)
        {
            return GetAsync<List<Attachment>>("api/records/" + Escape(record_id) + "/attachments");
        }

        #endregion

        #region File Actions

        /// <summary>
        /// Writes the file into the output directory under the name that the service gives it.
        /// </summary>
        public async Task<ClientResult<string>> DownloadFileAsync(string file_id, string output_directory)
        {
            try
            {
                using (var response = await _http_client.GetAsync("api/files/" + Escape(file_id)).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        return ClientResult<string>.Error(await ReadErrorAsync(response).ConfigureAwait(false));

                    // The name comes from the Content-Disposition header with its quotes removed,
                    // or from the file id when there is no header name. Path.GetFileName keeps
                    // only the last segment, so "sub\x.pdf" is written as x.pdf in
                    // output_directory.
                    var file_name = Path.GetFileName(response.Content.Headers.ContentDisposition?.FileName?.Trim('"') ?? file_id);
                    var file_path = Path.Combine(output_directory, file_name);
                    // WriteAllBytes replaces any existing file of the same name.
                    File.WriteAllBytes(file_path, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                    LogMessage(LogLevel.Debug, $"Downloaded file '{file_id}' to '{file_path}'");
                    return ClientResult<string>.Ok(file_path);
                }
            }
            catch (Exception ex)
            {
                LogException(LogLevel.Error, ex);
                return ClientResult<string>.Error(ex.Message);
            }
        }

        public Task<ClientResult<string>> DownloadFileAsync(Record record, string output_directory)
        {
            return DownloadFileAsync(record.RecId, output_directory);
        }

        public Task<ClientResult<string>> DownloadFileAsync(Attachment attachment, string output_directory)
        {
            return DownloadFileAsync(attachment.RecId, output_directory);
        }

        /// <summary>
        /// Downloads the folder's files that match a download wildcard (all, when there are none),
        /// then deletes on the service those of them that match a delete wildcard.
        /// </summary>
        public async Task<ClientResult<IList<string>>> DownloadFilesAsync(
            string folder_id, string download_matching_wildcards, string delete_matching_wildcards, string output_directory, int file_count_limit)
        {
            // Only records among the children are considered; folders are skipped. A record with a
            // null name is matched as an empty string.
            var children = await GetFolderChildrenAsync(folder_id, true).ConfigureAwait(false);
            if (!children.Success)
                return ClientResult<IList<string>>.Error(children);

            var download_patterns = WildcardPatterns(download_matching_wildcards);
            var delete_patterns = WildcardPatterns(delete_matching_wildcards);
            var records = children.Value.OfType<Record>()
                .Where(x => download_patterns.Count == 0 || download_patterns.Any(p => p.IsMatch(x.Name ?? "")));
            // A limit of 0 or less means no limit. It applies after filtering, so a limit of 2
            // takes the first two matching records.
            if (file_count_limit > 0)
                records = records.Take(file_count_limit);

            IList<string> downloaded = new List<string>();
            // Records are handled one at a time. The first failed download or delete returns an
            // error, leaving files already written on disk and records already deleted on the
            // service.
            foreach (var record in records.ToList())
            {
                var download = await DownloadFileAsync(record, output_directory).ConfigureAwait(false);
                if (!download.Success)
                    return ClientResult<IList<string>>.Error(download);
                downloaded.Add(download.Value);

                // A record is deleted only after its own download succeeded. With no delete
                // wildcards nothing is deleted, because Any over an empty list is false.
                if (delete_patterns.Any(p => p.IsMatch(record.Name ?? "")))
                {
                    var deleted = await SendAsync<string>(new HttpRequestMessage(HttpMethod.Delete, "api/records/" + Escape(record.RecId))).ConfigureAwait(false);
                    if (!deleted.Success)
                        return ClientResult<IList<string>>.Error(deleted);
                }
            }

            return ClientResult<IList<string>>.Ok(downloaded);
        }

        /// <summary>
        /// Sends the file and the record's metadata; the reply's message is the new document id.
        /// </summary>
        public async Task<ClientResult<string>> UploadFileAsync(string file_path, Models.Create.Record record = null)
        {
            try
            {
                // The metadata part, JSON in UTF-8, is added only for a non-null record. The whole
                // file is read into memory and sent as the part named file, under the file's own
                // name.
                var content = new MultipartFormDataContent();
                if (record != null)
                    content.Add(new StringContent(JsonConvert.SerializeObject(record), Encoding.UTF8, "application/json"), "metadata");
                content.Add(new ByteArrayContent(File.ReadAllBytes(file_path)), "file", Path.GetFileName(file_path));

                using (var response = await _http_client.PostAsync("api/records", content).ConfigureAwait(false))
                {
                    // A 401 is read as an error body. For any other status the body is parsed as a
                    // reply, and success depends on the reply's type, not on the status code.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        return ClientResult<string>.Error(await ReadErrorAsync(response).ConfigureAwait(false));

                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // MessageHolderConverter chooses the reply type, and only a PostResponse
                    // counts as success.
                    var reply = JsonConvert.DeserializeObject<IMessageHolder>(body, new MessageHolderConverter());
                    if (reply is PostResponse)
                        return ClientResult<string>.Ok(reply.Message);
                    // A reply that is null or has no message falls back to the status code and
                    // reason, e.g. "500 Internal Server Error".
                    return ClientResult<string>.Error(reply?.Message ?? $"{(int)response.StatusCode} {response.ReasonPhrase}");
                }
            }
            catch (Exception ex)
            {
                LogException(LogLevel.Error, ex);
                return ClientResult<string>.Error(ex.Message);
            }
        }

        #endregion

        #region Private Methods

        private Task<ClientResult<T>> GetAsync<T>(string path)
        {
            return SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, path));
        }

        /// <summary>
        /// Disposes both the request and the response. A non-success status gives the parsed error
        /// message, a success body is deserialized as T, and any exception, including a body that
        /// fails to deserialize, is logged and returned as an error.
        /// </summary>
        private async Task<ClientResult<T>> SendAsync<T>(HttpRequestMessage request)
        {
            try
            {
                LogMessage(LogLevel.Trace, $"{request.Method} {request.RequestUri}");
                using (request)
                using (var response = await _http_client.SendAsync(request).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        return ClientResult<T>.Error(await ReadErrorAsync(response).ConfigureAwait(false));
                    return ClientResult<T>.Ok(JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false)));
                }
            }
            catch (Exception ex)
            {
                LogException(LogLevel.Error, ex);
                return ClientResult<T>.Error(ex.Message);
            }
        }

        /// <summary>
        /// The message of the service's error body: Unauthorised for a 401, OtherError otherwise.
        /// </summary>
        private static async Task<string> ReadErrorAsync(HttpResponseMessage response)
        {
            // A body that is not valid JSON is ignored, as is a parsed body without a message.
            // Either case falls back to the status code and reason, e.g. "404 Not Found".
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            string message = null;
            try
            {
                message = response.StatusCode == HttpStatusCode.Unauthorized
                    ? JsonConvert.DeserializeObject<Unauthorised>(body)?.ErrorDescription
                    : JsonConvert.DeserializeObject<OtherError>(body)?.Message;
            }
            catch (JsonException)
            {
            }

            return message ?? $"{(int)response.StatusCode} {response.ReasonPhrase}";
        }

        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// The path with a query of the name and value pairs that have a value.
        /// </summary>
        private static string Url(string path, params object[] names_and_values)
        {
            var query = new List<string>();
            // Reads the arguments as name and value pairs, and a trailing name without a value is
            // ignored. Null and empty-string values are skipped, bools are written as lower-case
            // true or false rather than ToString's True, and other values are written via ToString
            // and then escaped. Example: Url("api/roles", "query", "a b", "maxResults", 5) gives
            // api/roles?query=a%20b&maxResults=5; when every value is skipped, the path comes back
            // unchanged.
            for (int i = 0; i + 1 < names_and_values.Length; i += 2)
            {
                var value = names_and_values[i + 1];
                if (value != null && !"".Equals(value))
                    query.Add(names_and_values[i] + "=" + Escape(value is bool b ? (b ? "true" : "false") : value.ToString()));
            }

            return query.Count == 0 ? path : path + "?" + string.Join("&", query);
        }

        /// <summary>
        /// '|'-separated wildcards with * and ?, matched without regard to case.
        /// </summary>
        private static List<Regex> WildcardPatterns(string wildcards)
        {
            // Each entry is trimmed and regex-escaped, then the escaped * and ? are turned back
            // into .* and ., and the result is anchored at both ends. Example: " *.pdf|inv?.txt "
            // gives ^.*\.pdf$ and ^inv.\.txt$. Blank entries and a null string give no patterns.
            return (wildcards ?? "").Split('|')
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => new Regex("^" + Regex.Escape(x.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase))
                .ToList();
        }

        #endregion
    }
}
