using System.IO;
using System.Linq;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>
    /// The service connector's jobs, run through the host stand-in as the service runs them.
    /// </summary>
    public class ServiceJobsTests : StandIn
    {
        [Theory]
        [InlineData("quavizo-secret", "Result: OK")]
        [InlineData("wrong", "Result: AUTHORISATION_FAILED")]
        public void CheckUserAuth_succeeds_only_for_credentials_the_service_answers(string secret, string expected)
        {
            Assert.Contains(expected, RunHost(Connection(secret), "", "service", "connection", "check"));
        }

        /// <summary>
        /// With no node the root and its two containers are listed, and node 110 lists its records
        /// as selectable. With folders browsable and documents off, folders become selectable and
        /// no records appear. The trailing "Result" proves nothing is printed between the children
        /// and the result line.
        /// </summary>
        [Theory]
        [InlineData("", null, "Node:  Root [container]\nChild: 100 Finance [container]\nChild: 200 Legal [container]")]
        [InlineData("", "110", "Node: 110 Invoices [container]\nChild: R101 invoice-1001.pdf [selectable]\nChild: R102 invoice-1002.pdf [selectable]")]
        [InlineData("DocumentAndFolder.BrowseFolders=true\nDocumentAndFolder.BrowseDocuments=false", "100", "Node: 100 Finance [container] [selectable]\nChild: 110 Invoices [container] [selectable]\nChild: 120 Old Invoices [container] [selectable]\nResult")]
        public void DocumentAndFolder_lists_a_node_and_its_children_selectable_as_set(string settings, string node, string expected)
        {
            // A null node is dropped from the arguments so the job runs without one, and line
            // endings are normalised so the expected text matches on any platform.
            var output = RunHost(settings, "", new[] { "service", "DocumentAndFolder", "run", node }.Where(x => x != null).ToArray()).Replace("\r\n", "\n");

            Assert.Contains(expected, output);
        }

        [Fact]
        public void Document_download_gives_the_records_content_and_file_name()
        {
            var target = Path.Combine(Folder, "out.pdf");
            var output = RunHost("", "", "service", "Document", "run", "R101", target);

            // 20 bytes is the length of the content checked on the next line.
            Assert.Contains("File name: invoice-1001.pdf, 20 bytes", output);
            Assert.Equal("Invoice 1001: 120.00", File.ReadAllText(target));
        }

        [Fact]
        public void UploadDocument_creates_the_record_and_adds_a_DOCID_reference()
        {
            // Folder LEG-002 must resolve to parent F5, the Owners value is split on "||", and
            // Managers, never set, stays null.
            var output = RunHost("Field.Folders=LEG-002\nField.Owners=jdoe || cwong", "", "service", "UploadDocument", "run", NewFile("letter.pdf", "letter"));

            Assert.Contains("Reference DOCID (Id) = R1001", output);
            var record = Client().GetRecordAsync("R1001").Result.Value;
            Assert.Equal("F5", record.ParentRecId);
            Assert.Equal(new[] { "jdoe", "cwong" }, record.Owners.Select(x => x.Value));
            Assert.Null(record.Managers);

            // A second upload in the same service instance gets the next id, R1002, and without a
            // Folders field it gets no parent.
            Assert.Contains("Reference DOCID (Id) = R1002", RunHost("", "", "service", "UploadDocument", "run", NewFile("note.pdf", "note")));
            Assert.Null(Client().GetRecordAsync("R1002").Result.Value.ParentRecId);
        }
    }
}
