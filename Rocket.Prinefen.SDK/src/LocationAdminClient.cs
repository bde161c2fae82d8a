/*
 * Wraps the location administration endpoints of the identity API under /api/location/. Each
 * method opens a client from the caller's token, sends one GET or POST, checks the status and
 * reads the JSON body into locations, users or a company. Overloads that take a string unique ID
 * or an int ID send the same request with a different query parameter name. Search methods post a
 * Filter as the body, and the last method pages users through the inherited GetAsync helper.
 */
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.Configuration;
using Rocket.Prinefen.SDK.Common;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Rocket.Prinefen.SDK
{
    public class LocationAdminClient : AbstractApiClient
    {
        /// <summary>
        /// Roots every request at the configured identity API URL plus /api/location/.
        /// </summary>
        public LocationAdminClient() : base(IdentityConfig.Settings.IdentityAPIUrl + "/api/location/") { }
        /// <summary>
        /// Passes the proxy settings to the base class, which applies them when building clients.
        /// </summary>
        public LocationAdminClient(ProxySettings proxySettings) : base(IdentityConfig.Settings.IdentityAPIUrl + "/api/location/", proxySettings) { }

        /// <summary>
        /// The filter is posted as the JSON body, which is why a search uses POST rather than GET.
        /// </summary>
        public async Task<List<Location>> GetLocationsAsync(IIdentityToken token, Filter<Location> searchFilter)
        {
            using (HttpClient client = GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsJsonAsync<Filter<Location>>("GetLocations", searchFilter).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<Location>>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Posts the whole Location object; success is judged only by the status check, and nothing
        /// is returned.
        /// </summary>
        public async Task UpdateLocationAsync(IIdentityToken token, Location location)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsJsonAsync<Location>("UpdateLocation", location).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Combines a query-string location ID with a posted user filter; the int overload below
        /// differs only in sending locationID.
        /// </summary>
        public async Task<List<User>> GetLocationUsersAsync(IIdentityToken token, string locationUniqueID, Filter<User> searchFilter)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // The unique ID is appended as given, without URL encoding.
                HttpResponseMessage response = await client.PostAsJsonAsync<Filter<User>>("GetLocationUsers?locationUniqueID=" + locationUniqueID, searchFilter).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
            }
        }

        public async Task<List<User>> GetLocationUsersAsync(IIdentityToken token, int locationID, Filter<User> searchFilter)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsJsonAsync<Filter<User>>("GetLocationUsers?locationID=" + locationID, searchFilter).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the company that owns the location with the given unique ID.
        /// </summary>
        public async Task<Company> GetCompanyOfLocationAsync(IIdentityToken token, string locationUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync("GetCompanyOfLocation?locationUniqueID=" + locationUniqueID).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<Company>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The string overload sends locationUniqueID, and the int overload below sends locationID
        /// to the same endpoint.
        /// </summary>
        public async Task<Location> GetLocationAsync(IIdentityToken token, string locationUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                var response = await client.GetAsync("GetLocation?locationUniqueID=" + locationUniqueID).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<Location>().ConfigureAwait(false);
            }
        }
        public async Task<Location> GetLocationAsync(IIdentityToken token, int locationID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                var response = await client.GetAsync("GetLocation?locationID=" + locationID).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<Location>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reverses the lookup above, listing every location that belongs to one company.
        /// </summary>
        public async Task<List<Location>> GetLocationsOfCompanyAsync(IIdentityToken token, string companyUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                var response = await client.GetAsync("GetLocationsOfCompany?companyUniqueID=" + companyUniqueID).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<List<Location>>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Finds the location of a given user, while GetMyLocationAsync below sends no ID, so only
        /// the token identifies whose location is returned.
        /// </summary>
        public async Task<Location> GetUserLocationAsync(IIdentityToken token, string userUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                var response = await client.GetAsync("GetUserLocation?userUniqueID=" + userUniqueID).ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<Location>().ConfigureAwait(false);
            }
        }

        public async Task<Location> GetMyLocationAsync(IIdentityToken token)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                var response = await client.GetAsync("GetMyLocation").ConfigureAwait(false);
                response.CustomEnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<Location>().ConfigureAwait(false);
            }
        }

		/// <summary>
		/// Returns a list of locations for one location ID.
		/// </summary>
		public async Task<List<Location>> GetCompleteUpdateForLocationsAsync(IIdentityToken token, int LocationId)
		{
			using (HttpClient client = base.GetHttpClient(token))
			{ 
				var response = await client.GetAsync("GetCompleteUpdateForLocations?locationID=" + LocationId).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<Location>>().ConfigureAwait(false);
			}
		}
		
		/// <summary>
		/// This overload sends the parameter as LocationUniqueId, spelled differently from the
		/// locationUniqueID used by the other methods in this class.
		/// </summary>
		public async Task<List<Location>> GetCompleteUpdateForLocationsAsync(IIdentityToken token, string LocationUniqueId)
		{
			using (HttpClient client = base.GetHttpClient(token))
			{ 
				var response = await client.GetAsync("GetCompleteUpdateForLocations?LocationUniqueId=" + LocationUniqueId).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<Location>>().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Pages through users with plain integer paging values; for example, startRecord 0 and
		/// maxRecords 50 give GetMyLocationUsersWithDepartments?startRecord=0&amp;maxRecords=50.
		/// </summary>
		public async Task<List<User>> GetMyLocationUsersWithDepartmentsAsync(IIdentityToken token, int startRecord, int maxRecords)
        {
            // The inherited GetAsync helper handles the client, the status check and
            // deserialization, unlike the inline pattern used by the other methods.
            return await GetAsync<List<User>>("GetMyLocationUsersWithDepartments?startRecord=" + startRecord + "&maxRecords=" + maxRecords, token).ConfigureAwait(false);            
        }
    }
}
