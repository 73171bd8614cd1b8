/*
 * Sits in front of a plain HttpClientHandler and gets its tokens from OAuthSession. The first send
 * uses whatever token the session holds or fetches. Only a 401 makes it ask the session to renew,
 * and a second 401 goes back to the caller as it is.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library
{
    /// <summary>
    /// Message handler that signs every request with the session's bearer token. A 401 answer gets
    /// one retry with a fresh token.
    /// </summary>
    public class OAuthAuthenticationHandler : DelegatingHandler
    {
        private readonly ILogContext _context;
        private readonly OAuthSession _session;

        public OAuthAuthenticationHandler(ILogContext context, OAuthSession session)
            : base(new HttpClientHandler())
        {
            _context = context;
            _session = session;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellation_token)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _session.GetAccessTokenAsync().ConfigureAwait(false));
            var response = await base.SendAsync(request, cancellation_token).ConfigureAwait(false);
            if (response.StatusCode != HttpStatusCode.Unauthorized)
                return response;

            _context.LogDebugMessage(LogLevel.Debug, $"Token refused for {request.RequestUri}, getting a fresh one");
            // The refused answer is disposed before the retry, since only the second answer
            // reaches the caller.
            response.Dispose();
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _session.GetAccessTokenAsync(true).ConfigureAwait(false));
            return await base.SendAsync(request, cancellation_token).ConfigureAwait(false);
        }
    }
}
