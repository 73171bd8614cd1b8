/*
 * Defines the QuaviZo connector: its identity, the connection settings it registers and reads, and
 * the factories for the download, browse and upload providers. Every provider call goes through
 * CreateClient. CreateClient loads the connection settings, builds an OAuth handler that uses the
 * PKCE authorization code grant against the service's oauth/token endpoint, and wraps that handler
 * in a QuaviZoClient. Failures there are logged and returned as AUTHORISATION_FAILED with a null
 * client, so callers check the status before using the client.
 */
using System;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using PriraTor.Connectors.FentaRen.QuaviZo.Service.Actions;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Service
{
	internal class Connector : IConnector
	{
		public string Id { get; } = "FentaRen.QuaviZo";
		public string DisplayName { get; } = "IT Vision QuaviZo";
		public string Description { get; } = "IT Vision QuaviZo Connector";

		public Connector() { }

		/// <summary>
		/// Each factory passes this connector to the provider it creates, so all providers share
		/// the same settings loading and client creation.
		/// </summary>
		public void RegisterActions(IContext context, IConnectorActions actions)
		{
			// Register the action providers
			actions.RegsiterType<PriraTor.Connectors.Sdk.Service.Actions.IDownload, DocumentDownloadProvider>(() => new DocumentDownloadProvider(this));
			actions.RegsiterType<PriraTor.Connectors.Sdk.Service.Actions.IBrowse, DocumentAndFolderBrowseProvider>(() => new DocumentAndFolderBrowseProvider(this));
			actions.RegsiterType<PriraTor.Connectors.Sdk.Service.Actions.IUpload, UploadDocumentProvider>(() => new UploadDocumentProvider(this));
		}

		public bool SettingDefinitions(IContext context, ISettings setting_definitions)
		{
			return Settings.SettingDefinitions(context, setting_definitions);
		}

		#region Settings

		public class Settings
		{
			public const string SERVICE_URL = "ServiceUrl";
			public const string CLIENT_ID = "ClientId";
			public const string CLIENT_SECRET = "ClientSecret";
			public const string USER_NAME = "Username";


			public Uri ServiceUrl { get; private set; }
			public string ClientId { get; private set; }
			public string ClientSecret { get; private set; }
			public string Username { get; private set; }


			public void Load(ISettings action_settings)
			{
				string base_url = null;
				if (!string.IsNullOrEmpty(action_settings[SERVICE_URL].Value))
				{
					// Trailing slashes are trimmed and exactly one is added back, so a base ending
					// in /api or /api/// becomes /api/. The relative oauth/token then resolves
					// under api instead of replacing that last segment.
					base_url = action_settings[SERVICE_URL].Value.TrimEnd('/') + "/";
				}

				// If the URL is empty or missing, base_url stays null and the Uri constructor
				// throws ArgumentNullException, which CreateClient turns into
				// AUTHORISATION_FAILED.
				ServiceUrl = new Uri(base_url);


				ClientId = action_settings[CLIENT_ID].Value;
				ClientSecret = action_settings[CLIENT_SECRET].Value;
				Username = action_settings[USER_NAME].Value;
			}

			public static bool SettingDefinitions(IContext context, ISettings setting_definitions)
			{
				setting_definitions.AddTextSetting(SERVICE_URL, "Service URL", "Service URL for QuaviZo", TextBoxValidations.None, "");
				setting_definitions.AddTextSetting(CLIENT_ID, "Client ID", "Client ID of the OAuth application registered for Box", TextBoxValidations.None, QuaviZoConstants.CLIENT_ID);
				setting_definitions.AddPasswordSetting(CLIENT_SECRET, "Client Secret", "Client Secret of the OAuth application registered for Box", "");
				setting_definitions.AddTextSetting(USER_NAME, USER_NAME, "Username for QuaviZo", TextBoxValidations.None, "");

				return true;
			}
		}

		#endregion

		#region IClientManager

		/// <summary>
		/// The token store is built over client_authorisation, and the token endpoint is
		/// oauth/token resolved against ServiceUrl. The session ties the OAuth client, the store
		/// and the PKCE provider together for the returned handler.
		/// </summary>
		internal Library.OAuthAuthenticationHandler CreateOAuthAuthenticationHandler(IContext context, Settings settings, ClientAuthorisation client_authorisation)
		{
			var client = new Sdk.OAuth.OAuthClient {ClientId = settings.ClientId, ClientSecret = settings.ClientSecret, Username = settings.Username};
			var token_store = new Sdk.OAuth.ServiceTokenStore(client_authorisation);
			var auth_server = new Sdk.OAuth.AuthorizationServer(null, new Uri(settings.ServiceUrl, "oauth/token"));
			var auth_provider = Sdk.OAuth.AuthorizationProviderFactory.Create(Sdk.OAuth.GrantTypes.AuthorisationCodeClientWithPKCE, auth_server);
			var session = new Library.OAuthSession(context, client, token_store, auth_provider);

			return new Library.OAuthAuthenticationHandler(context, session);
		}
		#endregion

		internal ActionResult CreateClient(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, out Library.IQuaviZoClient client)
		{
			// client is set to null first, so every failure path leaves it null for callers.
			client = null;
			try
			{
				// Get the connection settings
				var settings = new Settings();
				settings.Load(connection_settings);

				// Create the client
				var authentication_handler = CreateOAuthAuthenticationHandler(context, settings, client_authorisation);
				client = new Library.QuaviZoClient(settings.ServiceUrl, context, authentication_handler);
				return new ActionResult(StatusCodes.SUCCESS);
			}
			catch (System.Exception ex)
			{
				context.LogException(LogLevel.ERROR, ex);
				context.LogDebugMessage(LogLevel.ERROR, "CreateClient Ex: " + ex.Message);
				return new ActionResult(StatusCodes.AUTHORISATION_FAILED, ex.Message);
			}
		}



		/// <summary>
		/// Reports success only when a client was built and says it is connected; otherwise it
		/// returns a failure carrying CreateClient's errors. If reading IsConnected throws an
		/// AggregateException, it is flattened and its first inner exception is rethrown, so the
		/// outer handler reports that inner message instead of the wrapper's.
		/// </summary>
		public ActionResult CheckUserAuth(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation)
		{
			try
			{
				var result = CreateClient(context, connection_settings, client_authorisation, out var client);
				try
				{
					return (client != null && client.IsConnected) ? new ActionResult(StatusCodes.SUCCESS) : new ActionResult(StatusCodes.AUTHORISATION_FAILED, result.Errors);
				}
				catch (System.AggregateException ex)
				{
					throw ex.Flatten().InnerException;
				}
			}
			catch (System.Exception ex)
			{
				return new ActionResult(StatusCodes.AUTHORISATION_FAILED, ex.Message);
			}
		}


		/// <summary>
		/// Returns false, offering no interactive authorisation parameters. The lifecycle hooks
		/// below do no work and report success.
		/// </summary>
		public bool InteractiveAuthorisationParameters(IContext context, ISettings connection_settings, InteractiveAuthorisationParameters authorisation_parameters)
		{
			return false;
		}

		public bool Heartbeat(IContext context)
		{
			return true;
		}

		public bool Load(IContext context)
		{
			return true;
		}

		public bool Unload(IContext context)
		{
			return true;
		}
	}
}
