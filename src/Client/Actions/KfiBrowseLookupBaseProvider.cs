/*
 * Shared base for lookup actions whose field can appear either as a drop-down list or as a browse
 * window. Each entry point builds its settings through GetSettings, which subclasses may override
 * to return a richer settings type. GetKfiFieldType reads the DisplayAsList checkbox to choose
 * List or BrowseDialog. GetFieldValues and ShowBrowseDialog each create a client from the
 * connector and then call the subclass's ShowList or ShowWindow. A failed client or any exception
 * gives Failed.
 */
using System;
using System.Collections.Generic;

using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;


namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    internal abstract class KfiBrowseLookupBaseProvider
    {
        internal readonly Connector _connector;

        public KfiBrowseLookupBaseProvider(Connector connector)
            : base()
        {
            _connector = connector;
        }

        /// <summary>
        /// No browse handler is subscribed here; only the form-position and list-mode settings are
        /// defined.
        /// </summary>
        public virtual bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
        {
            return BaseSettings.BaseSettingDefinitions(context, kfi_field_settings);
        }

        public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings,
            ISettings kfi_field_settings, out bool returns_hidden_data)
        {
            returns_hidden_data = false;
            return ActionResult.Success;
        }

        /// <summary>
        /// This is virtual so a subclass can load its own BaseSettings subtype. Its ShowList and
        /// ShowWindow overrides then receive that same instance and can cast it back.
        /// </summary>
        protected virtual BaseSettings GetSettings(IContext context, ISettings kfi_field_settings)
        {
            var s = new BaseSettings();
            s.Load(kfi_field_settings);
            return s;
        }

        public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings,
            List<string> display_values, List<string> hidden_values)
        {
            try
            {
                var settings = GetSettings(context, kfi_field_settings);

                // Both ShowList and ShowWindow need a client, so a failed creation stops either
                // path before any subclass code runs.
                if (!_connector.CreateClient(context, connection_settings, out IQuaviZoClient client))
                    return ActionResult.Failed;

                return ShowList(context, settings, client, display_values, hidden_values);
            }
            catch (Exception ex)
            {
                // Exceptions are logged, shown to the user with the method name as a prefix, and
                // mapped to Failed.
                context.LogException(LogLevel.Basic, ex);

                context.LogUserErrorMessage("GetFieldValues Ex: " + ex.Message);

                return ActionResult.Failed;
            }
        }

        public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
        {
            var settings = GetSettings(context, kfi_field_settings);
            // Example: with DisplayAsList checked the field type is List, which pairs with
            // GetFieldValues. With it unchecked the type is BrowseDialog, which pairs with
            // ShowBrowseDialog.
            field_type = settings.DisplayAsList
                ? KfiFieldTypes.List
                : KfiFieldTypes.BrowseDialog;

            return ActionResult.Success;
        }

        public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings,
            List<string> display_values, List<string> hidden_values)
        {
            try
            {
                var settings = GetSettings(context, kfi_field_settings);

                if (!_connector.CreateClient(context, connection_settings, out IQuaviZoClient client))
                    return ActionResult.Failed;

                return ShowWindow(context, settings, client, display_values, hidden_values);
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Basic, ex);

                context.LogUserErrorMessage("ShowBrowseDialog Ex: " + ex.Message);

                return ActionResult.Failed;
            }
        }

        protected abstract ActionResult ShowList(IContext context, BaseSettings settings, IQuaviZoClient client, List<string> display_values, List<string> hidden_values);

        protected abstract ActionResult ShowWindow(IContext context, BaseSettings settings, IQuaviZoClient client, List<string> display_values, List<string> hidden_values);

        protected class BaseSettings
        {
            public const string FORM_POSITION = "FormPosition";
            public const string DISPLAY_AS_LIST = "DisplayAsList";

            public ISetting FormPosition { get; private set; }
            public bool DisplayAsList { get; private set; }

            /// <summary>
            /// This is virtual so a derived settings class can call it first and then read its own
            /// extra settings.
            /// </summary>
            public virtual void Load(ISettings action_settings)
            {
                FormPosition = action_settings[FORM_POSITION];
                // The value comes from the checkbox's Checked state, the checkbox defined as
                // DISPLAY_AS_LIST in BaseSettingDefinitions.
                DisplayAsList = action_settings[DISPLAY_AS_LIST].Checked;
            }

            public static bool BaseSettingDefinitions(IContext context, ISettings kfi_field_settings)
            {
                kfi_field_settings.AddTextSetting(FORM_POSITION, "Form Position", "");

                kfi_field_settings.AddCheckBoxSetting(
                    DISPLAY_AS_LIST, "Display As List",
                    "Check this option to display keywords in a drop down list, or leave unchecked to display in search form (default)"
               );

                // The form position stays stored but hidden from the user, in the same way as the
                // document and folder browse settings.
                kfi_field_settings[FORM_POSITION].Visible = false;

                return true;
            }
        }

    }
}
