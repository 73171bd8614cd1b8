// Stand-in for the hosts' part: loads the connector assembly as the capture desktop app or the
// capture service does, and runs one action or one setting's browse button.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.OAuth;
using Service = PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace Host
{
    public static class Program
    {
        public const string CONNECTOR_ASSEMBLY = "PriraTor.Connectors.FentaRen.QuaviZo";

        private const string USAGE = @"usage: Host.exe SETTINGS-FILE desktop|service connection|ACTION-ID VERB [ARGS]
  desktop connection browse SETTING            browse button of a connection setting
  desktop ACTION-ID browse SETTING             browse button of an action setting
  desktop ImportDocument|ImportDocuments|RouteImportDocuments run TARGET-FOLDER [IMPORT-WILDCARDS] [DELETE-WILDCARDS]
  desktop KFI-ACTION-ID type|list|dialog       a KFI field's type, list values or browse dialog
  desktop UploadDocument fields|field NAME|run FILE
  service connection check
  service DocumentAndFolder run [NODE-ID]
  service Document run NODE-ID OUTPUT-FILE
  service UploadDocument run FILE";

        public static int Main(string[] args)
        {
            return Run(args, Console.In, Console.Out);
        }

        public static int Run(string[] args, TextReader input, TextWriter output)
        {
            if (args.Length < 4)
            {
                output.WriteLine(USAGE);
                return 2;
            }

            var values = ReadSettings(File.ReadAllLines(args[0]));
            var context = new ConsoleContext(input, output);
            try
            {
                return args[1] == "service"
                    ? RunService(values, context, output, args[2], args[3], args.Skip(4).ToArray())
                    : RunDesktop(values, context, output, args[2], args[3], args.Skip(4).ToArray());
            }
            catch (Exception ex)
            {
                output.WriteLine("Host error: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// The NAME=VALUE lines of a settings file; lines starting with # are comments.
        /// </summary>
        public static Dictionary<string, string> ReadSettings(IEnumerable<string> lines)
        {
            return lines
                .Where(x => x.Contains("=") && !x.TrimStart().StartsWith("#"))
                .ToDictionary(x => x.Substring(0, x.IndexOf('=')).Trim(), x => x.Substring(x.IndexOf('=') + 1).Trim());
        }

        private static object CreateConnector(Type connector_interface)
        {
            var type = Assembly.Load(CONNECTOR_ASSEMBLY).GetTypes().First(x => connector_interface.IsAssignableFrom(x) && !x.IsAbstract);
            return Activator.CreateInstance(type);
        }

        private static int Print(TextWriter output, object result, IEnumerable<string> values = null)
        {
            output.WriteLine("Result: " + result);
            foreach (var value in values ?? Enumerable.Empty<string>())
                output.WriteLine("Value: " + value);
            return result.Equals(ActionResult.Success) || result.Equals(Service.StatusCodes.SUCCESS) ? 0 : 1;
        }

        #region Desktop

        private static int RunDesktop(IDictionary<string, string> values, ConsoleContext context, TextWriter output, string target, string verb, string[] args)
        {
            var connector = (IConnector)CreateConnector(typeof(IConnector));
            connector.Load(context);
            try
            {
                var connection = new HostSettings(values, "");
                connector.SettingDefinitions(context, connection);
                var actions = new ConnectorActions();
                connector.RegisterActions(context, actions);
                if (target == "connection")
                    return BrowseSetting(context, output, connection, connection, args[0]);

                var provider = actions.Create(target);
                var settings = new HostSettings(values, target + ".");
                ((PriraTor.Connectors.Sdk.Client.Actions.IActionProvider)provider).SettingDefinitions(context, settings);
                if (verb == "browse")
                    return BrowseSetting(context, output, connection, settings, args[0]);

                var display_values = new List<string>();
                var references = new References(output);
                switch (provider)
                {
                    case IJobImportDocument import when verb == "run":
                        var result = import.ImportDocument(context, connection, settings, Wildcards(args, 1), Wildcards(args, 2), args[0], out var path, references);
                        output.WriteLine("Returned path: " + path);
                        return Print(output, result);
                    case IJobImportDocuments import when verb == "run":
                        context.RoutingMode = provider is IRoutingImportDocuments;
                        result = import.ImportDocuments(context, connection, settings, Wildcards(args, 1), Wildcards(args, 2), args[0], out path, references);
                        foreach (var file in Directory.GetFiles(args[0]).OrderBy(x => x))
                            output.WriteLine("In target folder: " + Path.GetFileName(file));
                        return Print(output, result);
                    case IKfiBrowse field when verb == "type":
                        result = field.GetKfiFieldType(context, connection, settings, out var field_type);
                        output.WriteLine("Field type: " + field_type);
                        return Print(output, result);
                    case IKfiBrowse field when verb == "list":
                        return Print(output, field.GetFieldValues(context, connection, settings, display_values, new List<string>()), display_values);
                    case IKfiBrowse field when verb == "dialog":
                        return Print(output, field.ShowBrowseDialog(context, connection, settings, display_values, new List<string>()), display_values);
                    case IUploadDocument upload:
                        var fields = new FieldSet(values);
                        result = upload.GetBuiltinUploadFields(context, connection, settings, fields);
                        if (verb == "fields")
                            return Print(output, result, fields.Fields.Select(x => $"{x.Key} = {x.Value.Value}"));
                        if (verb == "field")
                        {
                            var value = fields.Fields[args[0]].Value;
                            return Print(output, upload.BrowseStaticFieldValue(context, connection, settings, fields, args[0], ref value), new[] { value });
                        }
                        if (verb == "run")
                            return Print(output, upload.UploadDocument(context, connection, settings, fields, args[0], null, references, null));
                        break;
                }

                output.WriteLine(USAGE);
                return 2;
            }
            finally
            {
                connector.Unload(context);
            }
        }

        private static int BrowseSetting(IContext context, TextWriter output, HostSettings connection, HostSettings settings, string id)
        {
            var value = settings.Browse(context, connection, id);
            output.WriteLine(value == null ? $"Browsing {id} was cancelled" : $"{id} = {value}");
            return value == null ? 1 : 0;
        }

        private static IEnumerable<string> Wildcards(string[] args, int index)
        {
            return args.Length > index ? args[index].Split('|') : new string[0];
        }

        #endregion

        #region Service

        private static int RunService(IDictionary<string, string> values, ConsoleContext context, TextWriter output, string target, string verb, string[] args)
        {
            var connector = (Service.IConnector)CreateConnector(typeof(Service.IConnector));
            connector.Load(context);
            try
            {
                var connection = new HostSettings(values, "");
                connector.SettingDefinitions(context, connection);
                var actions = new ConnectorActions();
                connector.RegisterActions(context, actions);
                var authorisation = SignIn(connection, output);
                if (target == "connection")
                    return PrintService(output, connector.CheckUserAuth(context, connection, authorisation));

                var provider = actions.Create(target);
                var settings = new HostSettings(values, target + ".");
                ((Service.Actions.IActionProvider)provider).SettingDefinitions(context, settings);
                var none = CancellationToken.None;
                switch (provider)
                {
                    case IBrowse browse:
                        var node = browse.GetNodeAsync(context, connection, authorisation, settings, args.FirstOrDefault(), none).GetAwaiter().GetResult();
                        if (node.Node != null)
                            PrintNode(output, "Node", node.Node);
                        var children = browse.GetChildrenAsync(context, connection, authorisation, settings, args.FirstOrDefault(), none).GetAwaiter().GetResult();
                        foreach (var child in children.Nodes ?? new List<Service.Actions.Browse.BrowseNode>())
                            PrintNode(output, "Child", child);
                        PrintService(output, node);
                        return PrintService(output, children);
                    case IDownload download:
                        var content = download.GetContentStreamAsync(context, connection, authorisation, settings, args[0], none).GetAwaiter().GetResult();
                        if (content.ContentStream != null)
                            using (content.ContentStream)
                            using (var file = File.Create(args[1]))
                                content.ContentStream.CopyTo(file);
                        output.WriteLine($"File name: {content.FileName}, {content.ContentLength} bytes");
                        return PrintService(output, content);
                    case IUpload upload:
                        var fields = new FieldSet(values);
                        upload.GetBuiltinUploadFieldsAsync(context, connection, authorisation, settings, fields, none).GetAwaiter().GetResult();
                        return PrintService(output, upload.UploadDocumentAsync(context, connection, authorisation, settings, fields, args[0], null, new References(output), none).GetAwaiter().GetResult());
                }

                output.WriteLine(USAGE);
                return 2;
            }
            finally
            {
                connector.Unload(context);
            }
        }

        /// <summary>
        /// Signs the connection's user in as the service does before it calls the connector, and
        /// keeps the tokens in the client authorisation; it stays empty when the sign-in fails.
        /// </summary>
        public static ClientAuthorisation SignIn(HostSettings connection, TextWriter output)
        {
            var authorisation = new ClientAuthorisation();
            try
            {
                var url = new Uri(connection["ServiceUrl"].Value.TrimEnd('/') + "/");
                var provider = AuthorizationProviderFactory.Create(GrantTypes.AuthorisationCodeClientWithPKCE, new AuthorizationServer(new Uri(url, "oauth/authorize"), new Uri(url, "oauth/token")));
                var client = new OAuthClient { ClientId = connection["ClientId"].Value, ClientSecret = connection["ClientSecret"].Value, Username = connection["Username"].Value };
                new ServiceTokenStore(authorisation).SaveToken(provider.RequestTokenAsync(client).GetAwaiter().GetResult());
                output.WriteLine("Signed in as " + client.Username);
            }
            catch (Exception ex)
            {
                output.WriteLine("Sign-in failed: " + ex.Message);
            }

            return authorisation;
        }

        private static void PrintNode(TextWriter output, string kind, Service.Actions.Browse.BrowseNode node)
        {
            output.WriteLine($"{kind}: {node.Id} {node.Name}{(node.IsContainer ? " [container]" : "")}{(node.CanSelect ? " [selectable]" : "")}");
        }

        private static int PrintService(TextWriter output, Service.Result result)
        {
            foreach (var error in result.Errors)
                output.WriteLine("Error: " + error);
            return Print(output, result.Status);
        }

        #endregion
    }
}
