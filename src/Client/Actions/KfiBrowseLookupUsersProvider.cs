/*
 * User lookup action built on the lookup base. It swaps in a Settings subtype that adds a Select
 * Multiple checkbox. Both display modes search users with an empty term and block until the async
 * call completes. List mode puts each returned UserId into display_values. Window mode shows full
 * names, maps the chosen indexes back to UserIds and joins them into one display value. A failed
 * search is logged and returns Failed.
 */
using System.Collections.Generic;
using System.Linq;

using PriraTor.Connectors.FentaRen.QuaviZo.Common;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using PriraTor.Connectors.FentaRen.QuaviZo.UI;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;


namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    [ActionDescriptor("BrowseUsers", "Browse Users", Description = "Browse a User.")]
    internal class KfiBrowseLookupUsersProvider : KfiBrowseLookupBaseProvider, IKfiBrowse, IActionProvider
    {
        public KfiBrowseLookupUsersProvider(Connector connector)
            : base(connector)
        {
        }

        /// <summary>
        /// This replaces the base definitions with the extended set. The base settings are still
        /// added inside Settings.SettingDefinitions.
        /// </summary>
        public override bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
        {
            return Settings.SettingDefinitions(context, kfi_field_settings);
        }

        /// <summary>
        /// Returning this class's Settings is what allows ShowWindow to cast its parameter back and
        /// read MultiSelect.
        /// </summary>
        protected override BaseSettings GetSettings(IContext context, ISettings kfi_field_settings)
        {
            var s = new Settings();
            s.Load(kfi_field_settings);
            return s;
        }

        protected override ActionResult ShowList(IContext context, BaseSettings settings, Library.IQuaviZoClient client, List<string> display_values, List<string> hidden_values)
        {
            // GetAwaiter().GetResult() blocks the calling thread until the search finishes.
            var clientResult = client.SearchUsersAsync("").GetAwaiter().GetResult();

            if (!clientResult.Success)
            {
                context.LogDebugMessage(LogLevel.Important, clientResult.ErrorMessage);
                return ActionResult.Failed;
            }

            var userNamesList = clientResult.Value.Select(x => x.UserId).ToList();

            display_values.Clear();
            display_values.AddRange(userNamesList);

            return ActionResult.Success;
        }

        protected override ActionResult ShowWindow(IContext context, BaseSettings settings, Library.IQuaviZoClient client, List<string> display_values, List<string> hidden_values)
        {
            // This relies on GetSettings above returning a Settings instance; s.MultiSelect is
            // read from it when the form is opened.
            var s = settings as Settings;

            var clientResult = client.SearchUsersAsync("").GetAwaiter().GetResult();

            if (!clientResult.Success)
            {
                context.LogDebugMessage(LogLevel.Important, clientResult.ErrorMessage);
                return ActionResult.Failed;
            }

            var users = clientResult.Value;

            // The ids and the full names are built by walking the same result in the same order,
            // so an index chosen in the name list points at that user's id.
            var user_ids = users.Select(x => x.UserId).ToList();

            var users_fullnames_list = users.Select(x => x.FullName).ToList();

            if (context.FormTools.ShowChooseFromListForm(
                "Choose a User", "", users_fullnames_list, null, s.MultiSelect,
                out IEnumerable<int> selected_data_id,
                null, context.OwnerWindow) == ActionResult.Success)
            {
                // Example: with names [A, B, C] and indexes 0 and 2 selected, the first and third
                // UserIds are taken and joined with MULTIPLE_DELIMITER into one string.
                var selected_user_ids = selected_data_id.Select(x => user_ids[x]);

                var display_value = string.Join(Library.QuaviZoConstants.MULTIPLE_DELIMITER, selected_user_ids);

                context.LogDebugMessage(LogLevel.Finer, "Item returned = " + display_value);

                display_values.Clear();
                // Even several selections produce only one display value, because they are carried
                // joined in that single string.
                display_values.Add(display_value);

                return ActionResult.Success;
            }

            return ActionResult.Cancelled;
        }

        protected class Settings : BaseSettings
        {
            public const string MULTI_SELECT = "MultiSelect";

            public bool MultiSelect { get; private set; }

            public override void Load(ISettings action_settings)
            {
                base.Load(action_settings);
                MultiSelect = action_settings[MULTI_SELECT].Checked;
            }

            public static bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
            {
                var r = BaseSettingDefinitions(context, kfi_field_settings);

                // The Select Multiple checkbox is added only when the base definitions report
                // success.
                if (r)
                {
                    kfi_field_settings.AddCheckBoxSetting(
                        MULTI_SELECT, "Select Multiple",
                        "Check this option to select multiple entries in the search form"
                   );
                }

                return r;
            }

        }
    }
}
