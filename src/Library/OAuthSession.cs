using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.OAuth;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library
{
    /// <summary>
    /// Keeps the access token of one OAuth client in its token store: a stored token is used until
    /// it expires, then refreshed where the provider can, or else requested anew.
    /// </summary>
    public class OAuthSession
    {
        private readonly ILogContext _context;
        private readonly OAuthClient _oauth_client;
        private readonly ITokenStore _token_store;
        private readonly IAuthorizationProvider _authorization_provider;

        public OAuthSession(ILogContext context, OAuthClient oauth_client, ITokenStore token_store, IAuthorizationProvider authorization_provider)
        {
            _context = context;
            _oauth_client = oauth_client;
            _token_store = token_store;
            _authorization_provider = authorization_provider;
        }

        /// <summary>
        /// With renew set, the stored token is replaced even when it has not expired, as after the
        /// service refused it.
        /// </summary>
        public async Task<string> GetAccessTokenAsync(bool renew = false)
        {
            var token = _token_store.LoadToken();
            if (token != null && !renew && !token.IsExpired)
                return token.AccessToken;

            if (!string.IsNullOrEmpty(token?.RefreshToken) && _authorization_provider.CanRefresh)
            {
                _context.LogDebugMessage(LogLevel.Debug, $"Refreshing token: ClientId='{_oauth_client.ClientId}'");
                token = await _authorization_provider.RefreshTokenAsync(_oauth_client, token.RefreshToken).ConfigureAwait(false);
            }
            else
            {
                _context.LogDebugMessage(LogLevel.Debug, $"Requesting token: ClientId='{_oauth_client.ClientId}'");
                token = await _authorization_provider.RequestTokenAsync(_oauth_client).ConfigureAwait(false);
            }

            _token_store.SaveToken(token);
            return token.AccessToken;
        }
    }
}
