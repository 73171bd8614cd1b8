/*
 * Shared base for browse actions that open a browse window and return the chosen item's
 * identifier. ShowBrowseDialog loads the field's settings into a Settings object, asks the
 * connector for a client, and passes both to the subclass's ShowWindow. If the client cannot be
 * created or anything throws, the result is Failed. SettingDefinitions registers a hidden
 * form-position setting and a root-folder browse setting, and it subscribes OnBrowseSetting so
 * that browsing that setting opens a folder picker. GetFieldValues always fails and
 * GetKfiFieldType always reports a browse dialog, so values come only through the dialog path.
 */
using System;
using System.Collections.Generic;

using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.FentaRen.QuaviZo.UI;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    internal abstract class KfiBrowseBaseProvider
    {
        internal readonly Connector _connector;

        public KfiBrowseBaseProvider(Connector connector)
            : base()
        {
            _connector = connector;
        }

        /// <summary>
        /// The handler is subscribed before the definitions are added; each call adds it again, so
        /// calling this twice on the same settings object fires OnBrowseSetting twice per browse.
        /// </summary>
        public virtual bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
        {
            kfi_field_settings.SettingBrowsing += OnBrowseSetting;

            return Settings.SettingDefinitions(context, kfi_field_settings);
        }

        /// <summary>
        /// The subclasses fill only display_values, so hidden data is always reported as absent.
        /// </summary>
        public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings,
            ISettings kfi_field_settings, out bool returns_hidden_data)
        {
            returns_hidden_data = false;
            return ActionResult.Success;
        }

        public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings,
            List<string> display_values, List<string> hidden_values)
        {
            // This fails every time, which matches the BrowseDialog type returned by
            // GetKfiFieldType; values are produced only by ShowBrowseDialog.
            return ActionResult.Failed;
        }

        public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
        {
            field_type = KfiFieldTypes.BrowseDialog;
            return ActionResult.Success;
        }

        public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings,
            List<string> display_values, List<string> hidden_values)
        {
            try
            {
                var settings = new Settings();
                settings.Load(kfi_field_settings);

                // If no client can be created, the subclass window is never shown and Failed is
                // returned without a user message from this method.
                if (!_connector.CreateClient(context, connection_settings, out IQuaviZoClient client))
                    return ActionResult.Failed;

                return ShowWindow(context, settings, client, display_values, hidden_values);
            }
            catch (Exception ex)
            {
                // Any exception from loading settings, creating the client or running the subclass
                // window is logged and shown to the user, then turned into Failed instead of being
                // rethrown.
                context.LogException(LogLevel.Basic, ex);

                context.LogUserErrorMessage("ShowBrowseDialog Ex: " + ex.Message);

                return ActionResult.Failed;
            }
        }

        /// <summary>
        /// Only a browse on the ROOT_FOLDER setting is handled: a folder picker opens at the root
        /// folder already entered, and a confirmed choice becomes the setting's new value. Every
        /// other path sets Cancel: another setting id, a closed window, a failed client or an
        /// exception.
        /// </summary>
        internal virtual void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                var settings = new Settings();
                // The settings are read from e.ActionSettings, the ones being edited, so the
                // picker starts from the root folder currently entered.
                settings.Load(e.ActionSettings);

                if (!_connector.CreateClient(e.Context, e.ConnectionSettings, out IQuaviZoClient client))
                {
                    e.Cancel = true;
                    return;
                }

                if (e.CurrentSetting.Id == Settings.ROOT_FOLDER)
                {
                    var presenter = new BrowseWindowPresenter(
                       new UI.QuaviZoBrowseWindowMediator(client, UI.BrowseTypes.FOLDER),
                       settings.RootFolder);

                    Library.Models.Read.Folder chosen_record = null;

                    e.Context.LogDebugMessage(LogLevel.Finer, "Showing Browse Form");

                    if (presenter.ShowBrowseWindow<BrowseWindowPresenter, Library.Models.Read.Folder>(
                       e.Context, settings.FormPosition,
                       out chosen_record) == true)
                    {
                        // The folder's RecId is stored here, while the folders browse action
                        // returns a folder's FolderNumber.
                        e.NewValue = chosen_record.RecId;

                        e.Context.LogDebugMessage(LogLevel.Finer, "Item returned = " + chosen_record.RecId);
                        // This early return skips the final Cancel, and it is the only exit that
                        // leaves Cancel unset.
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                e.Context.LogException(LogLevel.Basic, ex);

                e.Context.LogUserErrorMessage("OnBrowseSetting Ex: " + ex.Message);
            }

            e.Cancel = true;
        }

        protected abstract ActionResult ShowWindow(IContext context, Settings settings, IQuaviZoClient client, List<string> display_values, List<string> hidden_values);

        /// <summary>
        /// Typed view over the field's settings. Load must run before the properties are read,
        /// otherwise they are still null.
        /// </summary>
        protected class Settings
        {
            public const string FORM_POSITION = "FormPosition";
            public const string ROOT_FOLDER = "RootFolder";

            public ISetting FormPosition { get; private set; }
            public string RootFolder { get; private set; }

            public void Load(ISettings action_settings)
            {
                FormPosition = action_settings[FORM_POSITION];

                var x = action_settings[ROOT_FOLDER].Value;
                // An empty or null root folder becomes null, so the presenter receives either a
                // real folder id or null.
                RootFolder = string.IsNullOrEmpty(x) ? null : x;
            }

            public static bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
            {
                kfi_field_settings.AddTextSetting(FORM_POSITION, "Form Position", "");

                kfi_field_settings.AddBrowseSetting(
                    ROOT_FOLDER, "Start at folder",
                    "Select the folder to start at when browsing for a document or folder");

                // Form position is defined as a text setting but kept out of the user's view. It
                // is handed to the browse window as an ISetting.
                kfi_field_settings[FORM_POSITION].Visible = false;

                return true;
            }
        }
    }
}
