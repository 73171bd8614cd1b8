/*
 * Lets a user pick one attachment from a QuaviZo browse window and downloads it into the job's
 * target folder. It returns the file's local path and records the parent record ID and attachment
 * ID as document references. SettingDefinitions registers a hidden form-position setting and an
 * import-folder setting, and hooks OnBrowseSetting so the folder setting's Browse button opens a
 * folder picker. ImportDocument and OnBrowseSetting both read the current values through the
 * nested Settings class and then create a client through the shared Connector. If client creation
 * fails, either method stops before any window is shown.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.FentaRen.QuaviZo.UI;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    /// <summary>
    /// Registers the class as the "ImportDocument" action. Its only state is the Connector it is
    /// constructed with.
    /// </summary>
    [ActionDescriptor("ImportDocument",
        "Import Document",
        Description = "Import a Document for processing.")]
    class JobImportDocumentProvider : IJobImportDocument
    {
        #region Local Classes

        /// <summary>
        /// Holds the setting IDs and the values read from one ISettings. A fresh instance is
        /// created on each call, so nothing carries over between calls.
        /// </summary>
        private class Settings
        {
            public const string FORM_POSITION = "FormPosition";
            public const string IMPORT_FOLDER_PARAM_ID = "ImportFolder";
            public static readonly string[] IMPORT_FILE_TYPES = { "bmp", "gif", "jpg", "jp2", "tif", "tiff", "pdf", "png" };
            public static string FileTypes
            {
                get
                {
                    // Prefixes each extension with "*." and joins the results with "|", so {
                    // "bmp", "gif" } gives "*.bmp|*.gif".
                    return string.Join("|", IMPORT_FILE_TYPES.Select(x => "*." + x).ToList());
                }
            }
            public ISetting FormPosition { get; private set; }
            public string ImportFolder { get; private set; }

            /// <summary>
            /// Must run before FormPosition or ImportFolder is read, because both stay null until
            /// it does.
            /// </summary>
            public void Load(ISettings action_settings)
            {
                FormPosition = action_settings[FORM_POSITION];
                string sf = action_settings[IMPORT_FOLDER_PARAM_ID].Value;
                // An empty setting becomes null, so the browse window receives null rather than ""
                // as its start folder when no folder is configured.
                ImportFolder = string.IsNullOrEmpty(sf) ? null : sf;
            }

            /// <summary>
            /// Always returns true. The form position is added as a text setting so it can be
            /// stored, and is then hidden.
            /// </summary>
            public static bool SettingDefinitions(IContext context, ISettings import_settings)
            {
                import_settings.AddTextSetting(FORM_POSITION, "Form Position", "", ConnectorTextBoxValidations.None, "", "", "");

                import_settings.AddBrowseSetting(IMPORT_FOLDER_PARAM_ID, "Import Folder", "Enter the folder on QuaviZo to import from.", ConnectorBrowseButtons.Browse, ConnectorEditModes.Editable, "", "", "");

                // Hide the none visible setting
                import_settings[FORM_POSITION].Visible = false;

                return true;
            }
        }

        #endregion Local Classes

        // We will need the Connector instance to use it's InstanceSettings and any API wrappers
        private readonly Connector _connector;

        // custom constructor to save referencing to the Connector
        public JobImportDocumentProvider(Connector connector)
        {
            _connector = connector;
        }

        public bool SettingDefinitions(IContext context, ISettings import_document_settings)
        {
            // Subscribing here means that clicking Browse on the import folder setting reaches
            // OnBrowseSetting.
            import_document_settings.SettingBrowsing += OnBrowseSetting;
            return Settings.SettingDefinitions(context, import_document_settings);
        }

        /// <summary>
        /// Imports the document.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="connection_settings">The instance settings.</param>
        /// <param name="import_document_settings">The import document settings.</param>
        /// <param name="files_to_import">the files to import.</param>
        /// <param name="files_to_delete">the files to delete.</param>
        /// <param name="target_folder">The folder assigned to store processing.</param>
        /// <param name="returned_document_path">The returned document path.</param>
        public ActionResult ImportDocument(IContext context, ISettings connection_settings, ISettings import_document_settings, IEnumerable<string> files_to_import, IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path, IDocumentReferenceCollection document_references)
        {
            // The out parameter is assigned first so that every return, including the one in the
            // catch, leaves it defined. It stays null unless a download succeeds.
            returned_document_path = null;
            try
            {
                var pars = new Settings();
                pars.Load(import_document_settings);

                IQuaviZoClient quaviZoClient;
                if (!_connector.CreateClient(context, connection_settings, out quaviZoClient))
                    return ActionResult.Error;

                // The window lists attachments and opens at the configured import folder, or with
                // no start folder when ImportFolder is null.
                var windowPresenter = new BrowseWindowPresenter(new QuaviZoBrowseWindowMediator(quaviZoClient, BrowseTypes.ATTACHMENT), pars.ImportFolder);
                Attachment attachment = null;
                // Comparing with true treats false and null alike, so a closed or cancelled window
                // falls through to NotSet.
                if (DialogUtil.ShowBrowseWindow(windowPresenter, context, pars.FormPosition, out attachment) == true)
                {
                    context.LogDebugMessage(LogLevel.Debug, $"Item returned = {attachment.ParentRecId} | {attachment.RecId}");

                    // Blocks until the download finishes. GetAwaiter().GetResult() rethrows the
                    // failed task's own exception, which the catch below then logs.
                    var downloaded = quaviZoClient.DownloadFileAsync(attachment, target_folder).GetAwaiter().GetResult();
                    if (downloaded.Success)
                    {
                        returned_document_path = downloaded.Value;
                        context.LogDebugMessage(LogLevel.Debug, $"Download of file completed");

                        // Stores the parent record ID as a header reference and the attachment ID
                        // as a detail reference, passing each ID three times as the same value.
                        document_references.Add("RecordId", "Record ID",
                            attachment.ParentRecId, attachment.ParentRecId, attachment.ParentRecId,
                            DocumentReferenceTypes.Header);
                        document_references.Add("AttachmentId", "Attachment ID",
                            attachment.RecId, attachment.RecId, attachment.RecId,
                            DocumentReferenceTypes.Detail);

                        return ActionResult.Success;
                    }
                    // The client's error message is shown to the user, and no path is returned.
                    context.LogUserErrorMessage($"Download of file from QuaviZo failed - {downloaded.ErrorMessage}");
                    return ActionResult.Error;
                }
                // NotSet means the user chose nothing, which is kept distinct from Error.
                return ActionResult.NotSet;
            }
            catch (System.Exception ex)
            {
                // An exception from any step (settings, client, window or download) ends as Error,
                // with its message shown to the user.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage($"ImportDocument Ex: {ex.Message}");
                return ActionResult.Error;
            }
        }

        /// <summary>
        /// Runs when a Browse button is clicked for a setting. Only the import folder setting opens
        /// a window, and the chosen folder's RecId becomes the setting's new value.
        /// </summary>
        protected void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                var pars = new Settings();
                pars.Load(e.ActionSettings);

                IQuaviZoClient quaviZoClient;
                // Folders cannot be listed without a client, so the browse is cancelled
                // immediately.
                if (!_connector.CreateClient(e.Context, e.ConnectionSettings, out quaviZoClient))
                {
                    e.Cancel = true;
                    return;
                }

                if (e.CurrentSetting.Id == Settings.IMPORT_FOLDER_PARAM_ID)
                {
                    var windowPresenter = new BrowseWindowPresenter(new QuaviZoBrowseWindowMediator(quaviZoClient, BrowseTypes.FOLDER), pars.ImportFolder);
                    Folder folder = null;
                    e.Context.LogDebugMessage(LogLevel.Debug, $"Showing Browse Form");
                    if (DialogUtil.ShowBrowseWindow(windowPresenter, e.Context, pars.FormPosition, out folder) == true)
                    {
                        // This return is the only path that skips the cancel at the end. A
                        // different setting ID, a cancelled window and an exception all end with
                        // Cancel set.
                        e.NewValue = folder.RecId;
                        e.Context.LogDebugMessage(LogLevel.Debug, $"Item returned = {folder.RecId}");
                        return;
                    }
                }
            }
            catch (System.Exception ex)
            {
                e.Context.LogException(LogLevel.Error, ex);
                e.Context.LogUserErrorMessage($"OnBrowseSetting Ex: {ex.Message}");
            }

            // Don't allow QuaviZo to set the default
            e.Cancel = true;
        }
    }
}
