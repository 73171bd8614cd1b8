/*
 * Provides a routed import action. It declares the action's settings and hooks a browse handler
 * that lets a user pick a source folder through a folder browse window. It then imports by asking
 * a client to download the requested files. Both the browse handler and the import reload the
 * action settings and build a fresh client on every call, so nothing but the connector is kept
 * between calls. SettingDefinitions has to run first, because it both defines the settings and
 * attaches the handler that later fills in the folder setting.
 */
using System;
using System.Collections.Generic;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using PriraTor.Connectors.FentaRen.QuaviZo.UI;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    [ActionDescriptor("RouteImportDocuments", "Route Import Documents", Description = "Import Documents using Routing.")]
    class RoutingImportDocumentsProvider : IRoutingImportDocuments
    {
        readonly Connector _connector;

        public RoutingImportDocumentsProvider(Connector connector)
        {
            _connector = connector;
        }


        public bool SettingDefinitions(IContext context, ISettings import_documents_settings)
        {
            // Attaching the handler here means a browse on any setting of this action reaches
            // OnBrowseSetting, which acts only on the import folder.
            import_documents_settings.SettingBrowsing += OnBrowseSetting;

            return Settings.SettingDefinitions(context, import_documents_settings);
        }

        /// <summary>
        /// Any path that does not assign a new value ends at the final cancel. That covers a failed
        /// client creation, a setting other than the folder, a dismissed window or an exception,
        /// and in each case the setting's value is left unchanged.
        /// </summary>
        void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                var action_settings = new Settings();
                action_settings.Load(e.ActionSettings);

                if (!_connector.CreateClient(e.Context, e.ConnectionSettings, out var client))
                {
                    e.Cancel = true;
                    return;
                }

                if (e.CurrentSetting.Id == Settings.IMPORT_FOLDER_PROPERTY_ID)
                {
                    // The browse window opens at the currently saved folder, which Load turns into
                    // null when the setting is empty.
                    var browser = new BrowseWindowPresenter(new QuaviZoBrowseWindowMediator(client, BrowseTypes.FOLDER),
                                                            action_settings.ImportFolder);

                    Folder browse_result = null;

                    e.Context.LogDebugMessage(LogLevel.Trace, "Showing Browse Form");
                    // Comparing with true means only a confirmed choice writes back. The chosen
                    // folder's RecId becomes the setting value, and the return skips the cancel
                    // below.
                    if (DialogUtil.ShowBrowseWindow(browser, e.Context, action_settings.FormPosition, out browse_result) == true)
                    {
                        e.NewValue = browse_result.RecId;
                        e.Context.LogDebugMessage(LogLevel.Trace, $"Item returned = {browse_result.RecId}");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                e.Context.LogException(LogLevel.Error, ex, false);
                e.Context.LogUserErrorMessage("OnBrowseSetting Ex: " + ex.Message);
            }

            e.Cancel = true;
        }

        public ActionResult ImportDocuments(IContext context, ISettings connection_settings, ISettings import_documents_settings,
                                            IEnumerable<string> files_to_import, IEnumerable<string> files_to_delete, string target_folder,
                                            out string returned_document_path, IDocumentReferenceCollection document_references)
        {
            // Assigned up front because it is an out parameter, and no later path changes it.
            returned_document_path = string.Empty;

            try
            {
                var action_settings = new Settings();
                action_settings.Load(import_documents_settings);

                if (!_connector.CreateClient(context, connection_settings, out var client))
                {
                    return ActionResult.Error;
                }

                // Both lists are flattened into pipe-separated strings, e.g. "a.pdf" and "b.pdf"
                // become "a.pdf|b.pdf", and an empty list gives an empty string.
                var files_string = string.Join("|", files_to_import.NonNull());
                var files_delete_string = string.Join("|", files_to_delete.NonNull());

                // The asynchronous download is waited on synchronously, so this call blocks until
                // it finishes. An unsuccessful result logs a user message and returns Error, while
                // thrown exceptions are handled by the catch below.
                var result = client.DownloadFilesAsync(action_settings.ImportFolder, files_string, files_delete_string,
                                                       target_folder, action_settings.FileCountLimit).GetAwaiter().GetResult();
                if (result.Success)
                {
                    return ActionResult.Success;
                }

                context.LogUserErrorMessage("Download of files from QuaviZo failed");
                return ActionResult.Error;
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex, false);
                context.LogUserErrorMessage("ImportDocuments Ex: " + ex.Message);
                return ActionResult.Error;
            }
        }

        /// <summary>
        /// A typed view over the action's settings whose key constants are shared by the
        /// definitions and by Load, so both refer to the same entries.
        /// </summary>
        class Settings
        {
            public const string FORM_POSITION = "FormPosition";
            public const string IMPORT_FOLDER_PROPERTY_ID = "ImportFolder";
            public const string FILE_LIMIT_PROPERTY_ID = "FileCountLimit";
            public ISetting FormPosition { get; private set; }

            public string ImportFolder { get; private set; }

            public int FileCountLimit { get; private set; }

            public void Load(ISettings action_settings)
            {
                FormPosition = action_settings[FORM_POSITION];

                var import_folder = action_settings[IMPORT_FOLDER_PROPERTY_ID].Value;
                // An empty stored folder is normalised to null, so the browse window and the
                // download see null rather than an empty string.
                ImportFolder = string.IsNullOrEmpty(import_folder) ? null : import_folder;

                // Falls back to 0 when the value cannot be read as a number, and the setting's
                // help text describes 0 as unlimited.
                FileCountLimit = action_settings[FILE_LIMIT_PROPERTY_ID].ValueAsInt32(0);
            }

            public static bool SettingDefinitions(IContext context, ISettings import_documents_settings)
            {
                import_documents_settings.AddTextSetting(FORM_POSITION, "Form Position", string.Empty);

                import_documents_settings.AddBrowseSetting(IMPORT_FOLDER_PROPERTY_ID, "Folder",
                                                           "Enter the folder on QuaviZo to import from.");

                // Numeric-only input with a default of "0" keeps the value readable by
                // ValueAsInt32.
                import_documents_settings.AddTextSetting(FILE_LIMIT_PROPERTY_ID, "File import limit", "Specify the maximum number of files to import per session, or leave as 0 for unlimited.", ConnectorTextBoxValidations.NumericOnly, "0");

                // The form position is kept as a hidden text setting and passed to the browse
                // window as its position.
                import_documents_settings[FORM_POSITION].Visible = false;
                return true;
            }
        }
    }
}
