/*
 * Supplies QuaviZo content types to a browse lookup in two forms. ShowList fills display_values
 * with every content type key. ShowWindow lets the user pick a single entry by its displayed value
 * and returns that entry's key. Both methods override KfiBrowseLookupBaseProvider, use the client
 * passed in, and fetch the content types again on every call.
 */
using System.Collections.Generic;
using System.Linq;

using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.Sdk.Client.Actions;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    [ActionDescriptor("BrowseContentTypes",
        "Browse Content Types",
        Description = "Browse for a Content Type.")]
    class KfiBrowseLookupContentTypesProvider : KfiBrowseLookupBaseProvider, IKfiBrowse
    {
        public KfiBrowseLookupContentTypesProvider(Connector connector) : base(connector) { }

        /// <summary>
        /// Replaces display_values with all keys and leaves hidden_values untouched. A failed
        /// lookup is logged at Warning level and returns Error, leaving the list as it was.
        /// </summary>
        protected override ActionResult ShowList(IContext context, BaseSettings settings, IQuaviZoClient client, List<string> display_values, List<string> hidden_values)
        {
            var dictionaryResult = client.GetContentTypesAsync().GetAwaiter().GetResult();
            if (!dictionaryResult.Success)
            {
                context.LogDebugMessage(LogLevel.Warning, dictionaryResult.ErrorMessage);
                return ActionResult.Error;
            }

            var keys = dictionaryResult.Value.Keys.ToList();

            display_values.Clear();
            display_values.AddRange(keys);

            return ActionResult.Success;
        }

        protected override ActionResult ShowWindow(IContext context, BaseSettings settings, IQuaviZoClient client, List<string> display_values, List<string> hidden_values)
        {
            var dictionaryResult = client.GetContentTypesAsync().GetAwaiter().GetResult();
            if (!dictionaryResult.Success)
            {
                context.LogDebugMessage(LogLevel.Warning, dictionaryResult.ErrorMessage);
                return ActionResult.Error;
            }

            // Names are shown but a key is returned. A dictionary's Keys and Values enumerate in
            // matching order, so choosing the second name returns keys[1].
            var keys = dictionaryResult.Value.Keys.ToList();
            var dictionaryNames = dictionaryResult.Value.Values.ToList();

            IEnumerable<int> chosenIndexes;
            if (context.FormTools.ShowChooseFromListForm("Choose Content Type", "", dictionaryNames, null, false, out chosenIndexes, null, context.OwnerWindow) == ActionResult.Success)
            {
                // Only the first chosen index is used.
                var chosenValue = keys[chosenIndexes.First()];
                context.LogDebugMessage(LogLevel.Debug, $"Item returned = {chosenValue}");
                display_values.Clear();
                display_values.Add(chosenValue);
                return ActionResult.Success;
            }

            // A cancelled form returns NotSet and leaves display_values unchanged.
            return ActionResult.NotSet;
        }
    }
}
