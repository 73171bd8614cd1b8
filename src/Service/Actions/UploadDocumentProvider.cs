/*
 * Implements a document upload action that declares a fixed set of built-in upload fields, reads
 * the values entered for them and uploads the file through a client built by the connector.
 * UploadDocumentAsync first asks the connector for a client and returns early if that fails, then
 * fills a Fields object with Load and turns it into a Record with LoadRecord, in that order,
 * because LoadRecord reads the properties Load sets. Only the CreateNew upload mode sends the
 * file. A successful upload adds the returned identifier as a document reference, while failures
 * and exceptions both come back as IndexingProcessFailed.
 */
using PriraTor.Connectors.FentaRen.QuaviZo.Utils.Extensions;
using PriraTor.Connectors.FentaRen.QuaviZo.Common;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Create;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Dtos.FileIndexPlugin;
using PriraTor.Connectors.Sdk.Service.Actions.Upload;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Service.Actions
{
    [ActionDescriptor("UploadDocument", "Upload Document", Description = "Upload a new document or revision.")]
    internal class UploadDocumentProvider : IUpload
    {
        /// <summary>
        /// Supplies the client used by UploadDocumentAsync, along with the status and errors
        /// returned when creating it fails.
        /// </summary>
        private readonly Connector _connector;

        public UploadDocumentProvider(Connector connector)
        {
            _connector = connector;
        }

        /// <summary>
        /// Always returns false, without reading or changing upload_settings.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            return false;
        }

        public async Task<ActionResult> GetBuiltinUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSetDefinition upload_field_set, CancellationToken cancellation_token)
        {
            // Although declared async, this awaits nothing and returns the static field
            // definitions synchronously.
            return Fields.GetBuiltinUploadFields(context, connection_settings, upload_settings, upload_field_set);
        }

        public async Task<ActionResult> GetCustomUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields, CancellationToken cancellation_token)
        {
            // Returns OK with no errors and leaves custom_fields untouched, so no custom upload
            // fields are added.
            return new ActionResult(StatusCodes.OK, null);
        }

        public async Task<ActionResult> UploadDocumentAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, CancellationToken cancellation_token)
        {
            IQuaviZoClient quavizo_client = null;

            try
            {
                // Create the QuaviZo client
                ActionResult result = _connector.CreateClient(context, connection_settings, client_authorisation, out quavizo_client);

                // Any non-OK status from client creation is passed straight back, with "Error
                // logging on" placed ahead of the errors CreateClient reported.
                if (result.Status != StatusCodes.OK)
                {
                    context.LogDebugMessage(LogLevel.Info, $"Error logging on");

                    return new ActionResult(result.Status, new[] { $"Error logging on" }.Concat(result.Errors));
                }

                // This stays null unless the upload mode is CreateNew; the null-conditional check
                // below then takes the failure branch, and the message ends after "Document Upload
                // failed - " with nothing following.
                ClientResult<string> upload_result = null;

                var fields = new Fields();
                // Load must run before LoadRecord, because LoadRecord copies the properties set
                // here and reads ReceivedDate.Value, which Load always assigns.
                fields.Load(upload_field_set);

                var record = fields.LoadRecord(upload_field_set);

                // Upload the file
                if (fields.UploadMode == UploadMode.CreateNew)
                {
                    context.LogDebugMessage(LogLevel.Verbose, $"Uploading document to QuaviZo");

                    upload_result = await quavizo_client.UploadFileAsync(document_path, record).ConfigureAwait(false);
                }

                // Set the result based on the upload result
                if (upload_result?.Success == true)
                {
                    context.LogDebugMessage(LogLevel.Verbose, $"Uploading document completed");

                    // Add the document reference
                    context.LogDebugMessage(LogLevel.Debug, $"Adding document reference: DocumentId={upload_result.Value}");

                    // The identifier returned by the upload is passed for all three value
                    // arguments of the reference stored under the key DOCID.
                    document_references.Add("DOCID", "Document ID", upload_result.Value, upload_result.Value, upload_result.Value, DocumentReferenceTypes.Id);

                    // Return success
                    return new ActionResult(StatusCodes.OK);
                }
                else
                {
                    // Return failed
                    return new ActionResult(StatusCodes.IndexingProcessFailed, $"Document Upload failed - {upload_result?.ErrorMessage}");
                }
            }
            catch (Exception ex)
            {
                // Every exception from client creation, field loading or the upload ends here, is
                // logged at Error level and is reported with the same status as a failed upload,
                // using the exception message as the error.
                context.LogException(LogLevel.Error, ex);

                return new ActionResult(StatusCodes.IndexingProcessFailed, ex.Message);
            }
        }

        /// <summary>
        /// Holds the built-in field names and types, declares those fields for the upload action,
        /// and converts the values a user entered into typed properties and then into a Record.
        /// </summary>
        private class Fields
        {
            internal const string FIELD_NAME_UPLOAD_MODE = "Upload Mode";
            internal const string FIELD_NAME_FOLDERS = "Folders";
            internal const string FIELD_NAME_DOCUMENT_TYPE = "Document Type";
            internal const string FIELD_NAME_CONTENT_TYPE = "Content Type";
            internal const string FIELD_NAME_MANAGERS = "Managers";
            internal const string FIELD_NAME_OWNERS = "Owners";
            internal const string FIELD_NAME_RECEIVED_DATE = "Received Date";
            internal const string FIELD_NAME_STATUS = "Status";
            internal const string FIELD_NAME_SUMMARY = "Summary";

            internal const string FIELD_TYPE_STRING = "String";
            internal const string FIELD_TYPE_BOOLEAN = "Boolean";
            internal const string FIELD_TYPE_CURRENCY = "Currency";
            internal const string FIELD_TYPE_DATE = "Date";
            internal const string FIELD_TYPE_DATETIME = "DateTime";
            internal const string FIELD_TYPE_EMAIL = "Email";
            internal const string FIELD_TYPE_FLOAT = "Float";
            internal const string FIELD_TYPE_INTEGER = "Integer";
            internal const string FIELD_TYPE_LONG = "Long";
            internal const string FIELD_TYPE_MENU = "Menu";
            internal const string FIELD_TYPE_URL = "URL";

            /// <summary>
            /// Separates multiple values within one field, with a space required on each side, so
            /// "Legal || Finance" splits into ["Legal", "Finance"] while "Legal ||Finance" stays as
            /// one entry.
            /// </summary>
            internal const string MULTIPLE_DELIMITER = " || ";

            /// <summary>
            /// Offered as the selectable types for every built-in field that GetBuiltinUploadFields
            /// declares.
            /// </summary>
            internal static readonly string[] FIELD_TYPES = new[] { FIELD_TYPE_STRING, FIELD_TYPE_BOOLEAN, FIELD_TYPE_CURRENCY, FIELD_TYPE_DATE, FIELD_TYPE_DATETIME, FIELD_TYPE_EMAIL, FIELD_TYPE_FLOAT, FIELD_TYPE_INTEGER, FIELD_TYPE_LONG, FIELD_TYPE_MENU, FIELD_TYPE_URL };
            internal static readonly string[] SYSTEM_FIELD_TYPES = new[] { FIELD_TYPE_STRING };
            
            /// <summary>
            ///     The upload mode that has been selected
            /// </summary>
            public UploadMode UploadMode { get; private set; }

            /// <summary>
            ///     The content type that has been selected
            /// </summary>
            public string ContentType { get; private set; }

            /// <summary>
            ///     The document type that has been selected
            /// </summary>
            public string DocumentType { get; private set; }

            public List<string> Folders { get; private set; }

            public List<string> Managers { get; private set; }

            public string Name { get; private set; }

            public string Notes { get; private set; }

            public List<string> Owners { get; private set; }

            public DateTime? ReceivedDate { get; private set; }

            public string Status { get; private set; }

            public string Summary { get; private set; }

            public string Information { get; private set; }

            /// <summary>
            ///     Load the fields from the action field set.
            /// </summary>
            /// <param name="action_field_set"></param>
            public void Load(IFieldSet action_field_set)
            {
                // Treats only null or empty values as missing, so a whitespace value such as "  "
                // for Status is returned as it stands, and the caller's Trim turns it into ""
                // rather than null.
                string GetFieldValue(string field_name, string default_value)
                {
                    var v = action_field_set.Fields[field_name].Value;

                    if (string.IsNullOrEmpty(v))
                    {
                        v = default_value;
                    }

                    return v;
                }

                // Get the field values
                if (!Enum.TryParse(GetFieldValue(FIELD_NAME_UPLOAD_MODE, ""), out UploadMode upload_mode))
                {
                    // An empty or unparseable Upload Mode falls back to CreateNew; Enum.TryParse
                    // without an ignoreCase argument is case-sensitive, so "createnew" also ends
                    // up here.
                    upload_mode = UploadMode.CreateNew;
                }

                UploadMode = upload_mode;

                // Only the outer whitespace of the whole value is trimmed, not each entry, so "A
                // || B" yields "A" and "B" only because the delimiter itself carries the spaces.
                var folders = GetFieldValue(FIELD_NAME_FOLDERS, null)?.Trim();
                // A blank field gives an empty list, so LoadRecord sends no folder entry.
                Folders = folders.NonNull().Split(new string[] { MULTIPLE_DELIMITER }, StringSplitOptions.RemoveEmptyEntries).ToList();

                ContentType = GetFieldValue(FIELD_NAME_CONTENT_TYPE, null)?.Trim();

                DocumentType = GetFieldValue(FIELD_NAME_DOCUMENT_TYPE, null)?.Trim();

                var managers = GetFieldValue(FIELD_NAME_MANAGERS, null)?.Trim();
                // Managers and Owners are split the same way as Folders and become empty lists
                // when blank, so LoadRecord leaves them out of the Record.
                Managers = managers.NonNull().Split(new string[] { MULTIPLE_DELIMITER }, StringSplitOptions.RemoveEmptyEntries).ToList();

                var owners = GetFieldValue(FIELD_NAME_OWNERS, null)?.Trim();
                Owners = owners.NonNull().Split(new string[] { MULTIPLE_DELIMITER }, StringSplitOptions.RemoveEmptyEntries).ToList();

                var receivedDate = GetFieldValue(FIELD_NAME_RECEIVED_DATE, null)?.Trim();

                if (!string.IsNullOrEmpty(receivedDate))
                {
                    try
                    {
                        // A date the converter rejects is silently ignored, which leaves
                        // ReceivedDate null here so that the DateTime.Today default below applies.
                        ReceivedDate = StringConverter.ConvertToDate(receivedDate);
                    }
                    catch { };
                }

                // Default to today if we didn't receive a date
                ReceivedDate = ReceivedDate ?? DateTime.Today;

                // Status and Summary, like ContentType and DocumentType, are trimmed, and a
                // missing value stays null.
                Status = GetFieldValue(FIELD_NAME_STATUS, null)?.Trim();

                Summary = GetFieldValue(FIELD_NAME_SUMMARY, null)?.Trim();
            }

            public static ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
            {
                // Users may pick any type from FIELD_TYPES and may enter field names beyond the
                // ones declared below.
                upload_field_set.AvailableFieldTypes = FIELD_TYPES;
                upload_field_set.AllowArbitraryFieldNameEntry = true;

                // Upload Mode is pre-filled with the display name of CreateNew; if Load cannot
                // parse that text it still falls back to CreateNew.
                var initValue = UploadMode.CreateNew.GetDisplayName();

                upload_field_set.AddField(FIELD_NAME_UPLOAD_MODE, initValue, true, FIELD_TYPES, FIELD_TYPE_STRING);
                upload_field_set.AddField(FIELD_NAME_FOLDERS, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, Upload.ValueRequiredTypes.Constant);
                upload_field_set.AddField(FIELD_NAME_CONTENT_TYPE, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, Upload.ValueRequiredTypes.Constant);
                // Document Type is the only field declared here with a non-empty default, the
                // constant "INT"; Received Date is the only one typed as DateTime.
                upload_field_set.AddField(FIELD_NAME_DOCUMENT_TYPE, "INT", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, Upload.ValueRequiredTypes.Constant);
                upload_field_set.AddField(FIELD_NAME_MANAGERS, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, Upload.ValueRequiredTypes.Constant);
                upload_field_set.AddField(FIELD_NAME_OWNERS, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, Upload.ValueRequiredTypes.Constant);
                upload_field_set.AddField(FIELD_NAME_RECEIVED_DATE, "", true, FIELD_TYPES, FIELD_TYPE_DATETIME, 0, 0, Upload.ValueRequiredTypes.Constant);
                upload_field_set.AddField(FIELD_NAME_STATUS, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, Upload.ValueRequiredTypes.Constant);
                upload_field_set.AddField(FIELD_NAME_SUMMARY, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, Upload.ValueRequiredTypes.Constant);

                return new ActionResult(StatusCodes.OK, null);
            }

            internal Record LoadRecord(IFieldSet action_field_set = null)
            {
                // The scalar values are copied as they are, and ReceivedDate.Value relies on Load
                // having set a date, either the parsed value or today.
                var result = new Record
                {
                    ContentType = this.ContentType,
                    DocType = this.DocumentType,
                    ReceivedDate = this.ReceivedDate.Value,
                    Status = this.Status,
                    Summary = this.Summary
                };

                // Each list is assigned only when it has entries, so an empty Folders, Managers or
                // Owners list leaves that Record property unassigned.
                if (this.Folders?.Any() == true)
                {
                    // Each folder string is wrapped in its own reference object through Value, so
                    // "A || B" produces two folder entries.
                    result.Folders = this.Folders.Select(x => new Library.Models.Read.UploadFolderReference { Value = x }).ToList();
                }

                if (this.Managers?.Any() == true)
                {
                    result.Managers = this.Managers.Select(x => new Library.Models.Read.Manager { Value = x }).ToList();
                }

                if (this.Owners?.Any() == true)
                {
                    result.Owners = this.Owners.Select(x => new Library.Models.Read.Owner { Value = x }).ToList();
                }

                return result;
            }
        }
    }
}
