/*
 * Implements the upload action: it declares a hidden form-position setting and nine built-in
 * fields, fills those fields through pickers that query the service, and sends a file with the
 * fields' metadata. Each entry point rebuilds its state from the settings and field set it is
 * handed. Settings.Load and Fields.Load read the raw values, and Fields.LoadRecord then turns them
 * into the record that the client sends. BrowseStaticFieldValue and UploadDocument each ask the
 * connector for their own client and return an error result when that fails. Multi-valued fields
 * are joined and split with the same delimiter, so picker output turns back into lists at upload
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.FentaRen.QuaviZo.Common;
using PriraTor.Connectors.FentaRen.QuaviZo.UI;
using PriraTor.Connectors.FentaRen.QuaviZo.Utils.Extensions;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Create;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    [ActionDescriptor("UploadDocument", "Upload Document",
        Description = "Upload a New Document or Revised Document.")]
    internal class UploadDocumentProvider : IUploadDocument
    {
        /// <summary>
        /// Kept only to create a client at the start of each browse or upload call; no client is
        /// held between calls.
        /// </summary>
        private readonly Connector _connector;

        public UploadDocumentProvider(Connector connector)
        {
            _connector = connector;
        }

        #region Settings Definitions

        /// <summary>
        /// Wraps the action's settings by key; Load must run before FormPosition is read, because
        /// the property is null until then.
        /// </summary>
        private class Settings
        {
            private const string FORM_POSITION = "FormPosition";

            public ISetting FormPosition { get; private set; }

            public void Load(ISettings action_settings)
            {
                FormPosition = action_settings[FORM_POSITION];
            }

            public static bool SettingDefinitions(IContext context, ISettings upload_settings)
            {
                // The form position is a text setting with empty defaults that is hidden from the
                // user; BrowseStaticFieldValue hands it to the browse window.
                upload_settings.AddTextSetting(FORM_POSITION, "Form Position", "", ConnectorTextBoxValidations.None, "", "", "");
                upload_settings[FORM_POSITION].Visible = false;
                return true;
            }
        }

        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            return Settings.SettingDefinitions(context, upload_settings);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Holds the built-in field names and the values parsed from one field set. A new instance
        /// has every property null, so Load must run before LoadRecord, whose cast of ReceivedDate
        /// needs a value.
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

            /// <summary>
            /// Static fields initialised from constants, so declaration order does not matter;
            /// every built-in field is offered all eleven types.
            /// </summary>
            internal static readonly string[] FIELD_TYPES = { FIELD_TYPE_STRING, FIELD_TYPE_BOOLEAN, FIELD_TYPE_CURRENCY, FIELD_TYPE_DATE, FIELD_TYPE_DATETIME, FIELD_TYPE_EMAIL, FIELD_TYPE_FLOAT, FIELD_TYPE_INTEGER, FIELD_TYPE_LONG, FIELD_TYPE_MENU, FIELD_TYPE_URL };
            internal static readonly string[] SYSTEM_FIELD_TYPES = { FIELD_TYPE_STRING };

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

            public FentaRen.QuaviZo.Common.UploadMode UploadMode { get; private set; }

            public string ContentType { get; private set; }

            public string DocumentType { get; private set; }

            public List<string> Folders { get; private set; }

            public List<string> Managers { get; private set; }

            public List<string> Owners { get; private set; }

            public DateTime? ReceivedDate { get; private set; }

            public string Status { get; private set; }

            public string Summary { get; private set; }

            public void Load(IFieldSet action_field_set)
            {
                // Treats a null or empty value as missing and returns the default, so with a null
                // default the ?.Trim() calls below see null rather than an empty string.
                string GetFieldValue(string field_name, string default_value)
                {
                    string value = action_field_set.Fields[field_name].Value;
                    if (string.IsNullOrEmpty(value)) value = default_value;
                    return value;
                }

                // Parses the text as an enum member name, case-sensitive; empty or unknown text
                // falls back to CreateNew. Example: "Replace" gives Replace, and "" gives
                // CreateNew.
                if (!Enum.TryParse(GetFieldValue(FIELD_NAME_UPLOAD_MODE, ""), out FentaRen.QuaviZo.Common.UploadMode uploadMode))
                    uploadMode = FentaRen.QuaviZo.Common.UploadMode.CreateNew;

                UploadMode = uploadMode;

                string folders = GetFieldValue(FIELD_NAME_FOLDERS, null)?.Trim();
                // The separator must match the " || " used when a multi-select value is built in
                // BrowseStaticFieldValue. An empty field gives an empty list.
                Folders = folders.NonNull().Split(new [] { QuaviZoConstants.MULTIPLE_DELIMITER }, StringSplitOptions.RemoveEmptyEntries).ToList();

                ContentType = GetFieldValue(FIELD_NAME_CONTENT_TYPE, null)?.Trim();
                DocumentType = GetFieldValue(FIELD_NAME_DOCUMENT_TYPE, null)?.Trim();

                string managers = GetFieldValue(FIELD_NAME_MANAGERS, null)?.Trim();
                // Managers and owners are split the same way as folders; "u1 || u2" becomes ["u1",
                // "u2"].
                Managers = managers.NonNull().Split(new[] { QuaviZoConstants.MULTIPLE_DELIMITER }, StringSplitOptions.RemoveEmptyEntries).ToList();

                string owners = GetFieldValue(FIELD_NAME_OWNERS, null)?.Trim();
                Owners = owners.NonNull().Split(new[] { QuaviZoConstants.MULTIPLE_DELIMITER }, StringSplitOptions.RemoveEmptyEntries).ToList();

                string receivedDateString = GetFieldValue(FIELD_NAME_RECEIVED_DATE, null)?.Trim();
                if (!string.IsNullOrEmpty(receivedDateString))
                {
                    // Any conversion failure is swallowed, which leaves ReceivedDate null so the
                    // next step substitutes a date.
                    try
                    {
                        ReceivedDate = StringConverter.ConvertToDate(receivedDateString);
                    }
                    catch { }
                }

                // After Load, ReceivedDate is never null: an empty or unconvertible value becomes
                // DateTime.Today, the local date at midnight.
                ReceivedDate = ReceivedDate ?? DateTime.Today;


                Status = GetFieldValue(FIELD_NAME_STATUS, null)?.Trim();
                Summary = GetFieldValue(FIELD_NAME_SUMMARY, null)?.Trim();
            }

            /// <summary>
            /// Declares the built-in fields and their defaults. Upload Mode starts at CreateNew's
            /// display name and is the only Required field, Document Type starts at "INT", Received
            /// Date is typed DateTime, and the rest are strings that may be empty.
            /// </summary>
            public static ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
            {

                upload_field_set.AvailableFieldTypes = FIELD_TYPES;
                upload_field_set.AllowArbitraryFieldNameEntry = true;

                // Load reads this text back with Enum.TryParse, so the default has to be text that
                // parses to a member.
                string defaultUploadMode = FentaRen.QuaviZo.Common.UploadMode.CreateNew.GetDisplayName();

                upload_field_set.AddField(FIELD_NAME_UPLOAD_MODE, defaultUploadMode, true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Required, true);
                upload_field_set.AddField(FIELD_NAME_FOLDERS, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.EmptyAllowed, true);
                upload_field_set.AddField(FIELD_NAME_CONTENT_TYPE, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.EmptyAllowed, true);
                upload_field_set.AddField(FIELD_NAME_DOCUMENT_TYPE, "INT", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.EmptyAllowed, true);
                upload_field_set.AddField(FIELD_NAME_MANAGERS, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.EmptyAllowed, true);
                upload_field_set.AddField(FIELD_NAME_OWNERS, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.EmptyAllowed, true);
                upload_field_set.AddField(FIELD_NAME_RECEIVED_DATE, "", true, FIELD_TYPES, FIELD_TYPE_DATETIME, 0, 0, ValueRequiredTypes.EmptyAllowed, false);
                upload_field_set.AddField(FIELD_NAME_STATUS, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.EmptyAllowed, true);
                upload_field_set.AddField(FIELD_NAME_SUMMARY, "", true, FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.EmptyAllowed, false);

                return ActionResult.Success;
            }


            /// <summary>
            /// Creates and populates a <see cref="Library.Models.Create.Record"/> 
            /// with document metadata from this <see cref="Fields"/> instance.
            /// </summary>
            /// <param name="action_field_set"></param>
            /// <returns></returns>
            internal Library.Models.Create.Record LoadRecord(IFieldSet action_field_set = null)
            {
                
                // Scalar values are copied unchanged, nulls included. The ReceivedDate cast relies
                // on Load having set the value.
                var metadata = new Library.Models.Create.Record()
                {
                    ContentType = ContentType,
                    DocType = DocumentType,
                    ReceivedDate = (DateTime)ReceivedDate,
                    Status = Status,
                    Summary = Summary
                };

                // Each list is assigned only when it has entries, so an empty field leaves the
                // record's own default. Each entry wraps one string in Value, so ["F1", "F2"]
                // gives two folder references, F1 and F2.
                if (Folders?.Any() == true)
                    metadata.Folders = Folders.Select(x => new Library.Models.Read.UploadFolderReference() { Value = x }).ToList();

                if (Managers?.Any() == true)
                    metadata.Managers = Managers.Select(x => new Library.Models.Read.Manager() { Value = x }).ToList();

                if (Owners?.Any() == true)
                    metadata.Owners = Owners.Select(x => new Library.Models.Read.Owner() { Value = x }).ToList();


                return metadata;

            }
        }
        #endregion

        public ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
        {
            return Fields.GetBuiltinUploadFields(context, connection_settings, upload_settings, upload_field_set);
        }

        /// <summary>
        /// Custom fields are not offered for this action.
        /// </summary>
        public ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields)
        {
            return ActionResult.Unsupported;
        }

        /// <summary>
        /// Opens a picker for the named field and writes the choice into field_value. The current
        /// field set is parsed first so the folder browser can start at the folder already entered.
        /// Success means field_value was set. A cancelled picker, a failed service call or an
        /// unhandled field name ends at Unsupported, and an exception is logged and returns Error.
        /// </summary>
        public ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value)
        {
            try
            {
                var settings = new Settings();
                settings.Load(upload_settings);
                var fields = new Fields();
                fields.Load(current_field_set);

                if (!_connector.CreateClient(context, connection_settings, out var client))
                    return ActionResult.Error;

                switch (field_name)
                {
                    case Fields.FIELD_NAME_FOLDERS:
                    {
                        // The browser offers only folders and starts at the first entry of the
                        // current Folders value; it is given null when that list is empty.
                        var browseMediator = new QuaviZoBrowseWindowMediator(client, new[] { BrowseTypes.FOLDER });
                        var browser = new Sdk.UI.BrowseWindow.Presenters.BrowseWindowPresenter(browseMediator, fields.Folders?.FirstOrDefault());
                        // Only a true result counts as a choice. The chosen folder's FolderNumber,
                        // not its name, becomes the field value.
                        if (DialogUtil.ShowBrowseWindow(browser, context, settings.FormPosition, out Library.Models.Read.Folder currentFolder) == true)
                        {
                            field_value = currentFolder.FolderNumber;
                            context.LogDebugMessage(LogLevel.Debug, "Item returned = " + field_value);
                            return ActionResult.Success;
                        }
                        break;
                    }

                    case Fields.FIELD_NAME_UPLOAD_MODE:
                    {
                        // A null name means nothing was picked, and the case breaks out to
                        // Unsupported.
                        var result = UploadModeExtensions.PickUploadModeName(context);
                        if (result != null)
                        {
                            field_value = result;
                            context.LogDebugMessage(LogLevel.Debug, "Item returned = " + field_value);
                            return ActionResult.Success;
                        }
                        break;
                    }

                    case Fields.FIELD_NAME_CONTENT_TYPE:
                    {
                        // The service call is waited on synchronously. On failure its message is
                        // logged as a warning and no list is shown.
                        var result = client.GetContentTypesAsync().GetAwaiter().GetResult();
                        if (!result.Success) context.LogDebugMessage(LogLevel.Warning, result.ErrorMessage);
                        else
                        {
                            // Keys and values come from the same dictionary, and the pick relies
                            // on both lists having the same order. The list shows values and the
                            // field gets the key at the picked index, so picking the second entry
                            // writes keys[1].
                            List<string> keys = result.Value.Keys.ToList();
                            List<string> targets = result.Value.Values.ToList();

                            if (context.FormTools.ShowChooseFromListForm("Choose Content Type", "", targets, null, false, out IEnumerable<int> picked) == ActionResult.Success)
                            {
                                field_value = keys[picked.First()];
                                context.LogDebugMessage(LogLevel.Debug, "Item returned = " + field_value);
                                return ActionResult.Success;
                            }
                        }
                        break;
                    }

                    case Fields.FIELD_NAME_DOCUMENT_TYPE:
                    {
                        // Same key-for-value pick as for content types, here over the document
                        // type dictionary.
                        var result = client.GetDocumentTypesAsync().GetAwaiter().GetResult();
                        if (!result.Success) context.LogDebugMessage(LogLevel.Warning, result.ErrorMessage);
                        else
                        {
                            List<string> keys = result.Value.Keys.ToList();
                            List<string> targets = result.Value.Values.ToList();

                            if (context.FormTools.ShowChooseFromListForm("Choose Document Type", "", targets, null, false, out IEnumerable<int> picked) == ActionResult.Success)
                            {
                                field_value = keys[picked.First()];
                                context.LogDebugMessage(LogLevel.Debug, "Item returned = " + field_value);
                                return ActionResult.Success;
                            }
                        }
                        break;
                    }

                    case Fields.FIELD_NAME_MANAGERS:
                    case Fields.FIELD_NAME_OWNERS:
                    {
                        // Url drops the empty query but keeps the 0, so the request is
                        // api/users?maxResults=0.
                        var result = client.SearchUsersAsync("", 0).GetAwaiter().GetResult();
                        if (!result.Success) context.LogDebugMessage(LogLevel.Warning, result.ErrorMessage);
                        else
                        {
                            var users = result.Value;

                            var users_ids = users.Select(x => x.UserId).ToList();
                            var usersDisplay = users.Select(x => x.FullName).ToList();
                            // This list allows several choices. The picked indexes map to user
                            // ids, which are joined with the multi-value delimiter. Example:
                            // picking the first and third of users u1, u2 and u3 gives "u1 || u3",
                            // which Fields.Load later splits back into a list.
                            if (context.FormTools.ShowChooseFromListForm("Choose a User", "", usersDisplay, null, true, out IEnumerable<int> picked) == ActionResult.Success)
                            {
                                var pickedUsers = picked.Select(x => users_ids[x]);
                                field_value = string.Join(QuaviZoConstants.MULTIPLE_DELIMITER, pickedUsers);
                                context.LogDebugMessage(LogLevel.Debug, "Item returned = " + field_value);
                                return ActionResult.Success;
                            }
                        }    
                     
                        break;
                    }

                    case Fields.FIELD_NAME_STATUS:
                    {
                        // Same key-for-value pick as for content types, here over the document
                        // status dictionary.
                        var result = client.GetDocumentStatusesAsync().GetAwaiter().GetResult();
                        if (!result.Success) context.LogDebugMessage(LogLevel.Warning, result.ErrorMessage);
                        else
                        {
                            List<string> keys = result.Value.Keys.ToList();
                            List<string> targets = result.Value.Values.ToList();

                            if (context.FormTools.ShowChooseFromListForm("Choose Document Status", "", targets, null, false, out IEnumerable<int> picked) == ActionResult.Success)
                            {
                                field_value = keys[picked.First()];
                                context.LogDebugMessage(LogLevel.Debug, "Item returned = " + field_value);
                                return ActionResult.Success;
                            }
                        }
                        break;
                    }

                }

                return ActionResult.Unsupported;
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("BrowseStaticFieldValue Ex: " + ex.Message);
                return ActionResult.Error;
            }

        }

        /// <summary>
        /// Uploads the file at document_path with metadata built from the field set and, on
        /// success, records the returned document id as a document reference. A client that cannot
        /// be created, a failed upload or an exception gives Error.
        /// </summary>
        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            try
            {
                if (!_connector.CreateClient(context, connection_settings, out var client))
                    return ActionResult.Error;


                ClientResult<string> uploadResult = null;
                var timeoutInSeconds = 2;

                var settings = new Settings();
                settings.Load(upload_settings);
                var fields = new Fields();
                // Fields must be loaded before LoadRecord below, which depends on ReceivedDate
                // having been set.
                fields.Load(upload_field_set);

                // The progress item is disposed when the block ends, including on the error return
                // inside it.
                using (var progress = context.ProgressItems.CreateItem("Uploading file to FentaRen QuaviZo ... Please wait", "", timeoutInSeconds))
                {
                    progress.StatusMessage = $"Uploading document to QuaviZo";

                    var metadata = fields.LoadRecord(upload_field_set);

                    if (fields.UploadMode == Common.UploadMode.CreateNew)
                    {
                        uploadResult = client.UploadFileAsync(document_path, metadata).GetAwaiter().GetResult();
                    }
                    

                    if (uploadResult?.Success == true)
                    {
                        progress.Complete($"Uploading document completed");

                        //Add a document reference for index searching and manual pack creation
                        context.LogDebugMessage(LogLevel.System, $"Adding document reference: DocumentId=" + uploadResult.Value);
                        // The id returned by the service is passed in all three value positions of
                        // a text reference keyed DOCID.
                        document_references.Add("DOCID", "Document ID", uploadResult.Value, uploadResult.Value, uploadResult.Value, DocumentReferenceTypes.Text);
                    }
                    else
                    {
                        context.LogUserErrorMessage(uploadResult?.ErrorMessage);
                        return ActionResult.Error;
                    }
                        
                }

                if (uploadResult?.Success == true)
                    return ActionResult.Success;
                else
                    return ActionResult.Unsupported;

            }
            catch (Exception ex)
            {
                // The full exception goes to the log, and the user sees the method name with the
                // exception message.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage("UploadDocument Ex: " + ex.Message);
                return ActionResult.Error;
            }
        }
    }
}
