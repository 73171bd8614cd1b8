// Stand-in for the hosts' connector SDK: the OAuth client, token stores and authorization
// providers, which post to the authorization server's token endpoint.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Sdk.OAuth
{
    public enum GrantTypes { Password, AuthorisationCodeClientWithPKCE }

    public class OAuthClient
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Username { get; set; }
    }

    public class OAuthToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresAt { get; set; }
        public bool IsExpired => DateTime.UtcNow >= ExpiresAt;
    }

    /// <summary>
    /// An authorization server's refusal, with its error and error_description.
    /// </summary>
    public class OAuthException : Exception
    {
        public OAuthException(string error, string description) : base(description ?? error)
        {
            Error = error;
        }

        public string Error { get; }
    }

    public class SessionData
    {
        public SessionData(OAuthClient client, OAuthToken token)
        {
            Client = client;
            Token = token;
        }

        public OAuthClient Client { get; }
        public OAuthToken Token { get; set; }
    }

    public interface ITokenStore
    {
        OAuthToken LoadToken();
        void SaveToken(OAuthToken token);
    }

    /// <summary>
    /// Keeps the token in the session data, for as long as the desktop host keeps the connector
    /// loaded.
    /// </summary>
    public class MemoryTokenStore : ITokenStore
    {
        private readonly ILogContext _context;
        private readonly SessionData _session_data;

        public MemoryTokenStore(ILogContext context, SessionData session_data)
        {
            _context = context;
            _session_data = session_data;
        }

        public OAuthToken LoadToken() => _session_data.Token;

        public void SaveToken(OAuthToken token)
        {
            _context.LogDebugMessage(LogLevel.Debug, $"Saving token for ClientId='{_session_data.Client.ClientId}'");
            _session_data.Token = token;
        }
    }

    /// <summary>
    /// Keeps the token in the client authorisation that the service stores for the connection.
    /// </summary>
    public class ServiceTokenStore : ITokenStore
    {
        private readonly ClientAuthorisation _client_authorisation;

        public ServiceTokenStore(ClientAuthorisation client_authorisation)
        {
            _client_authorisation = client_authorisation;
        }

        public OAuthToken LoadToken()
        {
            if (string.IsNullOrEmpty(_client_authorisation?.AccessToken)) return null;
            return new OAuthToken { AccessToken = _client_authorisation.AccessToken, RefreshToken = _client_authorisation.RefreshToken, ExpiresAt = _client_authorisation.ExpiresAt };
        }

        public void SaveToken(OAuthToken token)
        {
            _client_authorisation.AccessToken = token.AccessToken;
            _client_authorisation.RefreshToken = token.RefreshToken;
            _client_authorisation.ExpiresAt = token.ExpiresAt;
        }
    }

    public class AuthorizationServer
    {
        public AuthorizationServer(Uri authorization_endpoint, Uri token_endpoint)
        {
            AuthorizationEndpoint = authorization_endpoint;
            TokenEndpoint = token_endpoint;
        }

        public Uri AuthorizationEndpoint { get; }
        public Uri TokenEndpoint { get; }
    }

    public interface IAuthorizationProvider
    {
        bool CanRefresh { get; }
        Task<OAuthToken> RequestTokenAsync(OAuthClient client);
        Task<OAuthToken> RefreshTokenAsync(OAuthClient client, string refresh_token);
    }

    public static class AuthorizationProviderFactory
    {
        public static IAuthorizationProvider Create(GrantTypes grant_type, AuthorizationServer server)
        {
            return grant_type == GrantTypes.Password ? (IAuthorizationProvider)new PasswordAuthorizationProvider(server) : new AuthorizationCodeProvider(server);
        }
    }

    public abstract class AuthorizationProvider : IAuthorizationProvider
    {
        protected AuthorizationProvider(AuthorizationServer server)
        {
            Server = server;
        }

        protected AuthorizationServer Server { get; }

        public abstract bool CanRefresh { get; }

        public abstract Task<OAuthToken> RequestTokenAsync(OAuthClient client);

        public Task<OAuthToken> RefreshTokenAsync(OAuthClient client, string refresh_token)
        {
            return PostAsync(Server.TokenEndpoint, client, new Dictionary<string, string> { ["grant_type"] = "refresh_token", ["refresh_token"] = refresh_token });
        }

        /// <summary>
        /// Posts the form with the client's credentials and reads the token from the answer.
        /// </summary>
        protected static async Task<OAuthToken> PostAsync(Uri endpoint, OAuthClient client, Dictionary<string, string> form)
        {
            form["client_id"] = client.ClientId;
            form["client_secret"] = client.ClientSecret;
            using (var http = new HttpClient())
            using (var response = await http.PostAsync(endpoint, new FormUrlEncodedContent(form)).ConfigureAwait(false))
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var json = body.StartsWith("{") ? JObject.Parse(body) : new JObject();
                if (!response.IsSuccessStatusCode)
                    throw new OAuthException((string)json["error"] ?? ((int)response.StatusCode).ToString(), (string)json["error_description"]);
                return new OAuthToken
                {
                    AccessToken = (string)json["access_token"],
                    RefreshToken = (string)json["refresh_token"],
                    ExpiresAt = DateTime.UtcNow.AddSeconds((int?)json["expires_in"] ?? 0)
                };
            }
        }
    }

    public class PasswordAuthorizationProvider : AuthorizationProvider
    {
        public PasswordAuthorizationProvider(AuthorizationServer server) : base(server) { }

        public override bool CanRefresh => false;

        public override Task<OAuthToken> RequestTokenAsync(OAuthClient client)
        {
            return PostAsync(Server.TokenEndpoint, client, new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = client.Username });
        }
    }

    /// <summary>
    /// Authorization code with PKCE: the user signs in at the authorization endpoint, which only a
    /// host can open; the code is then exchanged with the verifier.
    /// </summary>
    public class AuthorizationCodeProvider : AuthorizationProvider
    {
        public AuthorizationCodeProvider(AuthorizationServer server) : base(server) { }

        public override bool CanRefresh => true;

        public override async Task<OAuthToken> RequestTokenAsync(OAuthClient client)
        {
            if (Server.AuthorizationEndpoint == null)
                throw new OAuthException("interaction_required", "The user must sign in through the host first.");

            var verifier = Base64Url(Guid.NewGuid().ToByteArray()) + Base64Url(Guid.NewGuid().ToByteArray());
            string challenge;
            using (var sha = SHA256.Create())
                challenge = Base64Url(sha.ComputeHash(System.Text.Encoding.ASCII.GetBytes(verifier)));

            var query = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["response_type"] = "code", ["client_id"] = client.ClientId, ["login_hint"] = client.Username,
                ["code_challenge"] = challenge, ["code_challenge_method"] = "S256"
            });
            string code;
            using (var http = new HttpClient())
            using (var response = await http.GetAsync(Server.AuthorizationEndpoint + "?" + await query.ReadAsStringAsync().ConfigureAwait(false)).ConfigureAwait(false))
            {
                var json = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                if (!response.IsSuccessStatusCode)
                    throw new OAuthException((string)json["error"], (string)json["error_description"]);
                code = (string)json["code"];
            }

            return await PostAsync(Server.TokenEndpoint, client, new Dictionary<string, string> { ["grant_type"] = "authorization_code", ["code"] = code, ["code_verifier"] = verifier }).ConfigureAwait(false);
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
