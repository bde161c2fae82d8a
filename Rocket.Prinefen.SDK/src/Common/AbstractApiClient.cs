/*
 * Shared plumbing for REST clients. Each request builds a fresh HttpClient from the stored base
 * URL and optional proxy, applies the configured timeout, asks for JSON and attaches the caller's
 * token. It then sends one GET or POST, turns any non-success answer into an exception through
 * CustomEnsureSuccessStatusCode, reads the body as a typed value or a string, and disposes the
 * client. Derived clients pass the base URL and proxy through a constructor and call the protected
 * helpers with relative paths. The API version is fetched once and kept in a static field that
 * every client in the process shares.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.Configuration;

namespace Rocket.Prinefen.SDK.Common
{
    /// <summary>
    /// Base of the TRUexchange REST clients: an HttpClient on the client's base URL with the caller's token,
    /// the proxy and the configured timeout, and the JSON calls the clients share
    /// </summary>
    public abstract class AbstractApiClient
    {
        protected static APIVersion ApiVersion;
        protected static bool? _versionVerified;

        /// <summary>
        /// Root that every relative path is resolved against; it is normalized on each
        /// GetHttpClient call rather than stored normalized.
        /// </summary>
        protected string baseUrl;
        /// <summary>
        /// Null, or an empty Address, means a direct connection; proxy credentials are added only
        /// when UserName is set.
        /// </summary>
        protected ProxySettings proxySettings;

        protected AbstractApiClient() { }

        protected AbstractApiClient(string url) : this(url, null) { }

        protected AbstractApiClient(string url, ProxySettings proxySettings)
        {
            this.baseUrl = url;
            this.proxySettings = proxySettings;
        }

        protected HttpClient GetHttpClient()
        {
            return GetHttpClient(null);
        }

        protected HttpClient GetHttpClient(IIdentityToken token)
        {
            var handler = new HttpClientHandler();
            if (proxySettings != null && !string.IsNullOrEmpty(proxySettings.Address))
            {
                var proxy = new WebProxy(proxySettings.Address, proxySettings.Port);
                if (!string.IsNullOrEmpty(proxySettings.UserName))
                    proxy.Credentials = new NetworkCredential(proxySettings.UserName, proxySettings.Password);
                handler.Proxy = proxy;
                handler.UseProxy = true;
            }

            var client = new HttpClient(handler) { BaseAddress = new Uri(NormalizeUrl(baseUrl)) };
            var settings = IdentityConfig.Settings;
            // Timeout is read in minutes, so 5 gives five minutes; zero, a negative value or
            // missing settings keep HttpClient's own default.
            if (settings != null && settings.Timeout > 0)
                client.Timeout = TimeSpan.FromMinutes(settings.Timeout);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // A RegistrationRequestToken is checked first, so its AuthenticationToken goes in its
            // own header and no bearer header is added even if it has a JWT. Any other token adds
            // a bearer header only when its JWT is non-empty, and a null token sends no identity.
            if (token is RegistrationRequestToken)
                client.DefaultRequestHeaders.Add(token.GetHeaderName(), token.AuthenticationToken);
            else if (token != null && !string.IsNullOrEmpty(token.JWT))
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.JWT);
            return client;
        }

        /// <summary>
        /// Base URLs are made as Url + "/api/..." and as Url + "api/...": one slash between segments and one at the end
        /// </summary>
        private static string NormalizeUrl(string url)
        {
            var builder = new UriBuilder(url);
            builder.Path = Regex.Replace(builder.Path, "/{2,}", "/");
            if (!builder.Path.EndsWith("/"))
                builder.Path += "/";
            return builder.Uri.ToString();
        }

        protected async Task<T> GetAsync<T>(string url, IIdentityToken token = null)
        {
            // The client and its handler are created per call and disposed when the block ends, so
            // no headers or connections carry over between calls.
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.GetAsync(url).ConfigureAwait(false);
                // A non-success status throws here, before the body is read as T.
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<T>().ConfigureAwait(false);
            }
        }

        protected async Task<string> GetStringAsync(string url, IIdentityToken token)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.GetAsync(url).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        protected async Task PostAsJsonAsync<T>(string url, IIdentityToken token, T value)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.PostAsJsonAsync(url, value).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
            }
        }

        protected async Task<TR> PostAsJsonAsync<TR, T>(string url, IIdentityToken token, T value)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.PostAsJsonAsync(url, value).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<TR>().ConfigureAwait(false);
            }
        }

        protected async Task<string> PostAsJsonAndGetStringAsync<T>(string url, IIdentityToken token, T value)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                var response = await client.PostAsJsonAsync(url, value).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        protected async Task PostAsAsync(string url, IIdentityToken token, string content = null)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                // A null content is sent as an empty body that is still labelled application/json.
                var response = await client.PostAsync(url, new StringContent(content ?? string.Empty, Encoding.UTF8, "application/json")).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// The version of the service's API, asked once
        /// </summary>
        public async Task<APIVersion> GetAPIVersionAsync()
        {
            // The cache is static, so the first successful fetch by any client instance fixes the
            // version for all of them; it is requested with no token.
            if (ApiVersion == null)
                ApiVersion = await GetAsync<APIVersion>("GetAPIVersion").ConfigureAwait(false);
            return ApiVersion;
        }
    }
}
