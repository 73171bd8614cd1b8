using System.Collections.Generic;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;

namespace PriraTor.Connectors.FentaRen.QuaviZo.UI
{
    public partial class QuaviZoBrowseWindowMediator
    {
        /// <summary>
        /// Back and Forward, enabled as the presenter's history permits, each moving the presenter
        /// along it.
        /// </summary>
        private List<ViewerContextMenuViewModel> MakeViewerContextMenu(bool back_permitted, bool forward_permitted)
        {
            return new List<ViewerContextMenuViewModel>()
            {
                new ViewerContextMenuViewModel("Back", back_permitted, () => Parent.GoBack()),
                new ViewerContextMenuViewModel("Forward", forward_permitted, () => Parent.GoForward()),
            };
        }
    }
}
