/*
 * Supplies QuaviZo document statuses to a browse lookup. ShowList puts every status key into
 * display_values, and ShowWindow lets the user choose one status by its displayed value and
 * returns its key. Both override KfiBrowseLookupBaseProvider, use the client they are given, and
 * fetch the statuses again on every call.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    [ActionDescriptor("BrowseStatuses",
        "Browse Statuses",
        Description = "Browse a Status.")]
    class KfiBrowseLookupStatusesProvider : KfiBrowseLookupBaseProvider, IKfiBrowse
    {
        public KfiBrowseLookupStatusesProvider(Connector connector) : base(connector) { }

        /// <summary>
        /// Replaces display_values with all status keys and leaves hidden_values untouched. On a
        /// failed lookup, the error is logged at Warning level and Error is returned without
        /// changing the list.
        /// </summary>
        protected override ActionResult ShowList(IContext context, BaseSettings settings, IQuaviZoClient client, List<string> display_values, List<string> hidden_values)
        {
            var dictionaryResult = client.GetDocumentStatusesAsync().GetAwaiter().GetResult();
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
            var dictionaryResult = client.GetDocumentStatusesAsync().GetAwaiter().GetResult();
            if (!dictionaryResult.Success)
            {
                context.LogDebugMessage(LogLevel.Warning, dictionaryResult.ErrorMessage);
                return ActionResult.Error;
            }

            // Keys and values are copied into separate lists. Because a dictionary enumerates both
            // in matching order, index i of the shown names matches keys[i], so choosing the third
            // status returns keys[2].
            var keys = dictionaryResult.Value.Keys.ToList();
            var dictionaryNames = dictionaryResult.Value.Values.ToList();

            IEnumerable<int> chosenIndexes;
            if (context.FormTools.ShowChooseFromListForm("Choose Document Status", "", dictionaryNames, null, false, out chosenIndexes, null, context.OwnerWindow) == ActionResult.Success)
            {
                // Only the first chosen index is taken.
                var chosenValue = keys[chosenIndexes.First()];
                context.LogDebugMessage(LogLevel.Debug, $"Item returned = {chosenValue}");
                display_values.Clear();
                display_values.Add(chosenValue);
                return ActionResult.Success;
            }

            // A cancelled form returns NotSet and leaves display_values as it was.
            return ActionResult.NotSet;
        }
    }
}
