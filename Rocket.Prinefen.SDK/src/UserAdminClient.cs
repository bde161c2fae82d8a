/*
 * Wraps the identity service's user administration endpoints as async calls. Most methods get an
 * HttpClient for the caller's token from the inherited GetHttpClient and send one GET or POST to a
 * path relative to the user API URL built in the constructors. Each response passes through
 * CustomEnsureSuccessStatusCode, and where a result is expected the body is deserialized with
 * ReadAsAsync. The class keeps no fields of its own, so its methods need no particular call order.
 * The two ChangeUserLocationAsync overloads go through the base class helper PostAsAsync instead.
 */
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.Configuration;
using Rocket.Prinefen.SDK.Common;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using User = Rocket.Prinefen.API.Models.Identity.User;

namespace Rocket.Prinefen.SDK
{
	/// <summary>
	/// Every endpoint path is relative to IdentityAPIUrl plus "/api/user/", read from
	/// IdentityConfig.Settings each time an instance is constructed.
	/// </summary>
	public class UserAdminClient : AbstractApiClient
	{
		public UserAdminClient()
			: base(IdentityConfig.Settings.IdentityAPIUrl + "/api/user/")
		{
		}

		/// <summary>
		/// Uses the same base URL as the parameterless constructor and also hands the given proxy
		/// settings to the base class.
		/// </summary>
		public UserAdminClient(API.Models.Common.ProxySettings proxySettings)
			: base(IdentityConfig.Settings.IdentityAPIUrl + "/api/user/", proxySettings)
		{
		}

		/// <summary>
		/// Searches for User matching the provided fields.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="searchFilter">The search filter.</param>
		/// <returns></returns>
		public async Task<User> GetUserAsync(IIdentityToken token, Filter<User> searchFilter)
		{
			// A client is created for each call and disposed by the using block, and the awaited
			// body read happens inside that block.
			using (var client = GetHttpClient(token))
			{
				// Sends the filter as the JSON body to GetUser, whereas the int and string
				// overloads of GetUserAsync below put the key in a GET query string.
				HttpResponseMessage response =
						await
								client.PostAsJsonAsync("GetUser", searchFilter)
									  .ConfigureAwait(false);
				// Runs before any body is read, so its handling of the status happens before
				// deserialization.
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<User>();
			}
		}

		/// <summary>
		/// Gets the users.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="searchFilter">The search filter.</param>
		/// <returns></returns>
		public async Task<List<User>> GetUsersAsync(IIdentityToken token, Filter<User> searchFilter)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response =
						await
								client.PostAsJsonAsync("GetUsers", searchFilter)
									  .ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				// Reads the body as a list whose length is whatever the service matched for the
				// filter.
				return await response.Content.ReadAsAsync<List<User>>();
			}
		}

		/// <summary>
		/// Returns nothing: only the response status is checked and the body is never read.
		/// </summary>
		public async Task UpdateUserAsync(IIdentityToken token, User user)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response =
						await
								client.PostAsJsonAsync("UpdateUser", user)
									  .ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
			}
		}

		public async Task UserActionAsync(IIdentityToken token, string userUniqueID, API.Models.UserAction action)
		{
			using (var client = GetHttpClient(token))
			{
				// The enum is cast to int, so the action travels as its numeric value. new
				// object() serializes to an empty JSON object, giving the POST a body while all
				// inputs sit in the query string.
				HttpResponseMessage response =
						await
						client
							.PostAsJsonAsync("UserAction?actionID=" + (int)action + "&userUniqueID=" + userUniqueID,
											 new object())
							.ConfigureAwait(false);

				response.CustomEnsureSuccessStatusCode();

				return;
			}
		}

		/// <summary>
		/// Overloaded with the int version below; the two differ only in the query key that
		/// identifies the user, userUniqueID versus userID.
		/// </summary>
		public async Task DeleteUserAsync(IIdentityToken token, string userUniqueID)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response =
						await
						client
							.PostAsJsonAsync("DeleteUser?userUniqueID=" + userUniqueID, new object())
							.ConfigureAwait(false);

				response.CustomEnsureSuccessStatusCode();

				return;
			}
		}

		public async Task DeleteUserAsync(IIdentityToken token, int userID)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response =
						await
						client
							.PostAsJsonAsync("DeleteUser?userID=" + userID, new object())
							.ConfigureAwait(false);

				response.CustomEnsureSuccessStatusCode();

				return;
			}
		}

		public async Task UpdateRoleAsync(IIdentityToken token, string userUniqueID, Role role, bool enable)
		{
			using (var client = GetHttpClient(token))
			{
				// Concatenating a bool produces "True" or "False", so enable = true sends
				// "&enable=True". The role object itself is the JSON body.
				HttpResponseMessage response =
						await
						client
							.PostAsJsonAsync("UpdateRole?userUniqueID=" + userUniqueID + "&enable=" + enable, role)
							.ConfigureAwait(false);

				response.CustomEnsureSuccessStatusCode();

				return;
			}
		}

		/// <summary>
		/// isNewLocation and isNewCompany go into the query string as True or False, and the user
		/// is the body. The result is the user as the service returns it from
		/// AddCompanyLocationUser.
		/// </summary>
		public async Task<User> CreateUserAsync(IIdentityToken token, User user, bool isNewLocation, bool isNewCompany)
		{
			using (var client = GetHttpClient(token))
			{
				var response =
					await client
						.PostAsJsonAsync("AddCompanyLocationUser?isNewLocation=" + isNewLocation + "&isNewCompany=" + isNewCompany, user);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<User>().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Queries by unique ID string; the overload below queries the same path by numeric userID.
		/// </summary>
		public async Task<List<Role>> GetUserRolesAsync(IIdentityToken token, string userUniqueID)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response = await client.GetAsync("GetUserRoles?userUniqueID=" + userUniqueID).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<Role>>().ConfigureAwait(false);
			}
		}

		public async Task<List<Role>> GetUserRolesAsync(IIdentityToken token, int userID)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response = await client.GetAsync("GetUserRoles?userID=" + userID).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<Role>>().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Takes no user argument, so the roles returned depend only on the token sent.
		/// </summary>
		public async Task<List<Role>> GetRolesUserCanAssignAsync(IIdentityToken token)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response = await client.GetAsync("GetRolesUserCanAssign").ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<Role>>().ConfigureAwait(false);
			}
		}

		public async Task<SupportCase> GetSupportCaseAsync(IIdentityToken token)
		{
			using (var client = GetHttpClient(token))
			{
				// Only the token is sent; the body is read as a single SupportCase.
				HttpResponseMessage response = await client.GetAsync("GetSupportCase").ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<SupportCase>().ConfigureAwait(false);
			}
		}

		public async Task SubmitSupportCaseAsync(IIdentityToken token, SupportCase supportCase)
		{
			using (var client = GetHttpClient(token))
			{
				var response = await client.PostAsJsonAsync("SubmitSupportCase", supportCase).ConfigureAwait(false);

				response.CustomEnsureSuccessStatusCode();

				return;
			}
		}

		public async Task<int> UpdateUserStatusAsync(IIdentityToken token, int updatedUserID, string statusName)
		{
			using (var client = GetHttpClient(token))
			{
				// statusName is passed as a query value, an empty JSON object is posted, and the
				// response body is read as an int.
				var response = await client.PostAsJsonAsync("UpdateUserStatus?updatedUserID=" + updatedUserID + "&statusName=" + statusName, new object()).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<int>().ConfigureAwait(false);
			}
		}

		#region Emergency Send

		/// <summary>
		/// Get the emergency send link.
		/// </summary>
		/// <param name="token">The base token call made using.</param>
		/// <param name="userID">The user requesting the email to be sent for.</param>
		/// <returns>Returns the emergency send link</returns>
		public async Task<string> GetEmergencySendLinkAsync(IIdentityToken token, int userID)
		{
			using (var client = GetHttpClient(token))
			{
				// The body is deserialized as a string, which becomes the link returned to the
				// caller.
				var response = await client.GetAsync("GetEmergencySendLink?userID=" + userID).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<string>().ConfigureAwait(false);
			}
		}

		#endregion

		public async Task ChangeUserLocationAsync(IIdentityToken token, string userUniqueID,
			string newLocationUniqueID, string oldLocationUniqueID)
		{
			// Delegates to the base PostAsAsync, with the three IDs in the query string and
			// string.Empty as the body argument, instead of building a client here.
			await PostAsAsync("ChangeUserLocation?userUniqueID=" + userUniqueID + "&newLocationUniqueID=" +
				newLocationUniqueID + "&oldLocationUniqueID=" + oldLocationUniqueID, token, string.Empty);
		}

		public async Task ChangeUserLocationAsync(IIdentityToken token, int userid,
			int newLocationid, int oldLocationId)
		{
			// Integer-ID variant of the same endpoint; its query keys are userid, newLocationid
			// and oldLocationId, differing in case from the string overload.
			await PostAsAsync("ChangeUserLocation?userid=" + userid + "&newLocationid=" +
				newLocationid + "&oldLocationId=" + oldLocationId, token, string.Empty);
		}

		public async Task<User> GetUserAsync(IIdentityToken token, int userID)
		{
			using (var client = GetHttpClient(token))
			{
				// GET by numeric ID, so userID 42 requests "GetUser?userID=42"; the string
				// overload below uses the userUniqueID key on the same path.
				var response = await client.GetAsync("GetUser?userID=" + userID).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<User>().ConfigureAwait(false);
			}
		}

		public async Task<User> GetUserAsync(IIdentityToken token, string userUniqueID)
		{
			using (var client = GetHttpClient(token))
			{
				var response = await client.GetAsync("GetUser?userUniqueID=" + userUniqueID).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<User>().ConfigureAwait(false);
			}
		}
	}
}
