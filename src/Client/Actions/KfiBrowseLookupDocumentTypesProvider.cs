/*
 * Supplies QuaviZo document types to a browse lookup. ShowList fills display_values with every
 * document type key, while ShowWindow shows the types' values in a choose-from-list form and
 * returns the key of the entry picked. Both methods override KfiBrowseLookupBaseProvider, use the
 * client passed in, and request the document types again on each call.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    [ActionDescriptor("BrowseDocumentTypes",
        "Browse Document Types",
        Description = "Browse for a Document Type.")]
    class KfiBrowseLookupDocumentTypesProvider : KfiBrowseLookupBaseProvider, IKfiBrowse
    {
        public KfiBrowseLookupDocumentTypesProvider(Connector connector) : base(connector) { }

        /// <summary>
        /// Clears display_values and refills it with all keys, leaving hidden_values untouched. A
        /// failed lookup is logged at Warning level and returns Error before the list is changed.
        /// </summary>
        protected override ActionResult ShowList(IContext context, BaseSettings settings, IQuaviZoClient client, List<string> display_values, List<string> hidden_values)
        {
            var dictionaryResult = client.GetDocumentTypesAsync().GetAwaiter().GetResult();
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
            var dictionaryResult = client.GetDocumentTypesAsync().GetAwaiter().GetResult();
            if (!dictionaryResult.Success)
            {
                context.LogDebugMessage(LogLevel.Warning, dictionaryResult.ErrorMessage);
                return ActionResult.Error;
            }

            // The form shows values, and the chosen index maps back to a key by position. This
            // works because a dictionary's Keys and Values enumerate in the same order, so picking
            // the first name yields keys[0].
            var keys = dictionaryResult.Value.Keys.ToList();
            var dictionaryNames = dictionaryResult.Value.Values.ToList();

            IEnumerable<int> chosenIndexes;
            if (context.FormTools.ShowChooseFromListForm("Choose Document Type", "", dictionaryNames, null, false, out chosenIndexes, null, context.OwnerWindow) == ActionResult.Success)
            {
                // Only the first chosen index is read.
                var chosenValue = keys[chosenIndexes.First()];
                context.LogDebugMessage(LogLevel.Debug, $"Item returned = {chosenValue}");
                display_values.Clear();
                display_values.Add(chosenValue);
                return ActionResult.Success;
            }

            // When the form is cancelled, the result is NotSet and display_values keeps its
            // previous contents.
            return ActionResult.NotSet;
        }
    }
}
