/*
 * Drives the desktop connector through the StandIn base class's RunHost. Each call passes a
 * settings string of "Action.Setting=value" lines, the answers a user would type (one line per
 * prompt), and the host, job and verb words, then matches the printed output. Some tests also
 * check side effects: files written into Folder, and records read back, or found deleted, through
 * Client(). Expected ids such as R1001 for the first upload assume that each test starts from
 * StandIn's sample data.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>
    /// The desktop connector's jobs, run through the host stand-in as a user runs them.
    /// </summary>
    public class DesktopJobsTests : StandIn
    {
        [Fact]
        public void Username_browse_lists_full_names_and_stores_the_user_id()
        {
            // Answer 2 picks the second listed user: the list shows full names, but the stored
            // setting is the user id.
            var output = RunHost("", "2\n", "desktop", "connection", "browse", "Username");

            Assert.Contains("  2 Anna Smith", output);
            Assert.Contains("Username = asmith", output);
        }

        [Fact]
        public void ImportDocument_downloads_the_chosen_attachment_and_adds_its_references()
        {
            // Starting in folder F2, the two answers of 1 are expected to end at attachment A201
            // of record R101. The record is added as a header reference and the attachment as a
            // detail reference.
            var output = RunHost("ImportDocument.ImportFolder=F2", "1\n1\n", "desktop", "ImportDocument", "run", Folder);

            Assert.Contains("Returned path: " + Path.Combine(Folder, "invoice-1001-scan.tif"), output);
            Assert.Equal("scan of invoice 1001", File.ReadAllText(Path.Combine(Folder, "invoice-1001-scan.tif")));
            Assert.Contains("Reference RecordId (Header) = R101", output);
            Assert.Contains("Reference AttachmentId (Detail) = A201", output);
            // Going up from F2 lists its parent's children, F2 and F3, as
            // GetFolderChildrenAsync("100") shows in LibraryJobsTests, so answer 2 stores F3.
            Assert.Contains("ImportFolder = F3", RunHost("ImportDocument.ImportFolder=F2", "up\n2\n", "desktop", "ImportDocument", "browse", "ImportFolder"));
        }

        [Fact]
        public void ImportDocuments_downloads_the_matching_files_and_deletes_on_the_service()
        {
            // Both PDFs under F2 are expected in Folder. Afterwards R102, whose file
            // invoice-1002.pdf matches the last argument, is no longer found on the service.
            var output = RunHost("ImportDocuments.ImportFolder=F2", "", "desktop", "ImportDocuments", "run", Folder, "*.pdf", "invoice-1002*");

            Assert.Contains("Result: Success", output);
            Assert.Equal(new[] { "invoice-1001.pdf", "invoice-1002.pdf" }, Directory.GetFiles(Folder, "*.pdf").Select(Path.GetFileName).OrderBy(x => x));
            // A record that is not found comes back as a result whose Success is false, not as an
            // exception.
            Assert.False(Client().GetRecordAsync("R102").Result.Success);
        }

        [Fact]
        public void RouteImportDocuments_is_refused_by_the_OAuth_check_in_routing_mode()
        {
            // The expected message and the empty Folder show that the job stops before any
            // download.
            var output = RunHost("RouteImportDocuments.ImportFolder=F2", "", "desktop", "RouteImportDocuments", "run", Folder);

            Assert.Contains("OAuth is currently not supported", output);
            Assert.Contains("Result: Error", output);
            Assert.Empty(Directory.GetFiles(Folder, "*.pdf"));
        }

        [Fact]
        public void BrowseFolders_stores_the_folder_number_and_its_start_folder_setting_a_RecId()
        {
            // Answer 1 picks F2, the first child of F1. What is stored is its folder number
            // FIN-002, not its RecId.
            Assert.Contains("Value: FIN-002", RunHost("BrowseFolders.RootFolder=F1", "1\n", "desktop", "BrowseFolders", "dialog"));
            // Going up from F1 reaches the root, whose folders are F1 and F4, so answer 2 stores
            // the RecId F4.
            Assert.Contains("RootFolder = F4", RunHost("BrowseFolders.RootFolder=F1", "up\n2\n", "desktop", "BrowseFolders", "browse", "RootFolder"));
        }

        [Fact]
        public void BrowseRecords_stores_the_records_RecId()
        {
            // From the root: Finance, then Invoices, then the second record, Invoice 1002, whose
            // RecId R102 is stored.
            var output = RunHost("", "1\n1\n2\n", "desktop", "BrowseRecords", "dialog");

            Assert.Contains("Value: R102", output);
        }

        /// <summary>
        /// Lists print the stored keys (codes or user ids), not names. DisplayAsList switches the
        /// field type from BrowseDialog to List. With MultiSelect, the answer "1 3" picks jdoe and
        /// bking and joins them with " || ". The pattern \r?\n accepts either line ending.
        /// </summary>
        [Theory]
        [InlineData("BrowseContentTypes.DisplayAsList=true", "BrowseContentTypes", "list", "", "Value: INV\r?\nValue: CON\r?\nValue: COR")]
        [InlineData("BrowseStatuses.DisplayAsList=true", "BrowseStatuses", "type", "", "Field type: List")]
        [InlineData("", "BrowseDocumentTypes", "type", "", "Field type: BrowseDialog")]
        [InlineData("", "BrowseDocumentTypes", "dialog", "3\n", "  3 Letter(.|\n)*Value: LET")]
        [InlineData("", "BrowseUsers", "list", "", "Value: jdoe\r?\nValue: asmith\r?\nValue: bking\r?\nValue: cwong")]
        [InlineData("BrowseUsers.MultiSelect=true", "BrowseUsers", "dialog", "1 3\n", "Value: jdoe \\|\\| bking")]
        [InlineData("", "BrowseUploadModes", "dialog", "3\n", "Append the Upload Document as a new Document(.|\n)*Value: AppendNew")]
        public void Lookup_fields_list_keys_or_store_the_chosen_key(string settings, string action, string verb, string answers, string expected)
        {
            Assert.Matches(expected, RunHost(settings, answers, "desktop", action, verb));
        }

        /// <summary>
        /// Folders needs "open 1" to enter Finance before choosing Invoices (FIN-002). For
        /// Managers, "2 3" picks asmith and bking from the user order jdoe, asmith, bking, cwong.
        /// </summary>
        [Theory]
        [InlineData("Folders", "open 1\n1\n", "FIN-002")]
        [InlineData("Upload Mode", "2\n", "Replace")]
        [InlineData("Content Type", "2\n", "CON")]
        [InlineData("Document Type", "1\n", "INT")]
        [InlineData("Managers", "2 3\n", "asmith || bking")]
        [InlineData("Owners", "4\n", "cwong")]
        [InlineData("Status", "3\n", "ARCH")]
        public void UploadDocument_field_pickers_store_the_key(string field, string answers, string expected)
        {
            Assert.Contains("Value: " + expected, RunHost("", answers, "desktop", "UploadDocument", "field", field));
        }

        [Fact]
        public void UploadDocument_creates_the_record_with_the_fields_metadata()
        {
            // Without field settings, Document Type defaults to INT.
            Assert.Contains("Value: Document Type = INT", RunHost("", "", "desktop", "UploadDocument", "fields"));

            var file = NewFile("scan.pdf", "scanned");
            // Settings are newline-separated "Field.Name=value" lines. The folder number FIN-002
            // becomes the parent RecId F2, the date text becomes a DateTime, and Owners, never
            // set, stays null.
            var output = RunHost("Field.Folders=FIN-002\nField.Managers=asmith || bking\nField.Received Date=2026-12-01\nField.Summary=Scan", "", "desktop", "UploadDocument", "run", file);

            Assert.Contains("Reference DOCID (Text) = R1001", output);
            var record = Client().GetRecordAsync("R1001").Result.Value;
            Assert.Equal(new[] { "asmith", "bking" }, record.Managers.Select(x => x.Value));
            Assert.Equal("F2", record.ParentRecId);
            Assert.Equal("INT", record.DocType);
            Assert.Equal(new System.DateTime(2026, 12, 1), record.ReceivedDate);
            Assert.Null(record.Owners);

            // A second upload without field settings gets the next id, R1002, and no parent
            // folder.
            Assert.Contains("Reference DOCID (Text) = R1002", RunHost("", "", "desktop", "UploadDocument", "run", file));
            Assert.Null(Client().GetRecordAsync("R1002").Result.Value.ParentRecId);
        }

        [Fact]
        public void Browse_window_walks_to_root_expands_searches_and_moves_back_and_forward()
        {
            // Trace: starting at Invoices (F2), up goes to Finance and up again to Root. Back
            // returns to Finance and forward to Root, so each of those two windows is expected
            // twice. Answer 2 opens Legal, and the search lists Contract with Acme, whose choice
            // stores R104. After a search, Forward shows as disabled.
            var output = RunHost("BrowseRecords.RootFolder=F2", "up\nup\nback\nforward\n2\nsearch acme\n1\n", "desktop", "BrowseRecords", "dialog");

            Assert.Matches("Window: Root > Finance > Invoices ==\r?\n  1 Invoice 1001 \\[open\\] \\[choose\\]", output);
            Assert.Equal(2, Regex.Matches(output, "Window: Root > Finance ==\r?\n  1 Invoices \\[open\\]\r?\n  2 Old Invoices").Count);
            Assert.Equal(2, Regex.Matches(output, "Window: Root ==\r?\n  1 Finance \\[open\\]\r?\n  2 Legal \\[open\\]").Count);
            Assert.Matches("Window: Root > Legal > Search 'acme' ==\r?\n  1 Contract with Acme \\[open\\] \\[choose\\]\r?\nMenu: Back, Forward \\(disabled\\)", output);
            Assert.Contains("Value: R104", output);
        }

        [Fact]
        public void Cancelled_browse_window_imports_nothing()
        {
            // An empty answer cancels the window, so the result is NotSet.
            Assert.Contains("Result: NotSet", RunHost("ImportDocument.ImportFolder=F2", "\n", "desktop", "ImportDocument", "run", Folder));
        }
    }
}
