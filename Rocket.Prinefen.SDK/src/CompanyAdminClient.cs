/*
 * Wraps the identity service's company endpoints as async methods. Each call gets an HttpClient
 * for the caller's token from the base class, sends one request naming an action under
 * /api/company/, and passes the response to CustomEnsureSuccessStatusCode; calls that return data
 * then deserialize the body into Company or User models. Calls share no state beyond the URL fixed
 * by the constructor, and need no particular order.
 */
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.SDK.Common;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Rocket.Prinefen.Configuration;

namespace Rocket.Prinefen.SDK
{
    public class CompanyAdminClient : AbstractApiClient
    {
        /// <summary>
        /// The URL is the configured identity API address plus /api/company/. If it is used as an
        /// HttpClient base address, the trailing slash matters: a relative path like GetCompanies
        /// then resolves under company/ instead of replacing that segment.
        /// </summary>
        public CompanyAdminClient()
            : base(string.Concat(IdentityConfig.Settings.IdentityAPIUrl, "/api/company/"))
        {
        }

        public CompanyAdminClient(ProxySettings proxySettings)
            : base(url: string.Concat(IdentityConfig.Settings.IdentityAPIUrl, "/api/company/"),
                proxySettings: proxySettings)
        {
        }

        public async Task<List<Company>> GetCompaniesAsync(IIdentityToken token, Filter<Company> searchFilter)
        {
            using HttpClient client = GetHttpClient(token);
            // The filter travels as a JSON body rather than a query string. ConfigureAwait(false)
            // resumes off the caller's synchronization context, so a caller that blocks on the
            // task does not deadlock.
            HttpResponseMessage response = await client.PostAsJsonAsync("GetCompanies", searchFilter).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<List<Company>>().ConfigureAwait(false);
        }

        public async Task UpdateCompanyAsync(IIdentityToken token, Company company)
        {
            using HttpClient client = GetHttpClient(token);

            HttpResponseMessage response = await client.PostAsJsonAsync("UpdateCompany", company).ConfigureAwait(false);

            // No body is read here; the response only goes through the status check.
            response.CustomEnsureSuccessStatusCode();
        }

        public async Task<Company> GetCompanyOfUserAsync(IIdentityToken token, string userUniqueID)
        {
            using HttpClient client = GetHttpClient(token);
            HttpResponseMessage response = await client.GetAsync("GetCompanyOfUser?userUniqueID=" + userUniqueID).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<Company>().ConfigureAwait(false);
        }

        public async Task<Company> GetCompanyAsync(IIdentityToken token, string companyUniqueID)
        {
            using HttpClient client = GetHttpClient(token);
            HttpResponseMessage response = await client.GetAsync("GetCompany?companyUniqueID=" + companyUniqueID).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<Company>().ConfigureAwait(false);
        }

        public async Task<Company> GetCompanyAsync(IIdentityToken token, int companyID)
        {
            using HttpClient client = GetHttpClient(token);
            // For example, companyID 42 gives GetCompany?companyID=42, while the string overload
            // reaches the same action through companyUniqueID.
            HttpResponseMessage response = await client.GetAsync("GetCompany?companyID=" + companyID.ToString()).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<Company>().ConfigureAwait(false);
        }

        public async Task<List<User>> GetUsersOfCompanyAsync(IIdentityToken token, string companyUniqueID,
            int startRecord, int maxRecords)
        {
            using HttpClient client = GetHttpClient(token);
            // With ID abc, startRecord 20 and maxRecords 10, the request is
            // GetUsersOfCompany?companyUniqueID=abc&startRecord=20&maxRecords=10.
            HttpResponseMessage response = await client.GetAsync("GetUsersOfCompany?companyUniqueID=" + companyUniqueID +
                "&startRecord=" + startRecord.ToString() +
                "&maxRecords=" + maxRecords.ToString()).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
        }

        public async Task<List<User>> GetUsersOfCompanyAsync(IIdentityToken token, int companyID,
            int startRecord, int maxRecords)
        {
            using HttpClient client = GetHttpClient(token);
            HttpResponseMessage response = await client.GetAsync("GetUsersOfCompany?companyID=" + companyID.ToString() +
                "&startRecord=" + startRecord.ToString() +
                "&maxRecords=" + maxRecords.ToString()).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
        }
    }
}
