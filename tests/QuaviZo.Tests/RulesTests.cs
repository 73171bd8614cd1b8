using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PriraTor.Connectors.FentaRen.QuaviZo.Common;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Errors;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using PriraTor.Connectors.FentaRen.QuaviZo.UI;
using PriraTor.Connectors.FentaRen.QuaviZo.Utils.Extensions;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using PriraTor.Connectors.Sdk.UI.BrowseWindow;
using QuaviZoServer;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RulesTests : StandIn
    {
        #region Upload fields

        /// <summary>
        /// An unparseable mode or date on desktop and empty ones on service both still create
        /// R1001, differing only in the reference kind (Text or Id), while Replace and AppendNew
        /// are refused with a host-specific result.
        /// </summary>
        [Theory]
        [InlineData("desktop", "Bogus", "not a date", "Reference DOCID (Text) = R1001")]
        [InlineData("service", "", "", "Reference DOCID (Id) = R1001")]
        [InlineData("desktop", "Replace", "", "Result: Error")]
        [InlineData("service", "AppendNew", "", "Result: IndexingProcessFailed")]
        public void Upload_falls_back_to_CreateNew_and_today_splits_users_and_refuses_other_modes(string host, string mode, string date, string expected)
        {
            // Managers are given as one " || "-separated value, which must come back as two
            // separate users on the stored record.
            var settings = $"Field.Upload Mode={mode}\nField.Received Date={date}\nField.Managers=asmith || bking";
            var output = RunHost(settings, "", host, "UploadDocument", "run", NewFile("scan.pdf", "scan"));

            Assert.Contains(expected, output);
            var record = Client().GetRecordAsync("R1001").Result;
            // Only rows expecting a Reference line should leave a record behind, so the refused
            // modes must fail before anything is created.
            Assert.Equal(expected.StartsWith("Reference"), record.Success);
            if (record.Success)
            {
                // Both the blank date and "not a date" must end up as today's date.
                Assert.Equal(DateTime.Today, record.Value.ReceivedDate);
                Assert.Equal(new[] { "asmith", "bking" }, record.Value.Managers.Select(x => x.Value));
            }
        }

        [Fact]
        public void Upload_mode_display_names_parse_back_to_their_modes()
        {
            // Each UploadMode's display name must parse back with Enum.TryParse, which matches
            // member names case-sensitively by default, so a display name that differs from its
            // member name fails here.
            foreach (UploadMode mode in Enum.GetValues(typeof(UploadMode)))
            {
                Assert.True(Enum.TryParse(mode.GetDisplayName(), out UploadMode parsed));
                Assert.Equal(mode, parsed);
            }
        }

        #endregion

        #region Library

        /// <summary>
        /// An absent or empty status gives PostResponse, and a non-empty status such as "404" gives
        /// OtherError.
        /// </summary>
        [Theory]
        [InlineData("{\"message\":\"42\"}", typeof(PostResponse))]
        [InlineData("{\"status\":\"\",\"message\":\"42\"}", typeof(PostResponse))]
        [InlineData("{\"status\":\"404\",\"message\":\"gone\"}", typeof(OtherError))]
        public void MessageHolderConverter_chooses_by_status(string json, Type expected)
        {
            Assert.IsType(expected, JsonConvert.DeserializeObject<IMessageHolder>(json, new MessageHolderConverter()));
        }

        [Fact]
        public void ClientResult_Error_of_a_result_keeps_its_success_and_message()
        {
            // Wrapping a failed untyped result in a typed Error carries over its failure and
            // message.
            Assert.False(ClientResult<int>.Error(ClientResult.Error("bad")).Success);
            Assert.Equal("bad", ClientResult<int>.Error(ClientResult.Error("bad")).ErrorMessage);
            // Error of an Ok result stays successful, so Error copies the wrapped result's success
            // rather than forcing a failure.
            Assert.True(ClientResult.Error(ClientResult.Ok()).Success);
        }

        /// <summary>
        /// An empty download pattern takes all three files, and a limit of 0 means no limit.
        /// "*.PDF" matches both pdfs regardless of case, but limit 1 keeps only the first. "|"
        /// separates patterns, so "*.txt|invoice-1001*" takes two files, and delete "*.txt" removes
        /// R103 from the folder.
        /// </summary>
        [Theory]
        [InlineData("", "", 0, "invoice-1001.pdf invoice-1002.pdf remittance-1001.txt", "R101 R102 R103")]
        [InlineData("*.PDF", "", 1, "invoice-1001.pdf", "R101 R102 R103")]
        [InlineData("*.txt|invoice-1001*", "*.txt", 0, "invoice-1001.pdf remittance-1001.txt", "R101 R102")]
        public void DownloadFilesAsync_takes_matching_files_up_to_the_limit_and_deletes_matching_ones(string download, string delete, int limit, string downloaded, string remaining)
        {
            var client = Client();

            var files = client.DownloadFilesAsync("F2", download, delete, Folder, limit).Result.Value;

            Assert.Equal(downloaded, string.Join(" ", files.Select(Path.GetFileName)));
            // The record ids still in F2 after the call show which files the delete pattern
            // removed.
            Assert.Equal(remaining, string.Join(" ", client.GetFolderChildrenAsync("F2").Result.Value.Select(x => x.RecId)));
        }

        [Fact]
        public void Service_errors_come_back_as_error_results_with_the_services_message()
        {
            // A wrong secret surfaces the service's own message from HelloAsync rather than a
            // generic failure.
            Assert.Equal("The client id or secret is not valid.", Client(null, Connection("wrong")).HelloAsync().Result.ErrorMessage);
            var client = Client();

            Assert.Equal("Folder XX not found", client.GetFolderAsync("XX").Result.ErrorMessage);
            // A null folder id must yield a failed result, not an exception.
            Assert.False(client.GetFolderAsync(null).Result.Success);
            // The upload names a folder reference the service does not have, so the service's
            // not-found message must come back on the upload result.
            var upload = client.UploadFileAsync(NewFile("a.txt", "a"), new PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Create.Record { Folders = new List<UploadFolderReference> { new UploadFolderReference { Value = "NOPE" } } }).Result;
            Assert.Equal("Folder NOPE not found", upload.ErrorMessage);
        }

        [Fact]
        public void Empty_service_url_is_refused_when_the_client_is_created()
        {
            // Because these settings contain "ServiceUrl=", RunHost does not prepend the working
            // connection, leaving the URL empty.
            var output = RunHost("ServiceUrl=\nClientSecret=quavizo-secret", "", "desktop", "BrowseUsers", "list");

            Assert.Contains("Error: CreateClient Ex:", output);
            Assert.Contains("Result: Failed", output);
        }

        [Fact]
        public void Unknown_service_node_is_refused()
        {
            // A node id the service does not know is reported with the service's not-found
            // message.
            Assert.Contains("Error: Folder 999 not found", RunHost("", "", "service", "DocumentAndFolder", "run", "999"));
        }

        #endregion

        #region OAuth

        [Fact]
        public void Expired_service_token_is_refreshed_and_no_sign_in_is_refused()
        {
            // SignIn yields an authorisation holding a token and an expiry. Moving the expiry a
            // minute into the past forces the service client to refresh the token before calling.
            var authorisation = Host.Program.SignIn(new Host.HostSettings(Values(Connection() + "ClientId=PriraTor\n"), ""), TextWriter.Null);
            var signed_in_token = authorisation.AccessToken;
            authorisation.ExpiresAt = DateTime.UtcNow.AddMinutes(-1);

            Assert.True(ServiceClient(authorisation).HelloAsync().Result.Success);
            // Refreshing must replace the token and push the expiry into the future.
            Assert.NotEqual(signed_in_token, authorisation.AccessToken);
            Assert.True(authorisation.ExpiresAt > DateTime.UtcNow);
            // An authorisation that never signed in is refused with this message instead of
            // calling the service.
            Assert.Equal("The user must sign in through the host first.", ServiceClient(new ClientAuthorisation()).HelloAsync().Result.ErrorMessage);
        }

        [Fact]
        public void Refused_token_is_renewed_once_and_the_call_retried()
        {
            // The first call obtains a token. The test expects the restarted service on the same
            // port and data file not to accept it, so the second call only succeeds if the client
            // renews the token and retries.
            var client = Client();
            Assert.True(client.HelloAsync().Result.Success);
            Service.Dispose();

            using (var restarted = new QuaviZoService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), new Uri(Service.Url).Port))
            {
                restarted.Start();
                Assert.Equal("Hello, John Doe", client.HelloAsync().Result.Value);
            }
        }

        /// <summary>
        /// Builds a service connector client for the given authorisation, calling
        /// SettingDefinitions before CreateClient as StandIn.Client does. The returned client is
        /// used without checking CreateClient's return value.
        /// </summary>
        private IQuaviZoClient ServiceClient(ClientAuthorisation authorisation)
        {
            var connector = new PriraTor.Connectors.FentaRen.QuaviZo.Service.Connector();
            var settings = new Host.HostSettings(Values(Connection()), "");
            var context = new Host.ConsoleContext(new StringReader(""), TextWriter.Null);
            connector.SettingDefinitions(context, settings);
            connector.CreateClient(context, settings, authorisation, out var client);
            return client;
        }

        #endregion

        #region Browse window

        [Fact]
        public void BrowseTypes_are_all_four_without_definitions_or_only_those_given()
        {
            // With no arguments all four types come back in this order; with FOLDER only Folder
            // does.
            Assert.Equal(new[] { "Root", "Folder", "Record", "Attachment" }, new BrowseTypes().Select(x => x.Name));
            Assert.Equal(new[] { "Folder" }, new BrowseTypes(BrowseTypes.FOLDER).Select(x => x.Name));
        }

        /// <summary>
        /// F2 walks up through Invoices and Finance and is listed from Root down. An unknown or
        /// null id yields only Root.
        /// </summary>
        [Theory]
        [InlineData("F2", "Root Finance Invoices")]
        [InlineData("XX", "Root")]
        [InlineData(null, "Root")]
        public void GotoRootFolderAsync_walks_up_to_Root(string folder_id, string expected)
        {
            var mediator = new QuaviZoBrowseWindowMediator(Client());

            Assert.Equal(expected, string.Join(" ", mediator.GotoRootFolderAsync(folder_id).Result.Select(x => x.Name)));
        }

        /// <summary>
        /// Scope "" matches no browse type, and the search then covers folders and records. Scope
        /// Attachment returns null rather than an empty list.
        /// </summary>
        [Theory]
        [InlineData("", "contract", "F5 R104 R105")]
        [InlineData("Folder", "invoices", "F2")]
        [InlineData("Record", "acme", "R104")]
        [InlineData("Attachment", "acme", null)]
        public void SearchAsync_searches_by_the_scope(string scope, string term, string expected)
        {
            // Keeps only the browse type named by the scope, or none when the scope is "".
            var mediator = new QuaviZoBrowseWindowMediator(Client(), new BrowseTypes().Where(x => x.Name == scope).ToArray());
            var search = new SearchDefinition { SearchTerm = term, Scope = mediator.GetSearchScopeAsync(null).Result };

            var found = mediator.SearchAsync(new ViewerItemSearch(search)).Result;

            Assert.Equal(expected, found == null ? null : string.Join(" ", found.Select(x => x.Id)));
        }

        #endregion

        /// <summary>
        /// For multi-select fields, answer 1 appends with the separator, 2 overwrites, and 3
        /// cancels with Failure, leaving "a". A single-select field is overwritten with no answers
        /// supplied.
        /// </summary>
        [Theory]
        [InlineData(true, "1\n", ActionResult.Success, "a;b")]
        [InlineData(true, "2\n", ActionResult.Success, "b")]
        [InlineData(true, "3\n", ActionResult.Failure, "a")]
        [InlineData(false, "", ActionResult.Success, "b")]
        public void AppendOrOverwriteFieldValue_appends_overwrites_or_cancels(bool multi_select, string answer, ActionResult expected, string value)
        {
            var values = new List<string> { "a" };
            var context = new Host.ConsoleContext(new StringReader(answer), TextWriter.Null);

            Assert.Equal(expected, DialogUtil.AppendOrOverwriteFieldValue(context, values, "b", ";", multi_select));
            // The list still holds exactly one entry, so appending joins onto the existing value
            // instead of adding an element.
            Assert.Equal(new[] { value }, values);
        }
    }
}
