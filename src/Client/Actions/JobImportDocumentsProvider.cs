/*
 * Downloads documents from a configured QuaviZo folder into the job's target folder through one
 * client call. That call receives the file names to import, the file names to delete and a
 * per-session count limit. SettingDefinitions registers a hidden form-position setting, the
 * import-folder browse setting and the file limit, and hooks OnBrowseSetting so the folder can be
 * picked from a folder window. ImportDocuments and OnBrowseSetting both load their values through
 * the nested Settings class and create a client through the shared Connector, stopping early if
 * that fails. No window is shown during the import itself.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.FentaRen.QuaviZo.UI;
using PriraTor.Connectors.Sdk.Extensions;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    /// <summary>
    /// Registers the class as the "ImportDocuments" action.
    /// </summary>
    [ActionDescriptor("ImportDocuments",
        "Import Documents",
        Description = "Import Documents for processing.")]
    class JobImportDocumentsProvider : IJobImportDocuments
    {
        #region Local Classes

        /// <summary>
        /// Holds the setting IDs and the values loaded from one ISettings. A new instance is
        /// created on each call.
        /// </summary>
        private class Settings
        {
            public const string FORM_POSITION = "FormPosition";
            public const string FILE_LIMIT_PROPERTY_ID = "FileCountLimit";
            public const string IMPORT_FOLDER_PARAM_ID = "ImportFolder";
            public ISetting FormPosition { get; private set; }
            public string ImportFolder { get; private set; }
            public int FileCountLimit { get; private set; }

            public void Load(ISettings action_settings)
            {
                FormPosition = action_settings[FORM_POSITION];
                // Passes 0 as the fallback to ValueAsInt32. The setting's own help text describes
                // 0 as unlimited.
                FileCountLimit = action_settings[FILE_LIMIT_PROPERTY_ID].ValueAsInt32(0);
                string sf = action_settings[IMPORT_FOLDER_PARAM_ID].Value;
                // An empty folder setting is stored as null rather than "".
                ImportFolder = string.IsNullOrEmpty(sf) ? null : sf;
            }

            public static bool SettingDefinitions(IContext context, ISettings import_settings)
            {
                import_settings.AddTextSetting(FORM_POSITION, "Form Position", "", ConnectorTextBoxValidations.None, "", "", "");

                import_settings.AddBrowseSetting(IMPORT_FOLDER_PARAM_ID, "Import Folder", "Enter the folder on QuaviZo to import from.",
                    ConnectorBrowseButtons.Browse, ConnectorEditModes.Editable, "", "", "");

                // IntegersOnly validation with a default of "0" keeps the stored text in the
                // integer form that Load reads back.
                import_settings.AddTextSetting(FILE_LIMIT_PROPERTY_ID,
                    "File import limit", "Specify the maximum number of files to import per session, or leave as 0 for unlimited.",
                    ConnectorTextBoxValidations.IntegersOnly, "0", "", "");


                // Hide the none visible setting
                import_settings[FORM_POSITION].Visible = false;

                // Always returns true.
                return true;
            }
        }

        #endregion Local Classes

        // We will need the Connector instance to use it's InstanceSettings and any API wrappers
        private readonly Connector _connector;

        // custom constructor to save referencing to the Connector
        public JobImportDocumentsProvider(Connector connector)
        {
            _connector = connector;
        }

        public bool SettingDefinitions(IContext context, ISettings import_document_settings)
        {
            // Hooks the browse handler so the import folder's Browse button opens a folder window.
            import_document_settings.SettingBrowsing += OnBrowseSetting;
            return Settings.SettingDefinitions(context, import_document_settings);
        }

        /// <summary>
        /// Imports the document.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="connection_settings">The instance settings.</param>
        /// <param name="import_documents_settings">The import document settings.</param>
        /// <param name="files_to_import">the documents to import.</param>
        /// <param name="files_to_delete">the files to delete.</param>
        /// <param name="target_folder">The folder assigned to store processing.</param>
        /// <param name="returned_document_path">The returned document path.</param>
        /// <param name="document_references">The list references of current document.</param>
        public ActionResult ImportDocuments(IContext context, ISettings connection_settings, ISettings import_documents_settings, IEnumerable<string> files_to_import, IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path, IDocumentReferenceCollection document_references)
        {
            // Assigned up front because it is an out parameter. This action never sets a path, so
            // it stays null on every return.
            returned_document_path = null;
            try
            {
                var pars = new Settings();
                pars.Load(import_documents_settings);
                IQuaviZoClient quaviZoClient;
                if (!_connector.CreateClient(context, connection_settings, out quaviZoClient))
                    return ActionResult.Error;
                
                // Both lists are turned into "|"-separated strings for the client, so ["a.pdf",
                // "b.tif"] becomes "a.pdf|b.tif".
                string files = string.Join("|", files_to_import.NonNull());
                string filesToDelete = string.Join("|", files_to_delete.NonNull());
                // Blocks on the async download. The folder, both file strings, the target folder
                // and the count limit all go into this single call, so the client decides how the
                // limit and the deletions are applied.
                var downloaded = quaviZoClient.DownloadFilesAsync(pars.ImportFolder, files, filesToDelete, target_folder, pars.FileCountLimit).GetAwaiter().GetResult();
                if (downloaded.Success)
                {
                    context.LogDebugMessage(LogLevel.Debug, $"Download of files completed");
                    return ActionResult.Success;
                }
                // Only the Success flag is checked, and the message shown to the user is a fixed
                // text.
                context.LogUserErrorMessage($"Download of files from QuaviZo failed");
                return ActionResult.Error;
            }
            catch (System.Exception ex)
            {
                // Any exception is logged and shown to the user, and the action reports Error.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage($"ImportDocuments Ex: {ex.Message}");
                return ActionResult.Error;
            }
        }

        /// <summary>
        /// Handles Browse clicks. For the import folder setting, a folder window opens at the
        /// current value and the chosen folder's RecId becomes the new value.
        /// </summary>
        protected void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                var pars = new Settings();
                pars.Load(e.ActionSettings);

                IQuaviZoClient quaviZoClient;
                // A client is needed to list folders, so a failure here cancels the browse.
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
                        // This is the only return that leaves Cancel unset. Other setting IDs, a
                        // cancelled window and exceptions all reach the cancel below.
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
