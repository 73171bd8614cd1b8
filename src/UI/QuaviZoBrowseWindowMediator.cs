using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.Sdk.UI.BrowseWindow;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.Presenters;
using PriraTor.Connectors.Sdk.UI.BrowseWindow.ViewModels;
using PriraTor.Connectors.Sdk.UI.Shared.Common;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using System.Windows;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FentaRen.QuaviZo.UI
{
    // The "ViewerItemViewModel" base class relies on an 'object' being defined,
    // which is an abstraction of the actual viewer data item. This is created by
    // the mediator when the browse window begins so that all of the other classes
    // can treat the viewer item as an 'object', e.g. when deriving from 'ViewerItemViewmodel'.
    public class QuaviZoViewerItemRoot : ViewerItem
    {
        public QuaviZoViewerItemRoot(object root_folder = null) : base(root_folder)
        { }
            
        /// <summary>
        /// The root is normally created with no folder, which gives a null Id and the name "Root".
        /// A supplied folder takes its Id from FolderId, not RecId as other folders do.
        /// </summary>
        public override void Initialise()
        {
            var folder = (Folder)BaseObject;
            Id = folder?.FolderId;
            Name = folder?.FolderName ?? "Root";
            Tag = BrowseTypes.ROOT;
            ContainerType = ContainerTypes.ROOT;
        }
    }

    public class QuaviZoViewerItemFolder : ViewerItem
    {
        public QuaviZoViewerItemFolder(object folder)
            : base(folder)
        { }

        /// <summary>
        /// Folders use RecId as their Id. GetDataAsync passes that Id to GetFolderChildrenAsync to
        /// list the children.
        /// </summary>
        public override void Initialise()
        {
            var folder = (Folder)BaseObject;
            Id = folder?.RecId;
            Name = folder?.FolderName ?? "";            
            Tag = BrowseTypes.FOLDER;
            ContainerType = ContainerTypes.CONTAINER;
        }
    }

    public class QuaviZoViewerItemRecord : ViewerItem
    {
        public QuaviZoViewerItemRecord(object document)
            : base(document)
        { }

        /// <summary>
        /// The record Id is passed to GetAttachmentsAsync when the record is expanded. MimeType may
        /// be null, while Owner falls back to an empty string.
        /// </summary>
        public override void Initialise()
        {
            var result = (Record)BaseObject;
            Id = result?.RecId;
            Name = result?.Summary ?? "";
            Properties = new Dictionary<string, object>()
            {
                {"MimeType", result?.MimeType },
                {"Owner", result?.SecurityOwnerDisplay ?? "" },
            };
            Tag = BrowseTypes.RECORD;
            ContainerType = ContainerTypes.CONTAINER;
        }
    }

    public class QuaviZoViewerItemAttachment : ViewerItem
    {
        public QuaviZoViewerItemAttachment(object attachment)
            : base(attachment)
        { }

        /// <summary>
        /// No ContainerType is set, so attachments are left at the base default, and GetDataAsync
        /// returns no children for them.
        /// </summary>
        public override void Initialise()
        {
            var item = (Attachment)BaseObject;
            Id = item?.RecId;
            Name = item?.Name ?? "";
            Properties = new Dictionary<string, object>()
            {
                {"MimeType", item?.MimeType }
            };
            Tag = BrowseTypes.ATTACHMENT;
        }
    }

    public partial class QuaviZoBrowseWindowMediator : IBrowseWindowBaseMediator, IBrowseWindowSearchMediator
    {
        internal IQuaviZoClient Client { get; }

        public IBrowseWindowPresenter Parent { get; private set; }

        public string WindowTitle => "QuaviZo Browse Window";

        public BrowseObjectDefinitions PermittedSelection { get; }        

        private bool _backPermitted;
        private bool _forwardPermitted;

        // Used for caching the List of items in the Viewer's Context Menu.
        private List<ViewerContextMenuViewModel> _viewerContextItems;
        /// <summary>
        /// The menu is built lazily on first use and reused until back or forward permission
        /// changes.
        /// </summary>
        private List<ViewerContextMenuViewModel> ViewerContextItems =>
            _viewerContextItems ?? (_viewerContextItems = MakeViewerContextMenu());

        public QuaviZoBrowseWindowMediator(IQuaviZoClient client, params BrowseObjectDefinition[] args)
        {
            Client = client;
            // The definitions passed in decide which item types can be selected and are also
            // returned as the search scope.
            PermittedSelection = new BrowseTypes(args);
        }

        public void AttachParent(IBrowseWindowPresenter parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// This method is called whenever we need to take a root folder such as the local
        /// drive settings and need to create a tree representation of the drive.
        /// e.g. "c:\users\theuser" would create a folder representation of "c"
        /// and "users" and "theuser"
        /// </summary>
        public async Task<List<IViewerItem>> GotoRootFolderAsync(string root_folder_id)
        {
            var viewer_items = new List<IViewerItem>();
            try
            {
                // Keep getting the parent of the current
                // folder until we there is no parent left
                // and include every folder along the way.
                var folder = (await Client.GetFolderAsync(root_folder_id).ConfigureAwait(false)).Value;
                // Each folder is inserted at index 0 while walking upward, so the finished list
                // runs from the outermost folder down to the requested one. For example, with A
                // (no parent) > B > C and C requested, the list is [Root, B, C]. A folder with an
                // empty ParentRecId ends the loop and is never added; the synthetic root item
                // stands in its place.
                while (!string.IsNullOrEmpty(folder?.ParentRecId))
                {
                    var folder_node = new QuaviZoViewerItemFolder(folder);
                    viewer_items.Insert(0, folder_node);
                    // A null folder makes the while condition false, so a failed lookup ends the
                    // walk instead of looping.
                    folder = (await Client.GetFolderAsync(folder?.ParentRecId).ConfigureAwait(false)).Value;
                }

                // The root is added only if every lookup succeeded. If any GetFolderAsync call
                // throws, the caller gets the folders collected so far with no root at the front.
                var root = new QuaviZoViewerItemRoot();
                viewer_items.Insert(0, root);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            return viewer_items;
        }

        /// <summary>
        /// Called whenever we need to get the data associated with a folder or a record
        /// such as when we're expanding an item on the left hand tree.
        /// 
        /// Normally implementers would add the child folders and/or records that are
        /// contained within the supplied 'browse_item'.
        /// </summary>
        public async Task<List<IViewerItem>> GetDataAsync(IViewerItem browse_item)
        {
            // The return value.
            List<IViewerItem> values = null;            

            try
            {
                var allowRecords = PermittedSelection.Contains(BrowseTypes.RECORD) || PermittedSelection.Contains(BrowseTypes.ATTACHMENT);

                // If the requested object is the Root folder,
                // # get the list of top level Folder objects.
                if (browse_item is QuaviZoViewerItemRoot root_item)
                {
                    // An empty folder id asks for the top-level folders.
                    var result = await Client.GetFoldersAsync("").ConfigureAwait(false);
                    ThrowIfFailed(result);
                    
                    // Create a list of new (child) items for the Folder list that was 
                    // already obtained above.
                    // If the item is a Folder, create an item and return it, otherwise 
                    // return Null, which is just dropped when the item list is created.
                    values = result.Value.Select(x => FromObject(x)).Where(x => x != null).ToList();
                }
                // If the requested object is a Folder,
                // # get the list of child Folder objects, and its Records when records
                // # or their attachments may be selected.
                else if (browse_item is QuaviZoViewerItemFolder folder_item)
                {
                    var result = await Client.GetFolderChildrenAsync(folder_item.Id, allowRecords).ConfigureAwait(false);
                    ThrowIfFailed(result);
                    values = result.Value.Select(x => FromObject(x)).Where(x => x != null).ToList();
                }
                // If the requested object is a Record (Document),
                // # get the list of child Attachments (not Records).
                else if (browse_item is QuaviZoViewerItemRecord document_item)
                {
                    var result = await Client.GetAttachmentsAsync(document_item.Id).ConfigureAwait(false);
                    ThrowIfFailed(result);
                    values = result.Value.Select(x => FromObject(x)).Where(x => x != null).ToList();
                }                          
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            // An unrecognised item type, such as an attachment, leaves values null. A failed call
            // does too. Both cases come back as an empty list, so the tree shows no children
            // instead of an error.
            return values ?? new List<IViewerItem>();
        }

        /// <summary>
        /// A failed ClientResult becomes an exception so that the caller's single catch block
        /// handles logging and the error message box.
        /// </summary>
        private void ThrowIfFailed(ClientResult result)
        {
            if (!result.Success)
            {
                throw new Exception(result.ErrorMessage);
            }
        }
        private void ThrowIfFailed<T>(ClientResult<T> result)
        {
            if (!result.Success)
            {
                throw new Exception(result.ErrorMessage);
            }
        }

        public void LogException(Exception ex)
        {
            // Aggregates from awaited or parallel work are flattened, and only the first inner
            // exception is logged and shown.
            if (ex is AggregateException aggregate)
            {
                ex = aggregate.Flatten().InnerException;
            }

            Client.LogException(LogLevel.Error, ex);
            // Every logged exception is also shown to the user in a modal error box.
            MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Creates a viewer item for an object obtained from the client.
        /// </summary>
        public IViewerItem FromObject(object obj)
        {
            // CanSelect follows PermittedSelection for each type. Items of types not permitted are
            // still listed for navigation but cannot be picked.
            switch (obj) 
            {
                case Folder folder:
                    return new QuaviZoViewerItemFolder(folder) { CanSelect = this.PermittedSelection.Contains(BrowseTypes.FOLDER) };

                case Record record:
                    return new QuaviZoViewerItemRecord(record) { CanSelect = this.PermittedSelection.Contains(BrowseTypes.RECORD) };

                case Attachment attachment:
                    return new QuaviZoViewerItemAttachment(attachment) { CanSelect = this.PermittedSelection.Contains(BrowseTypes.ATTACHMENT) };
            }

            // Any object that is not a Folder, Record or Attachment maps to null.
            return null;                        
        }

        private List<ViewerContextMenuViewModel> MakeViewerContextMenu()
        {
            return MakeViewerContextMenu(_backPermitted, _forwardPermitted);
        }

        public List<ViewerContextMenuViewModel> GetViewerContextMenu(IViewerItem browse_item)
        {
            // A copy is returned so that callers changing the list do not alter the cached menu.
            return new List<ViewerContextMenuViewModel>(ViewerContextItems);
        }

        public List<ViewerContextMenuViewModel> GetViewerItemContextMenu(IViewerItem browse_item)
        {
            return new List<ViewerContextMenuViewModel>();
        }

        public void UpdateBackPermitted(bool permitted)
        {
            _backPermitted = permitted;
            // The menu is rebuilt at once because the cached items capture the back and forward
            // flags at build time.
            _viewerContextItems = MakeViewerContextMenu();
        }

        public void UpdateForwardPermitted(bool permitted)
        {
            _forwardPermitted = permitted;
            // The menu is rebuilt at once because the cached items capture the back and forward
            // flags at build time.
            _viewerContextItems = MakeViewerContextMenu();
        }

        public async Task<List<IViewerItem>> SearchAsync(IViewerItem browse_item)
        {
            List<IViewerItem> values = null;
            try
            {
                if (browse_item is ViewerItemSearch search)
                {
                    var search_object = search.BaseObject;

                    search_object.SearchContexts.TryGetValue(BrowseTypes.FOLDER, out var context);
                    var context_id = context?.ContextId;

                    // The superset test has to come before the single-type tests. A scope holding
                    // both FOLDER and RECORD would otherwise be caught by the FOLDER branch and
                    // never reach the combined search.
                    if (search_object.Scope.IsSupersetOf(new BrowseObjectDefinitions(BrowseTypes.FOLDER, BrowseTypes.RECORD)))
                    {
                        var result = await Client
                            .SearchRecordsOrDocumentsAsync(search_object.SearchTerm)
                            .ConfigureAwait(false);
                        ThrowIfFailed(result);
                        // Unlike GetDataAsync, null results from FromObject are not filtered out
                        // here, so the list may contain null entries for unrecognised result
                        // types.
                        values = result.Value.Select(x => FromObject(x)).ToList();
                    }
                    else if (search_object.Scope.Contains(BrowseTypes.FOLDER))
                    {
                        var result = await Client
                            .SearchFoldersAsync(search_object.SearchTerm, true)
                            .ConfigureAwait(false);
                        ThrowIfFailed(result);
                        values = result.Value.Select(x => FromObject(x)).ToList();
                    }
                    else if (search_object.Scope.Contains(BrowseTypes.RECORD))
                    {
                        var result = await Client
                            .SearchRecordsAsync(search_object.SearchTerm)
                            .ConfigureAwait(false);
                        ThrowIfFailed(result);
                        values = result.Value.Select(x => FromObject(x)).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            // Return 'null' to indicate that a failure was encountered,
            // return 'empty list' to indicate just no values.
            return values;
        }

        /// <summary>
        /// The context is ignored, so every search offers the same scope as the permitted
        /// selection.
        /// </summary>
        public async Task<BrowseObjectDefinitions> GetSearchScopeAsync(SearchContext context_item)
        {
            // Always provide the full list of supported objects for searching
            return PermittedSelection;
        }
    }

}
