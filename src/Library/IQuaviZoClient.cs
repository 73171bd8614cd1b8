/*
 * Defines the contract for a client of the QuaviZo service: logging hooks, a connection flag with
 * disconnect, and asynchronous lookups of users, groups, roles, securities, parameters,
 * dictionaries, folders, records and attachments, plus file download and upload. Every service
 * call returns a task wrapping a ClientResult, so callers await it and then inspect the result.
 */
namespace PriraTor.Connectors.FentaRen.QuaviZo.Library
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    
    using PriraTor.Connectors.Sdk.Core;
    using Models;
    using Models.Read;

    #region Delegates

    /// <summary>
    /// Deferred operation with no arguments whose awaited ClientResult carries no value.
    /// </summary>
    public delegate Task<ClientResult> ParamsAction();

    /// <summary>
    /// Same as ParamsAction, but the ClientResult carries a value of type T.
    /// </summary>
    public delegate Task<ClientResult<T>> ParamsAction<T>();

    /// <summary>
    /// Deferred operation taking a file path and a download path and returning a value-less
    /// ClientResult.
    /// </summary>
    public delegate Task<ClientResult> ParamsActionAmend<T>(string file_path, string download_path);

    #endregion

    /// <summary>
    /// Extends IDisposable, so implementations are expected to be disposed; Disconnect is a
    /// separate member of the contract.
    /// </summary>
    public interface IQuaviZoClient : IDisposable
    {
        #region Attributes

        /// <summary>
        /// Settable at any time, so implementations can have their logging sink swapped after
        /// construction.
        /// </summary>
        ClientLogger LoggerCallback { get; set; }

        ClientExceptionLogger ExceptionLoggerCallback { get; set; }

        bool IsConnected { get; }

        #endregion

        void LogMessage(LogLevel log_level, string message);

        /// <summary>
        /// Inner exceptions are passed on only when the flag is set, since it defaults to false.
        /// </summary>
        void LogException(LogLevel log_level, Exception ex, bool log_inner_exceptions = false);

        void Disconnect();

        #region Configuration tab

        Task<ClientResult<string>> HelloAsync();

        #endregion

        #region User Actions

        /// <summary>
        /// Default argument values declared on an interface apply only when calling through an
        /// IQuaviZoClient reference, not through the concrete class.
        /// </summary>
        Task<ClientResult<List<User>>> SearchUsersAsync(string query = "", int max_results = 0);

        Task<ClientResult<User>> GetUserAsync(string user_id);

        Task<ClientResult<User>> GetUserByEmailAsync(string email_address);

        Task<ClientResult<List<Group>>> GetGroupsAsync(string query = "", int max_results = 0);

        Task<ClientResult<List<string>>> GetGroupsMembersEmailsAsync(string group_id);

        Task<ClientResult<List<Role>>> GetRolesAsync(string query = "", int max_results = 0);

        Task<ClientResult<Role>> GetRoleByIdAsync(string role_id);

        Task<ClientResult<List<Security>>> GetSecuritiesAsync(string query, string role_filter = "", int max_results = 0);

        Task<ClientResult<List<Parameter>>> GetParametersAsync(string group_code="", string param_code="", string search_desc="", int max_results = 0);
        #endregion

        #region Dictionaries

        Task<ClientResult<QuaviZoDictionary>> GetDocumentTypesAsync();

        Task<ClientResult<List<string>>> GetSummariesAsync();

        Task<ClientResult<QuaviZoDictionary>> GetDocumentStatusesAsync();

        Task<ClientResult<QuaviZoDictionary>> GetContentTypesAsync();

        #endregion

        #region Folder Actions

        Task<ClientResult<List<Folder>>> SearchFoldersAsync(string search_term = "", bool active_only = true, int max_results = 0);

        Task<ClientResult<List<Folder>>> GetFoldersAsync(string parent_id = "");

        Task<ClientResult<Folder>> GetFolderAsync(string folder_id);

        /// <summary>
        /// The list can mix item types that share RecId and ParentRecId through IFolderChildren;
        /// callers must type-test each item to reach its concrete type.
        /// </summary>
        Task<ClientResult<List<IFolderChildren>>> GetFolderChildrenAsync(string folder_id, bool browsing_files = true);

        Task<ClientResult<List<Folder>>> GetUserFavouriteFoldersAsync(string folder_number = "", string folder_name = "", string keywords = "", int max_results = 0);

        Task<ClientResult<List<Folder>>> SearchUserFavouriteFoldersAsync(string search_term = "", int max_results = 0);

        Task<ClientResult<List<Folder>>> SearchFoldersByKeywordsAsync(string keywords = "");

        #endregion

        #region Record Actions

        Task<ClientResult<List<Record>>> SearchRecordsAsync(string search_term = "", int max_results = 0);

        Task<ClientResult<List<IFolderChildren>>> SearchRecordsOrDocumentsAsync(string search_term = "", int max_results = 0);

        Task<ClientResult<Record>> GetRecordAsync(string record_id);

        Task<ClientResult<List<Attachment>>> GetAttachmentsAsync(string record_id);

        #endregion

        #region File Actions

        Task<ClientResult<string>> DownloadFileAsync(string file_id, string output_directory);
        
        Task<ClientResult<string>> DownloadFileAsync(Record record, string output_directory);

        Task<ClientResult<string>> DownloadFileAsync(Attachment attachment, string output_directory);

        /// <summary>
        /// Unlike the single-file overloads, this returns a list of strings.
        /// </summary>
        Task<ClientResult<IList<string>>> DownloadFilesAsync(
            string folder_id, string download_matching_wildcards, string delete_matching_wildcards, string output_directory, int file_count_limit);

        /// <summary>
        /// This Record is fully qualified from the Create namespace, which is not imported, so it
        /// is a different type from the unqualified Record taken by DownloadFileAsync.
        /// </summary>
        Task<ClientResult<string>> UploadFileAsync(string file_path, Models.Create.Record record = null);

        #endregion
       
    }
}
