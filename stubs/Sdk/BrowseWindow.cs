// Stand-in for the hosts' connector SDK: the browse window. The presenter does the window's
// work; the host shows its View.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;
using PriraTor.Connectors.Sdk.UI.Shared.Common;

namespace PriraTor.Connectors.Sdk.UI.Shared.Common
{
    public class BrowseObjectDefinition
    {
        public BrowseObjectDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class BrowseObjectDefinitions : HashSet<BrowseObjectDefinition>
    {
        public BrowseObjectDefinitions(params BrowseObjectDefinition[] definitions) : base(definitions)
        {
        }
    }
}

namespace PriraTor.Connectors.Sdk.UI.BrowseWindow
{
    public enum ContainerTypes { NONE, ROOT, CONTAINER }

    public interface IViewerItem
    {
        string Id { get; }
        string Name { get; }
        bool CanSelect { get; }
        ContainerTypes ContainerType { get; }
        BrowseObjectDefinition Tag { get; }
    }

    /// <summary>
    /// A viewer item over an object of the connector's; the constructor calls Initialise.
    /// </summary>
    public abstract class ViewerItem : IViewerItem
    {
        protected ViewerItem(object base_object)
        {
            BaseObject = base_object;
            Initialise();
        }

        public object BaseObject { get; }
        public string Id { get; set; }
        public string Name { get; set; }
        public bool CanSelect { get; set; }
        public ContainerTypes ContainerType { get; set; }
        public BrowseObjectDefinition Tag { get; set; }
        public Dictionary<string, object> Properties { get; set; }

        public abstract void Initialise();
    }

    public class SearchContext
    {
        public string ContextId { get; set; }
    }

    public class SearchDefinition
    {
        public string SearchTerm { get; set; }
        public BrowseObjectDefinitions Scope { get; set; }
        public Dictionary<BrowseObjectDefinition, SearchContext> SearchContexts { get; } = new Dictionary<BrowseObjectDefinition, SearchContext>();
    }

    /// <summary>
    /// The container of a search's results.
    /// </summary>
    public class ViewerItemSearch : ViewerItem
    {
        public ViewerItemSearch(SearchDefinition search) : base(search) { }

        public new SearchDefinition BaseObject => (SearchDefinition)base.BaseObject;

        public override void Initialise()
        {
            Name = $"Search '{BaseObject.SearchTerm}'";
            ContainerType = ContainerTypes.CONTAINER;
        }
    }

    public interface IBrowseWindowBaseMediator
    {
        string WindowTitle { get; }
        void AttachParent(IBrowseWindowPresenter parent);
        Task<List<IViewerItem>> GotoRootFolderAsync(string root_folder_id);
        Task<List<IViewerItem>> GetDataAsync(IViewerItem browse_item);
        List<ViewerContextMenuViewModel> GetViewerContextMenu(IViewerItem browse_item);
        void UpdateBackPermitted(bool permitted);
        void UpdateForwardPermitted(bool permitted);
    }

    public interface IBrowseWindowSearchMediator
    {
        Task<BrowseObjectDefinitions> GetSearchScopeAsync(SearchContext context_item);
        Task<List<IViewerItem>> SearchAsync(IViewerItem browse_item);
    }
}

namespace PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels
{
    public class ViewerContextMenuViewModel
    {
        public ViewerContextMenuViewModel(string header, bool is_enabled, Action command)
        {
            Header = header;
            IsEnabled = is_enabled;
            Command = command;
        }

        public string Header { get; }
        public bool IsEnabled { get; }
        public Action Command { get; }
    }
}

namespace PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters
{
    public interface IBrowseWindowPresenter
    {
        void GoBack();
        void GoForward();
    }

    /// <summary>
    /// Opens at a root folder, walks into containers and searches through the mediator, and keeps
    /// the back and forward history of what it showed.
    /// </summary>
    public class BrowseWindowPresenter : IBrowseWindowPresenter
    {
        private class Page
        {
            public List<IViewerItem> Path;
            public List<IViewerItem> Items;
        }

        private readonly string _root_folder_id;
        private readonly Stack<Page> _back = new Stack<Page>();
        private readonly Stack<Page> _forward = new Stack<Page>();
        private Page _page = new Page { Path = new List<IViewerItem>(), Items = new List<IViewerItem>() };

        public BrowseWindowPresenter(IBrowseWindowBaseMediator mediator, string root_folder_id)
        {
            Mediator = mediator;
            _root_folder_id = root_folder_id;
            mediator.AttachParent(this);
        }

        public IBrowseWindowBaseMediator Mediator { get; }

        /// <summary>
        /// What the host shows as the window.
        /// </summary>
        public object View => this;

        public IViewerItem SelectedItem { get; set; }

        /// <summary>
        /// The open containers, from the root to the current one.
        /// </summary>
        public IReadOnlyList<IViewerItem> Path => _page.Path;

        public IReadOnlyList<IViewerItem> Items => _page.Items;

        /// <summary>
        /// Opens the window at the root folder: the path that the mediator walks to it, and its
        /// contents.
        /// </summary>
        public async Task OpenRootAsync()
        {
            var path = await Mediator.GotoRootFolderAsync(_root_folder_id).ConfigureAwait(false);
            _page = new Page { Path = path, Items = path.Count == 0 ? new List<IViewerItem>() : await Mediator.GetDataAsync(path.Last()).ConfigureAwait(false) };
        }

        /// <summary>
        /// Opens a container below the current one, or one on the path to it.
        /// </summary>
        public async Task OpenAsync(IViewerItem container)
        {
            var items = await Mediator.GetDataAsync(container).ConfigureAwait(false);
            var index = _page.Path.IndexOf(container);
            var path = index < 0 ? _page.Path.Concat(new[] { container }) : _page.Path.Take(index + 1);
            Show(new Page { Path = path.ToList(), Items = items });
        }

        /// <summary>
        /// Searches in the scope that the mediator permits from the current container; false when
        /// the search failed.
        /// </summary>
        public async Task<bool> SearchAsync(string search_term)
        {
            var search_mediator = (IBrowseWindowSearchMediator)Mediator;
            var current = _page.Path.LastOrDefault();
            var context = new SearchContext { ContextId = current?.Id };
            var search = new SearchDefinition { SearchTerm = search_term, Scope = await search_mediator.GetSearchScopeAsync(context).ConfigureAwait(false) };
            if (current?.Tag != null) search.SearchContexts[current.Tag] = context;

            var search_item = new ViewerItemSearch(search);
            var items = await search_mediator.SearchAsync(search_item).ConfigureAwait(false);
            if (items == null) return false;
            Show(new Page { Path = _page.Path.Concat(new[] { search_item }).ToList(), Items = items.Where(x => x != null).ToList() });
            return true;
        }

        public void GoBack() => Move(_back, _forward);

        public void GoForward() => Move(_forward, _back);

        private void Show(Page page)
        {
            _back.Push(_page);
            _forward.Clear();
            _page = page;
            UpdatePermitted();
        }

        private void Move(Stack<Page> from, Stack<Page> to)
        {
            if (from.Count == 0) return;
            to.Push(_page);
            _page = from.Pop();
            UpdatePermitted();
        }

        private void UpdatePermitted()
        {
            Mediator.UpdateBackPermitted(_back.Count > 0);
            Mediator.UpdateForwardPermitted(_forward.Count > 0);
        }
    }
}
