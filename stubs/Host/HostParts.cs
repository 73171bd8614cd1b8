// Stand-in for the hosts' part: the settings, upload fields, document references and action
// registry that a host hands the connector.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;
using Service = PriraTor.Connectors.Sdk.Service;
using ServiceUpload = PriraTor.Connectors.Sdk.Service.Actions.Upload;
using ServiceReferences = PriraTor.Connectors.Sdk.Service.Actions.Dtos.FileIndexPlugin;

namespace Host
{
    public class Setting : ISetting, Service.ISetting
    {
        public Setting(string id, string value)
        {
            Id = id;
            Value = value;
        }

        public string Id { get; }
        public string Value { get; set; }
        public bool Checked => "true".Equals(Value, StringComparison.OrdinalIgnoreCase);
        public bool Visible { get; set; } = true;
    }

    /// <summary>
    /// Settings whose definitions give the defaults and the settings file the values, under the
    /// given prefix.
    /// </summary>
    public class HostSettings : ISettings, Service.ISettings
    {
        private readonly IDictionary<string, string> _values;
        private readonly string _prefix;
        private readonly Dictionary<string, Setting> _settings = new Dictionary<string, Setting>();

        public HostSettings(IDictionary<string, string> values, string prefix)
        {
            _values = values;
            _prefix = prefix;
        }

        public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        public Setting this[string id] => _settings.TryGetValue(id, out var setting) ? setting : Add(id, "");

        ISetting ISettings.this[string id] => this[id];

        Service.ISetting Service.ISettings.this[string id] => this[id];

        public void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation, string default_value, string group, string help) => Add(id, default_value);
        public void AddPasswordSetting(string id, string name, string description, string default_value, string group, string help) => Add(id, default_value);
        public void AddBrowseSetting(string id, string name, string description, ConnectorBrowseButtons buttons, ConnectorEditModes edit_mode, string default_value, string group, string help) => Add(id, default_value);
        public void AddCheckBoxSetting(string id, string name, string description) => Add(id, "false");
        public void AddTextSetting(string id, string name, string description, Service.TextBoxValidations validation, string default_value) => Add(id, default_value);
        public void AddPasswordSetting(string id, string name, string description, string default_value) => Add(id, default_value);
        public void AddCheckBoxSetting(string id, string name, string description, string checked_value, string unchecked_value, bool default_checked) => Add(id, default_checked ? checked_value : unchecked_value);

        /// <summary>
        /// Presses the setting's browse button: the new value, or null when the browse was
        /// cancelled.
        /// </summary>
        public string Browse(IContext context, HostSettings connection_settings, string id)
        {
            var e = new SettingBrowsingEventArgs { Context = context, ConnectionSettings = connection_settings, ActionSettings = this, CurrentSetting = this[id] };
            SettingBrowsing?.Invoke(this, e);
            if (e.Cancel || e.NewValue == null) return null;
            return this[id].Value = e.NewValue;
        }

        private Setting Add(string id, string default_value)
        {
            return _settings[id] = new Setting(id, _values.TryGetValue(_prefix + id, out var value) ? value : default_value);
        }
    }

    /// <summary>
    /// Upload fields: the connector's definitions with the values of the settings file's "Field."
    /// keys.
    /// </summary>
    public class FieldSet : PriraTor.Connectors.Sdk.Client.Actions.Upload.IFieldSetDefinition, ServiceUpload.IFieldSetDefinition, IFieldSet
    {
        private class Field : IField
        {
            public string Value { get; set; }
        }

        private readonly IDictionary<string, string> _values;
        private readonly Dictionary<string, IField> _fields = new Dictionary<string, IField>();

        public FieldSet(IDictionary<string, string> values)
        {
            _values = values;
        }

        public string[] AvailableFieldTypes { get; set; }
        public bool AllowArbitraryFieldNameEntry { get; set; }
        public IReadOnlyDictionary<string, IField> Fields => _fields;

        public void AddField(string name, string default_value, bool built_in, string[] field_types, string field_type, int min_length, int max_length, PriraTor.Connectors.Sdk.Client.Actions.Upload.ValueRequiredTypes value_required, bool browsable) => Add(name, default_value);
        public void AddField(string name, string default_value, bool built_in, string[] field_types, string field_type, int min_length, int max_length, Service.Upload.ValueRequiredTypes value_required) => Add(name, default_value);

        private void Add(string name, string default_value)
        {
            _fields[name] = new Field { Value = _values.TryGetValue("Field." + name, out var value) ? value : default_value };
        }
    }

    public class References : IDocumentReferenceCollection, ServiceReferences.IDocumentReferenceCollection
    {
        private readonly TextWriter _output;

        public References(TextWriter output)
        {
            _output = output;
        }

        public void Add(string id, string display_name, string value, string display_value, string search_value, DocumentReferenceTypes type) => Print(id, value, type);
        public void Add(string id, string display_name, string value, string display_value, string search_value, ServiceReferences.DocumentReferenceTypes type) => Print(id, value, type);

        private void Print(string id, string value, object type) => _output.WriteLine($"Reference {id} ({type}) = {value}");
    }

    /// <summary>
    /// Keeps each action's factory under its ActionDescriptor id.
    /// </summary>
    public class ConnectorActions : IConnectorActions, Service.IConnectorActions
    {
        private readonly Dictionary<string, Func<object>> _factories = new Dictionary<string, Func<object>>();

        public void RegsiterType<TInterface, TImplementation>(Func<TImplementation> factory) where TImplementation : TInterface
        {
            _factories[typeof(TImplementation).GetCustomAttribute<ActionDescriptorAttribute>().Id] = () => factory();
        }

        public object Create(string id)
        {
            if (!_factories.TryGetValue(id, out var factory))
                throw new ArgumentException($"The connector registers no action '{id}'; it registers {string.Join(", ", _factories.Keys)}.");
            return factory();
        }
    }
}
