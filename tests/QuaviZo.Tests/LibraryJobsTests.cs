/*
 * Calls the QuaviZoClient that StandIn's Client() builds against its sample directory, folders,
 * records and files. Most calls return a result with Success and Value, read here through
 * Task.Result. Client(output) collects what the client logs, and Client(settings: ...) takes the
 * connection settings text from Connection(). Folders and records are reached by RecId (F…, R…,
 * A…) or by other ids such as FIN-002 or 100. The first upload in a test is expected to get R1001.
 */
using System;
using System.IO;
using System.Linq;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using PriraTor.Connectors.Sdk.Core;
using Xunit;
using Record = PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read.Record;

namespace QuaviZo.Tests
{
    /// <summary>
    /// The library's jobs, through the QuaviZoClient that the desktop connector creates.
    /// </summary>
    public class LibraryJobsTests : StandIn
    {
        [Fact]
        public void Connection_says_hello_logs_through_the_context_and_disconnects()
        {
            var output = new StringWriter();
            // The StringWriter receives what the client logs through its context, as the "Logged
            // exception" check below shows.
            var client = Client(output);

            Assert.Equal("Hello, John Doe", client.HelloAsync().Result.Value);
            Assert.True(client.IsConnected);
            // Swapping the user id in the connection settings changes the greeting to that user's
            // full name.
            Assert.Equal("Hello, Anna Smith", Client(settings: Connection().Replace("jdoe", "asmith")).HelloAsync().Result.Value);
            client.LogException(LogLevel.Error, new Exception("boom"));
            Assert.Contains("Logged exception: boom", output.ToString());
            string logged = null;
            // Once LoggerCallback is set, LogMessage hands the message and its arguments to it;
            // the test formats them itself.
            client.LoggerCallback = (level, message, args) => logged = string.Format(message, args);
            client.LogMessage(LogLevel.Debug, "hello");
            Assert.Equal("hello", logged);

            // After Disconnect, calls are expected to return Success false rather than throw.
            client.Disconnect();
            Assert.False(client.HelloAsync().Result.Success);
            client.Dispose();
        }

        [Fact]
        public void Directory_finds_users_groups_roles_securities_and_parameters()
        {
            var client = Client();

            Assert.Equal(new[] { "asmith" }, client.SearchUsersAsync("an", 1).Result.Value.Select(x => x.UserId));
            Assert.Equal("Ben King", client.GetUserAsync("bking").Result.Value.FullName);
            Assert.Equal("cwong", client.GetUserByEmailAsync("cara.wong@example.com").Result.Value.UserId);
            Assert.Equal(new[] { "FIN", "REC" }, client.GetGroupsAsync().Result.Value.Select(x => x.GroupId));
            Assert.Equal(new[] { "anna.smith@example.com", "ben.king@example.com" }, client.GetGroupsMembersEmailsAsync("FIN").Result.Value);
            Assert.Equal(new[] { "EDITOR" }, client.GetRolesAsync("edit").Result.Value.Select(x => x.RoleId));
            Assert.Equal("Reader", client.GetRoleByIdAsync("READER").Result.Value.Description);
            // The empty first argument with role EDITOR is expected to give both a user (asmith)
            // and a group (FIN).
            Assert.Equal(new[] { "asmith", "FIN" }, client.GetSecuritiesAsync("", "EDITOR").Result.Value.Select(x => x.AccessId));
            Assert.Equal(new[] { "TYPES", "MAXSIZE" }, client.GetParametersAsync("UPLOAD").Result.Value.Select(x => x.ParamCode));
        }

        [Fact]
        public void Dictionaries_give_codes_and_names()
        {
            var client = Client();

            Assert.Equal("Letter", client.GetDocumentTypesAsync().Result.Value["LET"]);
            Assert.Equal("Final", client.GetDocumentStatusesAsync().Result.Value["FINAL"]);
            Assert.Equal("Contract", client.GetContentTypesAsync().Result.Value["CON"]);
            Assert.Contains("Invoice", client.GetSummariesAsync().Result.Value);
        }

        [Fact]
        public void Folders_are_searched_listed_and_found_by_any_id()
        {
            var client = Client();

            // The flag changes the match: true gives only F2 (Invoices), false also gives F3 (Old
            // Invoices).
            Assert.Equal(new[] { "F2" }, client.SearchFoldersAsync("invoices", true).Result.Value.Select(x => x.RecId));
            Assert.Equal(new[] { "F2", "F3" }, client.SearchFoldersAsync("invoices", false).Result.Value.Select(x => x.RecId));
            // Only the top-level folders, F1 and F4, the Root window's Finance and Legal.
            Assert.Equal(new[] { "F1", "F4" }, client.GetFoldersAsync().Result.Value.Select(x => x.RecId));
            Assert.Equal("F2", client.GetFolderAsync("FIN-002").Result.Value.RecId);
            // Children are found through "100", an id other than a RecId; the false flag's effect
            // is not checked here.
            Assert.Equal(new[] { "F2", "F3" }, client.GetFolderChildrenAsync("100", false).Result.Value.Select(x => x.RecId));
            // F4 holds folder F5, and F5 holds records R104 and R105, so concatenating the two
            // listings gives all three.
            Assert.Equal(new[] { "F5", "R104", "R105" }, client.GetFolderChildrenAsync("F4").Result.Value.Concat(client.GetFolderChildrenAsync("F5").Result.Value).Select(x => x.RecId));
            Assert.Equal(new[] { "F2", "F5" }, client.GetUserFavouriteFoldersAsync().Result.Value.Select(x => x.RecId));
            Assert.Equal(new[] { "F5" }, client.GetUserFavouriteFoldersAsync(folder_name: "contr").Result.Value.Select(x => x.RecId));
            Assert.Equal(new[] { "F2" }, client.SearchUserFavouriteFoldersAsync("FIN").Result.Value.Select(x => x.RecId));
            Assert.Equal(new[] { "F4", "F5" }, client.SearchFoldersByKeywordsAsync("legal").Result.Value.Select(x => x.RecId));
        }

        [Fact]
        public void Records_are_searched_found_and_list_their_attachments()
        {
            var client = Client();

            Assert.Equal(new[] { "R101", "R102", "R103" }, client.SearchRecordsAsync("invoice").Result.Value.Select(x => x.RecId));
            var found = client.SearchRecordsOrDocumentsAsync("contract").Result.Value;
            // Records and folders come back mixed, and the first hit, F5, is typed as a Folder.
            Assert.Equal(new[] { "F5", "R104", "R105" }, found.Select(x => x.RecId));
            Assert.IsType<Folder>(found[0]);
            Assert.Equal("Contract with Acme", client.GetRecordAsync("R104").Result.Value.Summary);
            Assert.All(client.GetAttachmentsAsync("R101").Result.Value, x => Assert.Equal("R101", x.ParentRecId));
        }

        [Fact]
        public void Files_are_downloaded_by_id_record_or_attachment_and_uploaded_with_metadata()
        {
            var client = Client();

            // Each download returns the path it wrote, named after the stored file name, not the
            // id.
            Assert.Equal(Path.Combine(Folder, "invoice-1002.pdf"), client.DownloadFileAsync("R102", Folder).Result.Value);
            Assert.Equal("Paid in full.", File.ReadAllText(client.DownloadFileAsync(new Record { RecId = "R103" }, Folder).Result.Value));
            Assert.Equal("Checked by Anna.", File.ReadAllText(client.DownloadFileAsync(new Attachment { RecId = "A202" }, Folder).Result.Value));
            // Returns the paths of the downloaded files; only the file matching "*acme*" under F5
            // is expected.
            Assert.Equal(new[] { Path.Combine(Folder, "contract-acme.pdf") }, client.DownloadFilesAsync("F5", "*acme*", "", Folder, 0).Result.Value);

            // The Create.Record model is not the Read Record aliased above. The folder is given as
            // the value "210", which the check below finds to be F5.
            var metadata = new PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Create.Record
            {
                DocType = "LET", Summary = "Reply", ReceivedDate = new DateTime(2026, 12, 2),
                Folders = new[] { new UploadFolderReference { Value = "210" } }.ToList()
            };
            var id = client.UploadFileAsync(NewFile("reply.txt", "reply"), metadata).Result.Value;
            Assert.Equal("R1001", id);
            Assert.Equal("reply.txt", client.GetFolderChildrenAsync("F5").Result.Value.OfType<Record>().Single(x => x.RecId == id).Name);
        }
    }
}
