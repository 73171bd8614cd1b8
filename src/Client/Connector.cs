/*
 * Plugs a QuaviZo REST client into the connector SDK: it registers action providers, defines four
 * connection settings and builds authenticated clients on demand. Each provider is constructed
 * with this connector and calls CreateClient, which loads Settings, builds an OAuth password-grant
 * handler and wraps it in a QuaviZoClient. OAuth session data lives in a dictionary that Load
 * creates and Unload empties, so handler creation must happen after Load. The Username setting is
 * filled through a browse dialog that connects with the other settings and lists the service's
 * users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sdk = PriraTor.Connectors.Sdk.Client;
using SdkCore = PriraTor.Connectors.Sdk.Core;

using Sdklib = PriraTor.Connectors.Sdk.OAuth;
using lib = PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using PriraTor.Connectors.FentaRen.QuaviZo.Common;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Client
{
    public class Connector : Sdk::IConnector
    {
        #region Private Fields

        /// <summary>
        /// Keyed by "ServiceUrl|ClientId|Username". It is null until Load runs, so Load must
        /// precede any call to CreateOAuthAuthenticationHandler.
        /// </summary>
        private Dictionary<string, Sdklib::SessionData> _sessions;

        #endregion

        #region Public Properties

        public string DocumentationPath { get; }

        public string Id { get; } = "FentaRen.QuaviZo";
        public string DisplayName { get; } = "IT Vision QuaviZo";
        public string Description { get; } = "IT Vision QuaviZo Connector";

        #endregion

        #region Public Methods

        public void RegisterActions(Sdk::IContext context, Sdk::IConnectorActions actions)
        {
            // Each factory lambda passes this connector, so every provider shares its session
            // cache and its CreateClient.
            actions.RegsiterType<Sdk::Actions.IJobImportDocument, Actions.JobImportDocumentProvider>(() => new Actions.JobImportDocumentProvider(this));
            actions.RegsiterType<Sdk::Actions.IJobImportDocuments, Actions.JobImportDocumentsProvider>(() => new Actions.JobImportDocumentsProvider(this));
            actions.RegsiterType<Sdk::Actions.IRoutingImportDocuments, Actions.RoutingImportDocumentsProvider>(() => new Actions.RoutingImportDocumentsProvider(this));

            // Seven providers register under the same IKfiBrowse interface: folders, documents,
            // four lookups and upload mode.
            actions.RegsiterType<Sdk::Actions.IKfiBrowse, Actions.KfiBrowseFoldersProvider>(() => new Actions.KfiBrowseFoldersProvider(this));
            actions.RegsiterType<Sdk::Actions.IKfiBrowse, Actions.KfiBrowseDocumentsProvider>(() => new Actions.KfiBrowseDocumentsProvider(this));

            actions.RegsiterType<Sdk::Actions.IKfiBrowse, Actions.KfiBrowseLookupContentTypesProvider>(() => new Actions.KfiBrowseLookupContentTypesProvider(this));
            actions.RegsiterType<Sdk::Actions.IKfiBrowse, Actions.KfiBrowseLookupDocumentTypesProvider>(() => new Actions.KfiBrowseLookupDocumentTypesProvider(this));
            actions.RegsiterType<Sdk::Actions.IKfiBrowse, Actions.KfiBrowseLookupStatusesProvider>(() => new Actions.KfiBrowseLookupStatusesProvider(this));
            actions.RegsiterType<Sdk::Actions.IKfiBrowse, Actions.KfiBrowseLookupUsersProvider>(() => new Actions.KfiBrowseLookupUsersProvider(this));
            actions.RegsiterType<Sdk::Actions.IKfiBrowse, Actions.KfiBrowseUploadModeProvider>(() => new Actions.KfiBrowseUploadModeProvider(this));

            actions.RegsiterType<Sdk::Actions.IUploadDocument, Actions.UploadDocumentProvider>(() => new Actions.UploadDocumentProvider(this));
        }

        public bool SettingDefinitions(Sdk::IContext context, Sdk::ISettings setting_definitions)
        {
            // Subscribes before the settings are defined, so browse clicks on any of them reach
            // OnBrowseSetting.
            setting_definitions.SettingBrowsing += OnBrowseSetting;

            return Settings.SettingDefinitions(context, setting_definitions);
        }

        #endregion

        #region Private - Sdk::IConnector - Heartbeat/Load/Unload

        /// <summary>
        /// Reports success without contacting the service.
        /// </summary>
        Sdk::ActionResult Sdk::IConnector.Heartbeat(Sdk::IContext context)
		{
			return Sdk::ActionResult.Success;
		}

        Sdk::ActionResult Sdk::IConnector.Load(Sdk::IContext context)
        {
            // Starts with an empty session cache, so sessions from an earlier load are not carried
            // over.
            _sessions = new Dictionary<string, Sdklib::SessionData>();
            return Sdk::ActionResult.Success;
        }

        Sdk::ActionResult Sdk::IConnector.Unload(Sdk::IContext context)
        {
            // The null-conditional lets Unload succeed even without a prior Load; the dictionary
            // is emptied, not discarded.
            _sessions?.Clear();
            return Sdk::ActionResult.Success;
        }

        #endregion

        #region Private - AuthenticationHandler

        /// <summary>
        /// Builds an OAuth password-grant handler against ServiceUrl + "oauth/token". Session data
        /// is reused per service URL, client id and username, so each setup keeps its own tokens.
        /// </summary>
        internal lib::OAuthAuthenticationHandler CreateOAuthAuthenticationHandler(Sdk::IContext context, Settings settings)
        {
            // The client carries only id, secret and username. It seeds new SessionData and is
            // also handed to the OAuthSession below.
            var oc = new Sdklib::OAuthClient
            {
                ClientId = settings.ClientId,
                ClientSecret = settings.ClientSecret,
                Username = settings.Username,
            };

            Sdklib::SessionData session_data;
            // Example: a URL ending "/api/", client "C" and user "N" give a key ending
            // "/api/|C|N"; changing any of the three misses the cache and adds a new entry.
            var session_key = $"{settings.ServiceUrl}|{settings.ClientId}|{settings.Username}";
            if (_sessions.TryGetValue(session_key, out session_data))
                context.LogDebugMessage(SdkCore::LogLevel.Debug, $"Found existing session data: ClientId='{settings.ClientId}'");
            else
            {
                context.LogDebugMessage(SdkCore::LogLevel.Debug, $"Creating new session data: ClientId='{settings.ClientId}'");
                session_data = new Sdklib::SessionData(oc, null);
                _sessions.Add(session_key, session_data);
            }

            // Routing and service contexts end here; CreateClient catches this exception, logs it
            // and returns false.
            if (context.RoutingMode || context.RunningAsService)
                throw new Exception("OAuth is currently not supported when using this connector in a background service.");

            // The token store wraps the cached SessionData for this key.
            var token_store = new Sdklib::MemoryTokenStore(context, session_data);

            // Resolving "oauth/token" relies on the trailing slash that Settings.Load adds: a base
            // ending "/api/" yields ".../api/oauth/token", while one ending "/api" would replace
            // the last segment and yield ".../oauth/token".
            var authorization_server = new Sdklib::AuthorizationServer(null, new Uri(settings.ServiceUrl, "oauth/token"));
            var authorization_provider = Sdklib::AuthorizationProviderFactory.Create(Sdklib::GrantTypes.Password, authorization_server);

            var session = new lib::OAuthSession(context, oc, token_store, authorization_provider);
            return new lib::OAuthAuthenticationHandler(context, session);
        }

        /// <summary>
        /// Returns true with a ready client. Otherwise it returns false with client null, after
        /// logging and showing the message. Every exception from loading settings or building the
        /// handler, including the background-service check, is caught here.
        /// </summary>
        internal bool CreateClient(Sdk::IContext context, Sdk::ISettings connection_settings, out lib::IQuaviZoClient client)
        {
            client = null;

            try
            {
                var settings = new Settings();
                settings.Load(connection_settings);

                var oauth_auth_handler = CreateOAuthAuthenticationHandler(context, settings);

                client = new lib::QuaviZoClient(settings.ServiceUrl, context, oauth_auth_handler);
                return true;
            }
            catch (Exception ex)
            {
                context.LogException(SdkCore::LogLevel.Error, ex);
                context.LogUserErrorMessage($@"CreateClient Ex: {ex.Message}");
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Acts only on the Username setting; browse clicks on other settings leave the value
        /// unchanged.
        /// </summary>
        private void OnBrowseSetting(object sender, Sdk::SettingBrowsingEventArgs e)
        {
            var settings = new Connector.Settings();
            settings.Load(e.ActionSettings);

            if (e.CurrentSetting.Id == Settings.USER_NAME)
            {
                // When the client cannot be built, it returns without setting Cancel; CreateClient
                // has already logged the error.
                if (!CreateClient(e.Context, e.ConnectionSettings, out lib::IQuaviZoClient client))
                    return;

                // Blocks synchronously on the async search and passes an empty search string.
                var users_result = client.SearchUsersAsync("").GetAwaiter().GetResult();
                if (!users_result.Success)
                {
                    e.Cancel = true; // Failed to load users, cancel browsing
                    return;
                }

                var users = users_result.Value;
                // Ids and full names are projected from the same list in the same order, so a
                // picked row maps back to its id: choosing the second row (index 1) stores
                // users[1].UserId.
                var items = users.Select(x => x.UserId).ToList();

                var list_items = users.Select(x => x.FullName).ToList();
                IEnumerable<int> selected;
                // If the form reports anything other than success, NewValue is not set and the
                // setting keeps its value.
                if (e.Context.FormTools.ShowChooseFromListForm("Choose a User", "",
                    list_items, null, false, out selected) == Sdk::ActionResult.Success)
                {
                    e.NewValue = items[selected.First()];
                }
            }
        }

        #region Public Types

        /// <summary>
        /// Reads and defines the connection settings. Each constant equals its property's name and
        /// serves as that setting's id.
        /// </summary>
        public class Settings
        {
            #region Public Constants

            public const string SERVICE_URL = nameof(Settings.ServiceUrl);
            public const string CLIENT_ID = nameof(Settings.ClientId);
            public const string CLIENT_SECRET = nameof(Settings.ClientSecret);
            public const string USER_NAME = nameof(Settings.Username);

            #endregion

            #region Public Properties

            public Uri ServiceUrl { get; private set; }
            public string ClientId { get; private set; }
            public string ClientSecret { get; private set; }
            public string Username { get; private set; }

            #endregion

            #region Public Methods

            /// <summary>
            /// Trims every trailing slash and then adds exactly one, so a value ending "/api//"
            /// becomes "/api/". An empty URL leaves sUrl null, and new Uri then throws;
            /// CreateClient turns that into a false return.
            /// </summary>
            public void Load(Sdk::ISettings action_settings)
            {
                string sUrl = null;
                if (!string.IsNullOrEmpty(action_settings[SERVICE_URL].Value))
                    sUrl = action_settings[SERVICE_URL].Value.TrimEnd('/') + "/";

                ServiceUrl = new Uri(sUrl);
                ClientId = action_settings[CLIENT_ID].Value;
                ClientSecret = action_settings[CLIENT_SECRET].Value;
                Username = action_settings[USER_NAME].Value;
            }

            /// <summary>
            /// Registers Service URL and Client ID as text, Client Secret as a password field and
            /// Username as a read-only browse setting filled through OnBrowseSetting. Client ID
            /// defaults to QuaviZoConstants.CLIENT_ID.
            /// </summary>
            public static bool SettingDefinitions(Sdk::IContext context, Sdk::ISettings setting_definitions)
            {
                setting_definitions.AddTextSetting(SERVICE_URL, "Service URL", "Service URL for QuaviZo", Sdk::ConnectorTextBoxValidations.None, "", "", "");
                
                setting_definitions.AddTextSetting(Settings.CLIENT_ID, "Client ID", "Client ID of the OAuth application registered for Box", Sdk::ConnectorTextBoxValidations.None, lib::QuaviZoConstants.CLIENT_ID, "", "");
                setting_definitions.AddPasswordSetting(Settings.CLIENT_SECRET, "Client Secret", "Client Secret of the OAuth application registered for Box", "", "", "");

                setting_definitions.AddBrowseSetting(Settings.USER_NAME, Settings.USER_NAME, $@"Username for QuaviZo", Sdk::ConnectorBrowseButtons.Browse, Sdk::ConnectorEditModes.ReadOnly, "", "", "");

                return true;
            }

            #endregion
        }

        #endregion
    }
}
