/*
 * Wraps the identity service's department endpoints under /api/department/ as async methods,
 * following the same pattern as the company client. Each call gets an HttpClient for the token,
 * sends one request, passes the response to CustomEnsureSuccessStatusCode and deserializes any
 * body into Department, User or Company models. Creation and updates POST the model as JSON and
 * searches POST a filter. Lookups and membership changes use GET with query parameters, while
 * deactivation sends an HTTP DELETE with the key in the path. Most operations come in two
 * overloads, one keyed by a string unique ID and one by an int ID, and both reach the same action
 * under different parameter names.
 */
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.SDK.Common;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Rocket.Prinefen.Configuration;

namespace Rocket.Prinefen.SDK
{
    public class DepartmentAdminClient : AbstractApiClient
    {
        /// <summary>
        /// The base URL is the configured identity API address followed by /api/department/; the
        /// action names below are relative paths with no leading slash.
        /// </summary>
        public DepartmentAdminClient()
            : base(string.Concat(IdentityConfig.Settings.IdentityAPIUrl, "/api/department/"))
        {
        }

        /// <summary>
        /// Uses the same URL as the parameterless constructor and also hands the proxy settings to
        /// the base.
        /// </summary>
        public DepartmentAdminClient(ProxySettings proxySettings)
            : base(url: string.Concat(IdentityConfig.Settings.IdentityAPIUrl, "/api/department/"),
                proxySettings: proxySettings)
        {
        }

        public async Task<Department> CreateDepartmentAsync(IIdentityToken token, Department department)
        {
            using HttpClient client = GetHttpClient(token);

            // AddDepartment's response body is read back, so the caller receives a new Department
            // deserialized from the server's reply, not the instance it passed in.
            HttpResponseMessage response =
                await client.PostAsJsonAsync("AddDepartment", department).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<Department>().ConfigureAwait(false);
        }

        public async Task UpdateDepartmentAsync(IIdentityToken token, Department department)
        {
            using HttpClient client = GetHttpClient(token);

            HttpResponseMessage response =
                await client.PostAsJsonAsync("UpdateDepartment", department).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();
        }

        /// <summary>
        /// One action handles both adding and removing membership; the add flag chooses which.
        /// </summary>
        public async Task AddRemoveUserFromDepartmentAsync(IIdentityToken token, string departmentUniqueID, string userUniqueID, bool add)
        {
            using HttpClient client = GetHttpClient(token);
            // bool.ToString() gives True or False. So add=true with user u1 and department d1
            // sends AddRemoveUserFromDepartment?userUniqueID=u1&departmentUniqueID=d1&add=True.
            HttpResponseMessage response = await client.GetAsync("AddRemoveUserFromDepartment?userUniqueID=" + userUniqueID
                + "&departmentUniqueID=" + departmentUniqueID + "&add=" + add.ToString()).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();
        }

        public async Task AddRemoveUserFromDepartmentAsync(IIdentityToken token, int departmentID, int userID, bool add)
        {
            using HttpClient client = GetHttpClient(token);
            // This overload puts departmentID first: department 3, user 7 and add false give
            // AddRemoveUserFromDepartment?departmentID=3&userID=7&add=False.
            HttpResponseMessage response = await client.GetAsync("AddRemoveUserFromDepartment?departmentID=" + departmentID.ToString()
                + "&userID=" + userID.ToString() + "&add=" + add.ToString()).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();
        }

        public async Task<List<Department>> GetDepartmentsAsync(IIdentityToken token, Filter<Department> searchFilter)
        {
            using HttpClient client = GetHttpClient(token);

            // The filter travels as a JSON body, so this search is a POST rather than a GET with
            // query parameters.
            HttpResponseMessage response = await client.PostAsJsonAsync("GetDepartments", searchFilter).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<List<Department>>().ConfigureAwait(false);
        }

        public async Task<List<User>> GetUsersNotAssignedToDepartmentAsync(IIdentityToken token, string departmentUniqueID)
        {
            using HttpClient client = GetHttpClient(token);

            // Without ConfigureAwait(false), these awaits resume on the caller's synchronization
            // context when one exists, unlike most methods in this class.
            HttpResponseMessage response = await client.GetAsync("GetUsersNotAssignedToDepartment?departmentUniqueID=" + departmentUniqueID);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<List<User>>();
        }

        public async Task<List<User>> GetUsersNotAssignedToDepartmentAsync(IIdentityToken token, int departmentID)
        {
            using HttpClient client = GetHttpClient(token);

            // For example, departmentID 12 gives GetUsersNotAssignedToDepartment?departmentID=12.
            HttpResponseMessage response = await client.GetAsync("GetUsersNotAssignedToDepartment?departmentID=" + departmentID.ToString());

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<List<User>>();
        }

        public async Task<List<User>> GetUsersAssignedToDepartmentAsync(IIdentityToken token, string departmentUniqueID)
        {
            using HttpClient client = GetHttpClient(token);

            // Same request shape as the not-assigned lookup; only the action name differs.
            HttpResponseMessage response = await client.GetAsync("GetUsersAssignedToDepartment?departmentUniqueID=" + departmentUniqueID).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
        }

        public async Task<List<User>> GetUsersAssignedToDepartmentAsync(IIdentityToken token, int departmentID)
        {
            using HttpClient client = GetHttpClient(token);

            HttpResponseMessage response = await client.GetAsync("GetUsersAssignedToDepartment?departmentID=" + departmentID.ToString()).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
        }

        public async Task DeactivateDepartmentAsync(IIdentityToken token, string departmentUniqueID)
        {
            using HttpClient client = GetHttpClient(token);

            // The key goes in as a path segment, not a query parameter, for example
            // DeleteDepartment/d1. No body is read; only the status is checked.
            HttpResponseMessage response = await client.DeleteAsync("DeleteDepartment/" + departmentUniqueID).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();
        }

        public async Task DeactivateDepartmentAsync(IIdentityToken token, int departmentID)
        {
            using HttpClient client = GetHttpClient(token);

            // The int overload uses the same path form, for example DeleteDepartment/15, so both
            // key types share one route segment.
            HttpResponseMessage response = await client.DeleteAsync("DeleteDepartment/" + departmentID.ToString()).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();
        }

        public async Task<Department> GetDepartmentAsync(IIdentityToken token, string departmentUniqueID)
        {
            using HttpClient client = GetHttpClient(token);
            HttpResponseMessage response = await client.GetAsync("GetDepartment?departmentUniqueID=" + departmentUniqueID).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<Department>().ConfigureAwait(false);
        }

        public async Task<Department> GetDepartmentAsync(IIdentityToken token, int departmentID)
        {
            using HttpClient client = GetHttpClient(token);
            // For departmentID 4 the request is GetDepartment?departmentID=4, and the body is read
            // as a single Department.
            HttpResponseMessage response = await client.GetAsync("GetDepartment?departmentID=" + departmentID.ToString()).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<Department>().ConfigureAwait(false);
        }

        public async Task<Company> GetCompanyOfDepartmentAsync(IIdentityToken token, string departmentUniqueID)
        {
            using HttpClient client = GetHttpClient(token);

            // The owning company is fetched through the department endpoint rather than the
            // company client's URL, and the body is read as a Company.
            HttpResponseMessage response = await client.GetAsync("GetCompanyOfDepartment?departmentUniqueID=" + departmentUniqueID).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<Company>().ConfigureAwait(false);
        }

        public async Task<Company> GetCompanyOfDepartmentAsync(IIdentityToken token, int departmentID)
        {
            using HttpClient client = GetHttpClient(token);
            // For departmentID 4 the request is GetCompanyOfDepartment?departmentID=4.
            HttpResponseMessage response = await client.GetAsync("GetCompanyOfDepartment?departmentID=" + departmentID.ToString()).ConfigureAwait(false);

            response.CustomEnsureSuccessStatusCode();

            return await response.Content.ReadAsAsync<Company>().ConfigureAwait(false);
        }
    }
}
