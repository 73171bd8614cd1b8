// Stand-in for the hosts' connector SDK: what the capture service offers its connectors.
// Everything here that the host implements stays an interface.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service.Actions.Browse;
using PriraTor.Connectors.Sdk.Service.Actions.Download;
using PriraTor.Connectors.Sdk.Service.Actions.Dtos.FileIndexPlugin;
using PriraTor.Connectors.Sdk.Service.Actions.Upload;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Sdk.Service
{
    /// <summary>
    /// OK and SUCCESS are the same value.
    /// </summary>
    public enum StatusCodes { SUCCESS, AUTHORISATION_FAILED, IndexingProcessFailed, OK = SUCCESS }

    public enum TextBoxValidations { None }

    /// <summary>
    /// A status with the errors that explain it.
    /// </summary>
    public class Result
    {
        public Result(StatusCodes status, IEnumerable<string> errors)
        {
            Status = status;
            Errors = (errors ?? Enumerable.Empty<string>()).ToList();
        }

        public StatusCodes Status { get; set; }
        public IEnumerable<string> Errors { get; }
    }

    public class ActionResult : Result
    {
        public ActionResult(StatusCodes status, params string[] errors) : base(status, errors) { }
        public ActionResult(StatusCodes status, IEnumerable<string> errors) : base(status, errors) { }
    }

    public static class Upload
    {
        public enum ValueRequiredTypes { Required, Constant }
    }

    public interface IConnector
    {
        void RegisterActions(IContext context, IConnectorActions actions);
        bool SettingDefinitions(IContext context, ISettings setting_definitions);
        ActionResult CheckUserAuth(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation);
        bool Load(IContext context);
        bool Unload(IContext context);
    }

    public interface ISetting
    {
        string Value { get; }
        bool Checked { get; }
    }

    public interface IConnectorActions
    {
        void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : TInterface;
    }

    public interface IContext : ILogContext
    {
    }

    public interface ISettings
    {
        ISetting this[string id] { get; }
        void AddTextSetting(string id, string name, string description, TextBoxValidations validation, string default_value);
        void AddPasswordSetting(string id, string name, string description, string default_value);
        void AddCheckBoxSetting(string id, string name, string description, string checked_value, string unchecked_value, bool default_checked);
    }
}

namespace PriraTor.Connectors.Sdk.Service.Authorisation
{
    /// <summary>
    /// The tokens that the service keeps for a connection after its user signed in.
    /// </summary>
    public class ClientAuthorisation
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    public class InteractiveAuthorisationParameters
    {
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions
{
    public interface IActionProvider
    {
        bool SettingDefinitions(IContext context, ISettings action_settings);
    }

    public interface IBrowse : IActionProvider
    {
        Task<GetNodeResult> GetNodeAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token);
        Task<GetChildrenResult> GetChildrenAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token);
    }

    public interface IDownload : IActionProvider
    {
        Task<GetContentStreamResult> GetContentStreamAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings download_settings, string node_id, CancellationToken cancellation_token);
    }

    public interface IUpload : IActionProvider
    {
        Task<ActionResult> GetBuiltinUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSetDefinition upload_field_set, CancellationToken cancellation_token);
        Task<ActionResult> GetCustomUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields, CancellationToken cancellation_token);
        Task<ActionResult> UploadDocumentAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, CancellationToken cancellation_token);
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Browse
{
    public enum NodePropertyTypes { String }

    public class NodeProperty
    {
        public NodeProperty(string id, string name, NodePropertyTypes type)
        {
            Id = id;
            Name = name;
            Type = type;
        }

        public string Id { get; }
        public string Name { get; }
        public NodePropertyTypes Type { get; }
    }

    public class BrowseNode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool CanSelect { get; set; }
        public bool IsContainer { get; set; }
        public bool HasChildren { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }

    public class GetNodeResult : Result
    {
        public GetNodeResult(StatusCodes status, params string[] errors) : base(status, errors) { }
        public GetNodeResult(StatusCodes status, IEnumerable<string> errors) : base(status, errors) { }
        public GetNodeResult(StatusCodes status, List<NodeProperty> properties, BrowseNode node) : base(status, null)
        {
            Properties = properties;
            Node = node;
        }

        public List<NodeProperty> Properties { get; }
        public BrowseNode Node { get; }
    }

    public class GetChildrenResult : Result
    {
        public GetChildrenResult(StatusCodes status, params string[] errors) : base(status, errors) { }
        public GetChildrenResult(StatusCodes status, IEnumerable<string> errors) : base(status, errors) { }
        public GetChildrenResult(StatusCodes status, List<NodeProperty> properties, List<BrowseNode> nodes) : base(status, null)
        {
            Properties = properties;
            Nodes = nodes;
        }

        public List<NodeProperty> Properties { get; }
        public List<BrowseNode> Nodes { get; }
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Download
{
    public class GetContentStreamResult : Result
    {
        public GetContentStreamResult() : base(StatusCodes.SUCCESS, null) { }
        public GetContentStreamResult(StatusCodes status, params string[] errors) : base(status, errors) { }
        public GetContentStreamResult(StatusCodes status, IEnumerable<string> errors) : base(status, errors) { }

        public string FileName { get; set; }
        public long ContentLength { get; set; }
        public Stream ContentStream { get; set; }
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Upload
{
    public interface IFieldSetDefinition
    {
        string[] AvailableFieldTypes { get; set; }
        bool AllowArbitraryFieldNameEntry { get; set; }
        void AddField(string name, string default_value, bool built_in, string[] field_types, string field_type, int min_length = 0, int max_length = 0, Service.Upload.ValueRequiredTypes value_required = Service.Upload.ValueRequiredTypes.Required);
    }

    public interface ICustomFields
    {
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions.Dtos.FileIndexPlugin
{
    public enum DocumentReferenceTypes { Id }

    public interface IDocumentReferenceCollection
    {
        void Add(string id, string display_name, string value, string display_value, string search_value, DocumentReferenceTypes type);
    }
}
