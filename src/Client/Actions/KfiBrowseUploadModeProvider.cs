/*
 * Browse action that lets the user pick an upload mode name from the host context instead of the
 * remote service. It defines no settings and never reports hidden data. It always presents itself
 * as a browse dialog and fails any request for list values. The dialog returns the picked name as
 * the single display value, or Cancelled when nothing is picked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using PriraTor.Connectors.FentaRen.QuaviZo.Common;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;


namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    [ActionDescriptor("BrowseUploadModes", "Browse for Upload Modes", Description = "Browse for Upload Modes.")]
    internal class KfiBrowseUploadModeProvider : IKfiBrowse, IActionProvider
    {
        internal readonly Connector _connector;

        public KfiBrowseUploadModeProvider(Connector connector)
            : base()
        {
            _connector = connector;
        }

        public virtual bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
        {
            // Nothing is added to the settings, and false is returned; the other providers'
            // SettingDefinitions return true.
            return false;
        }

        public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings,
            ISettings kfi_field_settings, out bool returns_hidden_data)
        {
            returns_hidden_data = false;
            return ActionResult.Success;
        }

        public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings,
            List<string> display_values, List<string> hidden_values)
        {
            return ActionResult.Failed;
        }

        public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
        {
            field_type = KfiFieldTypes.BrowseDialog;
            // GetFieldValues fails every time, so the field must be a browse dialog.
            return ActionResult.Success;
        }

        public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings,
            List<string> display_values, List<string> hidden_values)
        {
            try
            {
                var upload_mode = context.PickUploadModeName();

                // A null name means the user made no choice, and it yields Cancelled. Any other
                // name replaces the display values.
                if (upload_mode != null)
                {
                    display_values.Clear();
                    display_values.Add(upload_mode);

                    return ActionResult.Success;
                }

                return ActionResult.Cancelled;
            }
            catch (Exception ex)
            {
                // Exceptions from the picker are logged, shown to the user and mapped to Failed.
                context.LogException(LogLevel.Basic, ex);

                context.LogUserErrorMessage("ShowBrowseDialog Ex: " + ex.Message);

                return ActionResult.Failed;
            }
        }
    }
}
