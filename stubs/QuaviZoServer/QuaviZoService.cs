// Stand-in for the QuaviZo records service and its sign-in (oauth/authorize, oauth/token): an
// HTTP server on 127.0.0.1, seeded from a JSON data file, that keeps what is uploaded while it
// runs. Every call but the sign-in needs a bearer token that it issued.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace QuaviZoServer
{
    public class QuaviZoService : IDisposable
    {
        private class Reply
        {
            public int Status = 200;
            public JToken Json;
            public byte[] File;
            public string FileName;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string> _access_tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string[]> _refresh_tokens = new Dictionary<string, string[]>();
        private readonly Dictionary<string, string[]> _codes = new Dictionary<string, string[]>();
        private int _next_id = 1000;

        public QuaviZoService(string data_file, int port)
        {
            _data = JObject.Parse(System.IO.File.ReadAllText(data_file));
            foreach (var item in Items("records").Concat(Items("attachments")))
            {
                _files[(string)item["recId"]] = Encoding.UTF8.GetBytes((string)item["content"] ?? "");
                item.Remove("content");
            }

            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                    catch (Exception) { return; }
                    var _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                lock (_data)
                    reply = Route(context.Request);
            }
            catch (Exception ex)
            {
                reply = Error(500, "ERROR", ex.Message);
            }

            var response = context.Response;
            response.StatusCode = reply.Status;
            byte[] body;
            if (reply.File != null)
            {
                response.ContentType = "application/octet-stream";
                response.AddHeader("Content-Disposition", new ContentDispositionHeaderValue("attachment") { FileName = "\"" + reply.FileName + "\"" }.ToString());
                body = reply.File;
            }
            else
            {
                response.ContentType = "application/json";
                body = Encoding.UTF8.GetBytes((reply.Json ?? JValue.CreateNull()).ToString(Newtonsoft.Json.Formatting.None));
            }

            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private Reply Route(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var q = request.QueryString;
            var method = request.HttpMethod;

            if (path[0] == "oauth" && path.Length == 2)
                return path[1] == "authorize" ? Authorize(q) : path[1] == "token" && method == "POST" ? Token(ReadForm(request)) : NotFound("Page");

            if (path[0] != "api") return NotFound("Page");
            var auth = request.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ") || !_access_tokens.TryGetValue(auth.Substring(7), out var user_id))
                return Unauthorised("invalid_token", "The access token is missing or not valid.");

            // The third segment is the id: api/records/R101/attachments is "records/{id}/attachments".
            var id = path.Length > 2 ? path[2] : null;
            switch (method + " " + string.Join("/", path.Skip(1).Select((x, i) => i == 1 ? "{id}" : x)))
            {
                case "GET hello":
                    return Json("Hello, " + (string)Find("users", "userId", user_id)?["fullName"]);
                case "GET users":
                    return Json(Take(Filter(Items("users"), q["query"], "userId", "fullName", "firstName", "lastName", "emailAdd"), q));
                case "GET users/{id}":
                    return Found("User", Find("users", "userId", id));
                case "GET emails/{id}":
                    return Found("User " + id, Items("users").FirstOrDefault(x => string.Equals((string)x["emailAdd"], id, StringComparison.OrdinalIgnoreCase)));
                case "GET dictionaries/{id}":
                    return Found("Dictionary", _data[id]);
                case "GET summaries":
                    return Json(_data["summaries"]);
                case "GET groups":
                    return Json(Take(Filter(Items("groups"), q["query"], "groupId", "description").Select(x => Without(x, "members")), q));
                case "GET groups/{id}/emails":
                    var group = Find("groups", "groupId", id);
                    return group == null ? NotFound("Group " + id) : Json(new JArray(group["members"].Select(m => Find("users", "userId", (string)m)?["emailAdd"]).Where(x => x != null)));
                case "GET roles":
                    return Json(Take(Filter(Items("roles"), q["query"], "roleId", "description"), q));
                case "GET roles/{id}":
                    return Found("Role", Find("roles", "roleId", id));
                case "GET securities":
                    return Json(Take(Filter(Filter(Items("securities"), q["query"], "accessId", "accessDesc", "emailAdd"), q["role"], "roleId").Select(x => Without(x, "roleId")), q));
                case "GET parameters":
                    return Json(Take(Filter(Filter(Filter(Items("parameters"), q["group"], "paramGroup"), q["code"], "paramCode"), q["search"], "paramDesc").OrderBy(x => (string)x["sortIndex"], StringComparer.Ordinal), q));
                case "GET folders":
                    var folders = Filter(Items("folders"), q["query"], "folderName", "folderNo", "folderId", "keywords")
                        .Where(x => q["activeOnly"] != "true" || (bool)x["active"])
                        .Where(x => (q["keywords"] ?? "").Split(' ').All(k => ((string)x["keywords"]).IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0));
                    return Json(Take(folders, q));
                case "GET folders/{id}":
                    return Found("Folder " + id, FindFolder(id));
                case "GET children":
                    return Children(q["parentId"], q["records"] == "true");
                case "GET favourites":
                    IEnumerable<JToken> favourites = (_data["favourites"][user_id] ?? new JArray()).Select(x => FindFolder((string)x));
                    favourites = Filter(Filter(Filter(Filter(favourites, q["query"], "folderNo", "folderName", "keywords"), q["folderNo"], "folderNo"), q["folderName"], "folderName"), q["keywords"], "keywords");
                    return Json(Take(favourites, q));
                case "GET records":
                    return Json(Take(Filter(Items("records"), q["query"], "name", "summary", "refNo", "extRefNo"), q));
                case "GET search":
                    return Json(new JObject
                    {
                        ["folders"] = Take(Filter(Items("folders"), q["query"], "folderName", "folderNo", "keywords"), q),
                        ["records"] = Take(Filter(Items("records"), q["query"], "name", "summary", "refNo", "extRefNo"), q)
                    });
                case "GET records/{id}":
                    return Found("Record " + id, Find("records", "recId", id));
                case "GET records/{id}/attachments":
                    return Find("records", "recId", id) == null ? NotFound("Record " + id) : Json(new JArray(Items("attachments").Where(x => (string)x["parentRecId"] == id)));
                case "DELETE records/{id}":
                    var record = Find("records", "recId", id);
                    if (record == null) return NotFound("Record " + id);
                    foreach (var item in Items("attachments").Where(x => (string)x["parentRecId"] == id).Concat(new[] { record }).ToList())
                    {
                        _files.Remove((string)item["recId"]);
                        item.Remove();
                    }
                    return Json(id);
                case "POST records":
                    return Upload(request, user_id);
                case "GET files/{id}":
                    var file = Find("records", "recId", id) ?? Find("attachments", "recId", id);
                    return file == null ? NotFound("File " + id) : new Reply { File = _files[id], FileName = (string)file["name"] };
            }

            return NotFound("Page");
        }

        #region Sign-in

        private Reply Authorize(NameValueCollection q)
        {
            if (Find("clients", "clientId", q["client_id"]) == null || Find("users", "userId", q["login_hint"]) == null || string.IsNullOrEmpty(q["code_challenge"]))
                return Unauthorised("access_denied", "Unknown client or user, or no code challenge.");
            var code = Guid.NewGuid().ToString("N");
            _codes[code] = new[] { q["client_id"], q["login_hint"], q["code_challenge"] };
            return Json(new JObject { ["code"] = code });
        }

        private Reply Token(NameValueCollection form)
        {
            var client = Find("clients", "clientId", form["client_id"]);
            if (client == null || (string)client["clientSecret"] != form["client_secret"])
                return Unauthorised("invalid_client", "The client id or secret is not valid.");

            string user_id = null;
            switch (form["grant_type"])
            {
                case "password":
                    user_id = (string)Find("users", "userId", form["username"])?["userId"];
                    break;
                case "authorization_code":
                    if (_codes.TryGetValue(form["code"] ?? "", out var code) && code[0] == form["client_id"] && code[2] == Challenge(form["code_verifier"] ?? ""))
                        user_id = code[1];
                    _codes.Remove(form["code"] ?? "");
                    break;
                case "refresh_token":
                    if (_refresh_tokens.TryGetValue(form["refresh_token"] ?? "", out var refresh) && refresh[0] == form["client_id"])
                        user_id = refresh[1];
                    break;
                default:
                    return Unauthorised("unsupported_grant_type", $"The grant type '{form["grant_type"]}' is not supported.");
            }

            if (user_id == null)
                return Unauthorised("invalid_grant", "The user, code or refresh token is not valid.");

            var access_token = Guid.NewGuid().ToString("N");
            var refresh_token = Guid.NewGuid().ToString("N");
            _access_tokens[access_token] = user_id;
            _refresh_tokens[refresh_token] = new[] { form["client_id"], user_id };
            return Json(new JObject { ["access_token"] = access_token, ["token_type"] = "bearer", ["expires_in"] = 3600, ["refresh_token"] = refresh_token });
        }

        private static string Challenge(string verifier)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            var form = new NameValueCollection();
            using (var reader = new System.IO.StreamReader(request.InputStream))
                foreach (var pair in reader.ReadToEnd().Split('&').Where(x => x.Length > 0))
                {
                    var parts = pair.Split(new[] { '=' }, 2);
                    form[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : "";
                }
            return form;
        }

        private static string Decode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));

        #endregion

        #region Folders and records

        private JObject FindFolder(string id)
        {
            return Items("folders").FirstOrDefault(x => (string)x["recId"] == id || (string)x["folderId"] == id || (string)x["folderNo"] == id);
        }

        /// <summary>
        /// A folder's child folders and records; with no parent id, the folders below the root
        /// folder (the one without a parent).
        /// </summary>
        private Reply Children(string parent_id, bool records)
        {
            var parent = string.IsNullOrEmpty(parent_id) ? Items("folders").First(x => string.IsNullOrEmpty((string)x["parentRecId"])) : FindFolder(parent_id);
            if (parent == null) return NotFound("Folder " + parent_id);
            var rec_id = (string)parent["recId"];
            return Json(new JObject
            {
                ["folders"] = new JArray(Items("folders").Where(x => (string)x["parentRecId"] == rec_id)),
                ["records"] = new JArray(records && !string.IsNullOrEmpty(parent_id) ? Items("records").Where(x => x["folders"].Any(f => (string)f["folder"] == rec_id)) : Enumerable.Empty<JObject>())
            });
        }

        /// <summary>
        /// Creates a record from the multipart "metadata" and "file", filed in the folders that it
        /// names by any of their ids.
        /// </summary>
        private Reply Upload(HttpListenerRequest request, string user_id)
        {
            var content = new StreamContent(request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
            var parts = content.ReadAsMultipartAsync().GetAwaiter().GetResult().Contents;
            var file = parts.FirstOrDefault(x => x.Headers.ContentDisposition?.Name?.Trim('"') == "file");
            if (file == null) return Error(400, "BAD_REQUEST", "No file was sent.");
            var metadata_part = parts.FirstOrDefault(x => x.Headers.ContentDisposition?.Name?.Trim('"') == "metadata");
            var record = metadata_part == null ? new JObject() : JObject.Parse(metadata_part.ReadAsStringAsync().Result);

            var folders = new JArray();
            foreach (var reference in (record["folders"] as JArray ?? new JArray()).Select(x => (string)x["folder"]))
            {
                var folder = FindFolder(reference);
                if (folder == null) return Error(400, "BAD_REQUEST", $"Folder {reference} not found");
                folders.Add(new JObject { ["folder"] = folder["recId"] });
            }

            var rec_id = "R" + ++_next_id;
            record["recId"] = rec_id;
            record["name"] = file.Headers.ContentDisposition.FileName.Trim('"');
            record["folders"] = folders;
            record["parentRecId"] = folders.FirstOrDefault()?["folder"];
            record["createdBy"] = user_id;
            record["createdOn"] = DateTime.Now.ToString("yyyy-MM-dd");
            ((JArray)_data["records"]).Add(record);
            _files[rec_id] = file.ReadAsByteArrayAsync().Result;
            return new Reply { Status = 201, Json = new JObject { ["message"] = rec_id } };
        }

        #endregion

        #region Helpers

        private IEnumerable<JObject> Items(string name) => _data[name].Cast<JObject>();

        private JObject Find(string name, string key, string value) => Items(name).FirstOrDefault(x => (string)x[key] == value);

        /// <summary>
        /// The items of which one of the fields holds the query, without regard to case; all of
        /// them when the query is empty.
        /// </summary>
        private static IEnumerable<JToken> Filter(IEnumerable<JToken> items, string query, params string[] fields)
        {
            if (string.IsNullOrEmpty(query)) return items;
            return items.Where(x => fields.Any(f => ((string)x[f] ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        /// At most maxResults items; 0 or none means no limit.
        /// </summary>
        private static JArray Take(IEnumerable<JToken> items, NameValueCollection q)
        {
            int.TryParse(q["maxResults"], out var max);
            return new JArray(max > 0 ? items.Take(max) : items);
        }

        private static JObject Without(JToken item, string field)
        {
            var copy = (JObject)item.DeepClone();
            copy.Remove(field);
            return copy;
        }

        private static Reply Json(JToken json) => new Reply { Json = json };

        private static Reply Found(string what, JToken item) => item == null ? NotFound(what) : Json(item);

        private static Reply NotFound(string what) => Error(404, "NOT_FOUND", what + " not found");

        private static Reply Error(int status, string code, string message)
        {
            return new Reply { Status = status, Json = new JObject { ["status"] = status.ToString(), ["code"] = code, ["message"] = message } };
        }

        private static Reply Unauthorised(string error, string description)
        {
            return new Reply { Status = 401, Json = new JObject { ["error"] = error, ["error_description"] = description } };
        }

        #endregion
    }
}
