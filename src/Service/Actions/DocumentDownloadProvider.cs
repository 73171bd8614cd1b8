/*
 * Serves a QuaviZo document as a stream for the SDK download action. After CreateClient succeeds,
 * the client saves the document into the system temp folder. The saved file is then reopened with
 * delete-on-close and returned in the result together with its length. Login failures keep the
 * CreateClient status, while download errors and exceptions are reported as AUTHORISATION_FAILED.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Download;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using PriraTor.Connectors.Sdk.Common;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Service.Actions
{
	[ActionDescriptor("Document", "Download a Document", Description = "Download a document.")]
	internal class DocumentDownloadProvider : IDownload
	{
		/// <summary>
		/// Holds the Import Folder text setting. An empty value is turned into null, so null is the
		/// only "not set" state.
		/// </summary>
		private class Settings
		{
			public const string IMPORT_FOLDER_PARAM_ID = "ImportFolder";

			public string ImportFolder { get; private set; }

			public Settings(ISettings action_settings)
			{
				string download_folder_path = action_settings[IMPORT_FOLDER_PARAM_ID].Value;
				ImportFolder = string.IsNullOrEmpty(download_folder_path) ? null : download_folder_path;
			}

			public static bool SettingDefinitions(IContext context, ISettings download_settings)
			{
				download_settings.AddTextSetting(IMPORT_FOLDER_PARAM_ID, "Import Folder", "Enter the folder on QuaviZo to import from.", TextBoxValidations.None, "");

				return true;
			}
		}

		public DocumentDownloadProvider(Connector connector) { _connector = connector; }

		private readonly Connector _connector;


		public bool SettingDefinitions(IContext context, ISettings download_settings)
		{
			return Settings.SettingDefinitions(context, download_settings);
		}


		public async Task<GetContentStreamResult> GetContentStreamAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings download_settings, string node_id, CancellationToken cancellation_token)
		{
			Library.IQuaviZoClient client = null;

			try
			{
				// Create and validate the connection
				var result = _connector.CreateClient(context, connection_settings, client_authorisation, out client);
				if (result.Status != StatusCodes.SUCCESS)
				{
					context.LogDebugMessage(LogLevel.WARNING, "Error logging on");
					return new GetContentStreamResult(result.Status, new[] { "Error logging on" }.Concat(result.Errors));
				}

				var setting = new Settings(download_settings);

				context.LogDebugMessage(LogLevel.DEBUG, "Getting document by id '" + node_id + "'");
				var temp_path = System.IO.Path.GetTempPath();
				// The client writes the file into the temp folder and returns its path, whose file
				// name is joined to temp_path below.
				var download_file_response = await client.DownloadFileAsync(node_id, temp_path).ConfigureAwait(false);
				// If the download fails, no path is read and no stream is opened.
				if (!download_file_response.Success)
					return new GetContentStreamResult(StatusCodes.AUTHORISATION_FAILED, download_file_response.ErrorMessage);

				// Only the file name part of the returned path is kept and joined back onto
				// temp_path, so the file is opened in the temp folder.
				var download_filename = System.IO.Path.GetFileName(download_file_response.Value);

				var download_file_path = System.IO.Path.Combine(temp_path, download_filename);

				context.LogDebugMessage(LogLevel.DEBUG, "Downloaded file from QuaviZo: " + node_id);

				context.LogDebugMessage(LogLevel.DEBUG, "Opening file stream with DeleteOnClose option '" + download_file_path + "'");
				// DeleteOnClose removes the temp file when the returned stream is disposed, so
				// whoever owns ContentStream also owns the cleanup. FileShare.Read lets other
				// readers open the file in the meantime. Because of OpenOrCreate, a missing file
				// gives an empty stream instead of an exception.
				var fs = new FileStream(download_file_path, FileMode.OpenOrCreate,
													  FileAccess.ReadWrite, FileShare.Read, 4096,
													  FileOptions.DeleteOnClose);

				// The length is read from the open stream, so it matches the file as the client
				// saved it.
				return new GetContentStreamResult()
				{
					Status = StatusCodes.SUCCESS,
					FileName = FileSystemUtil.GenerateVersionedFilePath(download_filename, 0),
					ContentLength = fs.Length,
					ContentStream = fs
				};
			}
			catch (System.Exception ex)
			{
				// Any exception, including a failure to open the FileStream, is logged and
				// returned as AUTHORISATION_FAILED with a prefix naming this method.
				context.LogException(LogLevel.ERROR, ex);
				return new GetContentStreamResult(StatusCodes.AUTHORISATION_FAILED, "GetContentStreamAsync Ex: " + ex.Message);
			}
		}

	}
}
