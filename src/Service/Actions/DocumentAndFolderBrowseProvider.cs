/*
 * Exposes a QuaviZo folder tree to the SDK browse action. Each call builds a new client through
 * the shared Connector, fetches a folder or its children, and turns each item into a BrowseNode
 * with a fixed set of display columns. Two checkbox settings decide whether folders and documents
 * can be selected: DetermineSelect reads them for each item and MakeBrowseNode applies the result.
 * Login failures keep the status from CreateClient, while browse errors and exceptions are
 * reported as AUTHORISATION_FAILED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Browse;
using System.Net.Http;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Service.Actions
{
	[ActionDescriptor("DocumentAndFolder", "Browse for Documents and Folders", Description = "Browse for documents and folders.")]
	internal class DocumentAndFolderBrowseProvider : IBrowse
	{
		/// <summary>
		/// Reads the two checkbox values from the browse settings on each call. The constant keys
		/// tie the stored values to the definitions registered in SettingDefinitions.
		/// </summary>
		private class Settings
		{
			public const string BROWSE_FOLDERS = "BrowseFolders";
			public const string BROWSE_DOCUMENTS = "BrowseDocuments";

			public bool BrowseFolders { get; }
			public bool BrowseDocuments { get; }

			public Settings(ISettings action_settings)
			{
				BrowseFolders = action_settings[BROWSE_FOLDERS].Checked;
				BrowseDocuments = action_settings[BROWSE_DOCUMENTS].Checked;
			}

			public static bool SettingDefinitions(IContext context, ISettings browse_settings)
			{
				browse_settings.AddCheckBoxSetting(BROWSE_DOCUMENTS, "Browse Documents", "Browse for Documents to select", "true", "false", true);
				browse_settings.AddCheckBoxSetting(BROWSE_FOLDERS, "Browse Collections", "Browse for Folders to select", "true", "false", false);

				return true;
			}
		}

		public DocumentAndFolderBrowseProvider(Connector connector) { _connector = connector; }

		private readonly Connector _connector;


		public bool SettingDefinitions(IContext context, ISettings browse_settings)
		{
			return Settings.SettingDefinitions(context, browse_settings);
		}


		/// <summary>
		/// Returns the node for node_id together with the column list. On a login failure it
		/// returns the CreateClient status, with "Error logging on" placed ahead of that status's
		/// own errors.
		/// </summary>
		public async Task<GetNodeResult> GetNodeAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token)
		{
			IQuaviZoClient client = null;

			try
			{
				var settings = new Settings(browse_settings);
				var status = _connector.CreateClient(context, connection_settings, client_authorisation, out client);
				if (status.Status != StatusCodes.SUCCESS)
				{
					context.LogDebugMessage(LogLevel.WARNING, "Error logging on");
					return new GetNodeResult(status.Status, new List<string>() { "Error logging on" }.Concat(status.Errors));
				}

				BrowseNode browse_node = null;

				var display_properties = GetDisplayProperties();

				var folder_response = await client.GetFolderAsync(node_id).ConfigureAwait(false);

				// A null node_id is treated as the root, so the node is built even when the lookup
				// failed. A missing value is neither a Folder nor a Record, so MakeBrowseNode then
				// returns the Root node, which cannot be selected.
				if (folder_response.Success || node_id == null)
					browse_node = MakeBrowseNode(folder_response?.Value, DetermineSelect(settings, folder_response?.Value));
				else
				{
					context.LogDebugMessage(LogLevel.WARNING, "Browse failed - " + folder_response.ErrorMessage);
					// When the lookup fails for an id that is not the root, it is reported as
					// AUTHORISATION_FAILED with the client's error message. This is the same
					// status used for exceptions below.
					return new GetNodeResult(StatusCodes.AUTHORISATION_FAILED, new[] { "Browse failed", folder_response.ErrorMessage });
				}

				return new GetNodeResult(StatusCodes.SUCCESS, display_properties, browse_node);
			}
			catch (System.Exception ex)
			{
				context.LogException(LogLevel.ERROR, ex);
				return new GetNodeResult(StatusCodes.AUTHORISATION_FAILED, ex.Message);
			}
		}



		/// <summary>
		/// Lists the items under node_id. The BrowseDocuments flag goes into the client call and is
		/// also used by DetermineSelect for each item that is not a folder.
		/// </summary>
		public async Task<GetChildrenResult> GetChildrenAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings browse_settings, string node_id, CancellationToken cancellation_token)
		{
			Settings settings;
			IQuaviZoClient client = null;

			try
			{
				settings = new Settings(browse_settings);
				var status = _connector.CreateClient(context, connection_settings, client_authorisation, out client);
				if (status.Status != StatusCodes.SUCCESS)
				{
					context.LogDebugMessage(LogLevel.WARNING, "Error logging on");
					return new GetChildrenResult(status.Status, new List<string>() { "Error logging on" }.Concat(status.Errors));
				}

				List<BrowseNode> browse_nodes = null;
				var display_properties = new List<NodeProperty>();

				var response = await client.GetFolderChildrenAsync(node_id, settings.BrowseDocuments).ConfigureAwait(false);

				// A null response means node_id does not name a folder. It is returned as a
				// failure before Success is checked.
				if (response == null)
				{
					return new GetChildrenResult(StatusCodes.AUTHORISATION_FAILED, "Path was not a folder");
				}

				if (response?.Success == true)
				{
					// Items keep the order the client returned them in. Each becomes a folder node
					// or a document node, with its own selectability.
					browse_nodes = response.Value
										   .Select(x => MakeBrowseNode(x, DetermineSelect(settings, x)))
										   .ToList();

					display_properties = GetDisplayProperties();
					return new GetChildrenResult(StatusCodes.SUCCESS, display_properties, browse_nodes);
				}

				return new GetChildrenResult(StatusCodes.AUTHORISATION_FAILED, response?.ErrorMessage);
			}
			catch (Exception ex)
			{
				context.LogException(LogLevel.ERROR, ex);
				return new GetChildrenResult(StatusCodes.AUTHORISATION_FAILED, ex.Message);
			}
		}

		/// <summary>
		/// Folders follow BrowseFolders, and every other item, including a Record or null, follows
		/// BrowseDocuments. For example, with BrowseFolders false and BrowseDocuments true, a
		/// folder row cannot be picked but a document row can.
		/// </summary>
		private bool DetermineSelect(Settings settings, IFolderChildren item)
		{
			if (item is Folder)
			{
				return settings.BrowseFolders;
			}

			return settings.BrowseDocuments;
		}

		/// <summary>
		/// These are the columns declared for the browse grid. Id, Name and Type are the keys
		/// MakeBrowseNode fills in each node's Properties.
		/// </summary>
		private List<NodeProperty> GetDisplayProperties()
		{

			return new List<NodeProperty>()
			{
				new NodeProperty("Id", "Id", NodePropertyTypes.String),
				new NodeProperty("Name", "Name", NodePropertyTypes.String),
				new NodeProperty("Size", "Size", NodePropertyTypes.String),
				new NodeProperty("Type", "Type", NodePropertyTypes.String),
			};
		}

		/// <summary>
		/// Folders become containers that always report having children, so they can be expanded
		/// without listing them first, and Records become leaves. Any other value, including null,
		/// falls through to a Root node with a null Id that is never selectable, whatever
		/// can_select says.
		/// </summary>
		private BrowseNode MakeBrowseNode(IFolderChildren metadata, bool can_select = false)
		{
			if (metadata is Folder folder)
			{
				return new BrowseNode()
				{
					Id = folder.FolderId,
					Name = folder.FolderName,
					CanSelect = can_select,
					IsContainer = true,
					HasChildren = true,
					Properties = new Dictionary<string, string>()
													{
														{ "Id", folder.FolderId },
														{ "Name", folder.FolderName },
														{ "Type", "Folder" }
													}
				};
			}
			if (metadata is Record file)
			{
				return new BrowseNode()
				{
					Id = file.RecId,
					Name = file.Name,
					CanSelect = can_select,
					IsContainer = false,
					HasChildren = false,
					Properties = new Dictionary<string, string>()
													{
														{ "Id", file.RecId },
														{ "Name", file.Name },
														{ "Type", "Document" }
													}
				};
			}
			return new BrowseNode()
			{
				Id = null,
				Name = "Root",
				CanSelect = false,
				IsContainer = true,
				HasChildren = true,
				Properties = new Dictionary<string, string>()
												{
													{ "Id", "" },
													{ "Name", "Root" },
													{ "Type", "Folder" }
												}
			};
		}
	}
}
