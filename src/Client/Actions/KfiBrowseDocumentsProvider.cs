/*
 * Browse action for documents. It implements the base class's ShowWindow by opening a record
 * browse window that starts at the configured root folder. If the user confirms a choice,
 * display_values is replaced with that record's RecId and Success is returned. If the window is
 * closed without a confirmed choice, the result is Cancelled.
 */
using System.Collections.Generic;

using PriraTor.Connectors.FentaRen.QuaviZo.UI;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.UI.BrowseWindow;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;


namespace PriraTor.Connectors.FentaRen.QuaviZo.Client.Actions
{
    [ActionDescriptor("BrowseRecords", "Browse or search Documents", Description = "Browse or search for a Document.")]
    internal class KfiBrowseDocumentsProvider : KfiBrowseBaseProvider, IKfiBrowse, IActionProvider
    {
        public KfiBrowseDocumentsProvider(Connector connector)
            : base(connector)
        {
        }

        protected override ActionResult ShowWindow(IContext context, Settings settings, Library.IQuaviZoClient client, List<string> display_values, List<string> hidden_values)
        {
            var presenter = new BrowseWindowPresenter(
                new QuaviZoBrowseWindowMediator(client, BrowseTypes.RECORD),
                settings.RootFolder
               );

            Library.Models.Read.Record chosen_record = null;

            context.LogDebugMessage(LogLevel.Finer, "Showing Browse Form");

            if (presenter.ShowBrowseWindow<BrowseWindowPresenter, Library.Models.Read.Record>(
               context, settings.FormPosition,
               out chosen_record) == true)
            {
                // Clearing first leaves exactly one display value, the chosen record's id, no
                // matter what the list held before.
                display_values.Clear();
                display_values.Add(chosen_record.RecId);

                return ActionResult.Success;
            }

            return ActionResult.Cancelled;
        }
    }
}
