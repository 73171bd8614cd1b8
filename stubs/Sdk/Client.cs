// Stand-in for the hosts' connector SDK: what the capture desktop app offers its connectors.
// Everything here that the host implements stays an interface.
using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Client.Tools;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
    public enum ActionResult { NotSet, Success, Error, Failed, Failure, Cancelled, Unsupported }

    public enum ConnectorTextBoxValidations { None, IntegersOnly, NumericOnly }

    public enum ConnectorBrowseButtons { Browse }

    public enum ConnectorEditModes { Editable, ReadOnly }

    public enum DocumentReferenceTypes { Header, Detail, Text }

    public interface ISetting
    {
        string Id { get; }
        string Value { get; set; }
        bool Checked { get; }
        bool Visible { get; set; }
    }

    public interface IConnector
    {
        void RegisterActions(IContext context, IConnectorActions actions);
        bool SettingDefinitions(IContext context, ISettings setting_definitions);
        ActionResult Heartbeat(IContext context);
        ActionResult Load(IContext context);
        ActionResult Unload(IContext context);
    }

    public interface IConnectorActions
    {
        void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : TInterface;
    }

    public interface IContext : ILogContext
    {
        bool RoutingMode { get; }
        bool RunningAsService { get; }
        object OwnerWindow { get; }
        IFormTools FormTools { get; }
        IProgressItems ProgressItems { get; }
        void LogUserErrorMessage(string message);
        bool? ShowDialog(object view, ISetting position, object owner);
    }

    public interface ISettings
    {
        ISetting this[string id] { get; }
        event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;
        void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation = ConnectorTextBoxValidations.None, string default_value = "", string group = "", string help = "");
        void AddPasswordSetting(string id, string name, string description, string default_value = "", string group = "", string help = "");
        void AddBrowseSetting(string id, string name, string description, ConnectorBrowseButtons buttons = ConnectorBrowseButtons.Browse, ConnectorEditModes edit_mode = ConnectorEditModes.Editable, string default_value = "", string group = "", string help = "");
        void AddCheckBoxSetting(string id, string name, string description);
    }

    public class SettingBrowsingEventArgs : EventArgs
    {
        public IContext Context { get; set; }
        public ISettings ConnectionSettings { get; set; }
        public ISettings ActionSettings { get; set; }
        public ISetting CurrentSetting { get; set; }
        public string NewValue { get; set; }
        public bool Cancel { get; set; }
    }

    public interface IDocumentReferenceCollection
    {
        void Add(string id, string display_name, string value, string display_value, string search_value, DocumentReferenceTypes type);
    }
}

namespace PriraTor.Connectors.Sdk.Client.Tools
{
    public enum CustomMessageBoxIcons { Question }

    public class CustomMessageBoxButton
    {
        public CustomMessageBoxButton(string text, string tooltip, bool enabled)
        {
            Text = text;
            Tooltip = tooltip;
            Enabled = enabled;
        }

        public string Text { get; }
        public string Tooltip { get; }
        public bool Enabled { get; }
    }

    public interface IFormTools
    {
        ActionResult ShowChooseFromListForm(string title, string message, List<string> items, IEnumerable<int> initial_selection, bool multi_select, out IEnumerable<int> selected, ISetting position = null, object owner = null);

        /// <summary>
        /// Returns the index of the chosen button.
        /// </summary>
        int ShowCustomMessageBox(string text, string caption, List<CustomMessageBoxButton> buttons, CustomMessageBoxIcons icon, int default_button, int cancel_button, object owner);
    }

    public interface IProgressItems
    {
        IProgressItem CreateItem(string title, string message, int timeout_seconds);
    }

    public interface IProgressItem : IDisposable
    {
        string StatusMessage { get; set; }
        void Complete(string message);
    }
}

namespace PriraTor.Connectors.Sdk.Client.Actions
{
    public enum KfiFieldTypes { List, BrowseDialog }

    public interface IActionProvider
    {
        bool SettingDefinitions(IContext context, ISettings action_settings);
    }

    public interface IJobImportDocument : IActionProvider
    {
        ActionResult ImportDocument(IContext context, ISettings connection_settings, ISettings import_document_settings, IEnumerable<string> files_to_import, IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path, IDocumentReferenceCollection document_references);
    }

    public interface IJobImportDocuments : IActionProvider
    {
        ActionResult ImportDocuments(IContext context, ISettings connection_settings, ISettings import_documents_settings, IEnumerable<string> files_to_import, IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path, IDocumentReferenceCollection document_references);
    }

    public interface IRoutingImportDocuments : IJobImportDocuments
    {
    }

    public interface IKfiBrowse : IActionProvider
    {
        ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data);
        ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);
        ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type);
        ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);
    }

    public interface IUploadDocument : IActionProvider
    {
        ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set);
        ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields);
        ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value);
        ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info);
    }
}

namespace PriraTor.Connectors.Sdk.Client.Actions.Upload
{
    public enum ValueRequiredTypes { Required, EmptyAllowed }

    public interface IFieldSetDefinition
    {
        string[] AvailableFieldTypes { get; set; }
        bool AllowArbitraryFieldNameEntry { get; set; }
        void AddField(string name, string default_value, bool built_in, string[] field_types, string field_type, int min_length, int max_length, ValueRequiredTypes value_required, bool browsable);
    }

    public interface ICustomFields
    {
    }

    public interface IDocumentInfo
    {
    }
}
