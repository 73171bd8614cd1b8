/*
 * Browse action for folders. It implements the base class's ShowWindow by opening a folder browse
 * window that starts at the configured root folder. If the user confirms a choice, display_values
 * is replaced with that folder's FolderNumber and Success is returned. Otherwise the result is
 * Cancelled.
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
    [ActionDescriptor("BrowseFolders", "Browse or search Folders", Description = "Browse or search for a Folder.")]
    internal class KfiBrowseFoldersProvider : KfiBrowseBaseProvider, IKfiBrowse, IActionProvider
    {
        public KfiBrowseFoldersProvider(Connector connector)
            : base(connector)
        {
        }

        protected override ActionResult ShowWindow(IContext context, Settings settings, Library.IQuaviZoClient client, List<string> display_values, List<string> hidden_values)
        {
            var presenter = new BrowseWindowPresenter(
                new QuaviZoBrowseWindowMediator(client, BrowseTypes.FOLDER),
                settings.RootFolder
               );

            Library.Models.Read.Folder chosen_record = null;

            context.LogDebugMessage(LogLevel.Finer, "Showing Browse Form");

            if (presenter.ShowBrowseWindow<BrowseWindowPresenter, Library.Models.Read.Folder>(
               context, settings.FormPosition,
                out chosen_record) == true)
            {
                display_values.Clear();
                // This returns FolderNumber, whereas the base class's root-folder picker stores a
                // folder's RecId.
                display_values.Add(chosen_record.FolderNumber);

                return ActionResult.Success;
            }

            return ActionResult.Cancelled;
        }
    }
}
