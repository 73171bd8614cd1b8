using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Host;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using QuaviZoServer;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>
    /// A test with its own QuaviZo stand-in on a free loopback port and its own folder.
    /// </summary>
    public abstract class StandIn : IDisposable
    {
        protected readonly QuaviZoService Service;
        /// <summary>
        /// The "N" GUID format gives 32 hex digits without dashes, so each instance's folder name
        /// is unique.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "quavizo-" + Guid.NewGuid().ToString("N"));
        private PriraTor.Connectors.FentaRen.QuaviZo.Client.Connector _connector;

        protected StandIn()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped so the service can bind
            // that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Service = new QuaviZoService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), port);
            Service.Start();
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Service.Dispose();
            Directory.Delete(Folder, true);
        }

        protected string Connection(string secret = "quavizo-secret") => $"ServiceUrl={Service.Url}\nClientSecret={secret}\nUsername=jdoe\n";

        /// <summary>
        /// Runs the host stand-in with these settings after the connection's, and these answers
        /// typed at its prompts; returns what it printed.
        /// </summary>
        protected string RunHost(string settings, string answers, params string[] args)
        {
            var file = Path.Combine(Folder, "settings.txt");
            // The working connection is prepended unless the settings supply their own ServiceUrl
            // line.
            File.WriteAllText(file, settings.Contains("ServiceUrl=") ? settings : Connection() + settings);
            var output = new StringWriter();
            // The host takes the settings file path as its first argument, followed by the job
            // arguments.
            Host.Program.Run(new[] { file }.Concat(args).ToArray(), new StringReader(answers), output);
            return output.ToString();
        }

        protected string NewFile(string name, string content)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        protected static Dictionary<string, string> Values(string settings)
        {
            // Splits on '\n' only, which is why every settings string in these tests uses "\n".
            return Host.Program.ReadSettings(settings.Split('\n'));
        }

        /// <summary>
        /// The client that the test's desktop connector, loaded once, creates.
        /// </summary>
        protected IQuaviZoClient Client(TextWriter output = null, string settings = null)
        {
            var context = new ConsoleContext(new StringReader(""), output ?? TextWriter.Null);
            // The connector is loaded once per test instance, while each call still reruns
            // SettingDefinitions and CreateClient with its own settings.
            if (_connector == null)
            {
                _connector = new PriraTor.Connectors.FentaRen.QuaviZo.Client.Connector();
                ((PriraTor.Connectors.Sdk.Client.IConnector)_connector).Load(context);
            }
            var connection = new HostSettings(Values(settings ?? Connection()), "");
            _connector.SettingDefinitions(context, connection);
            // CreateClient returning false fails the test at this point rather than handing back a
            // client.
            Assert.True(_connector.CreateClient(context, connection, out var client));
            return client;
        }
    }
}
