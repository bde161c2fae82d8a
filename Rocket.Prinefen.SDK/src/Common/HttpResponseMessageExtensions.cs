using System.Net.Http;
using Rocket.Prinefen.API.Models.Exceptions;

namespace Rocket.Prinefen.SDK.Common
{
    public static class HttpResponseMessageExtensions
    {
        /// <summary>
        /// Throws a ServiceException with the status code, the answer's body and its reason when the call did not succeed
        /// </summary>
        public static void CustomEnsureSuccessStatusCode(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
                return;
            // Reads the body synchronously so the server's error text reaches the exception; when
            // there is no content, the body is empty.
            string body = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().Result;
            throw new ServiceException((int)response.StatusCode, body, response.ReasonPhrase);
        }
    }
}
