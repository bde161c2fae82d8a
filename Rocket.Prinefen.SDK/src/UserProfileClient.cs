using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.Configuration;
using Rocket.Prinefen.SDK.Common;
using TimeZone = Rocket.Prinefen.API.Models.Identity.TimeZone;
using System.Net.Http.Formatting;

namespace Rocket.Prinefen.SDK
{
	/// <summary>
	/// Client for /api/profile/. No method takes a user ID: the token decides whose profile, emails
	/// and announcements are read or changed.
	/// </summary>
	public class UserProfileClient : AbstractApiClient
	{
		public UserProfileClient()
			: base(IdentityConfig.Settings.IdentityAPIUrl + "/api/profile/")
		{

		}

		public UserProfileClient(API.Models.Common.ProxySettings proxySettings)
						: base(IdentityConfig.Settings.IdentityAPIUrl + "/api/profile/", proxySettings)
		{
		}

		public async Task<UserProfile> GetMyProfileAsync(IIdentityToken token)
		{
			using (var client = GetHttpClient(token))
			{
				var response = await client.GetAsync("GetMyProfile").ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<UserProfile>().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// The password is the JSON body as a bare string, so the value p1 is sent as the JSON text
		/// "p1", quotes included.
		/// </summary>
		public async Task ChangeUserPasswordAsync(IIdentityToken token, string passWord)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response =
						await
						client
							.PostAsJsonAsync("ChangeUserPassword", passWord)
							.ConfigureAwait(false);

				response.CustomEnsureSuccessStatusCode();

				return;
			}
		}

		/// <summary>
		/// Returns the profile from the response body, not the object passed in.
		/// </summary>
		public async Task<UserProfile> UpdateUserProfileAsync(IIdentityToken token, UserProfile userProfile)
		{
			using (var client = GetHttpClient(token))
			{
				var response = await client
							.PostAsJsonAsync("UpdateUserProfile", userProfile)
							.ConfigureAwait(false);

				response.CustomEnsureSuccessStatusCode();

				return await response.Content.ReadAsAsync<UserProfile>();
			}
		}

		/// <summary>
		/// TimeZone is the identity model named by the using alias, not System.TimeZone.
		/// </summary>
		public async Task<List<TimeZone>> GetTimeZonesAsync(IIdentityToken token)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response = await client.GetAsync("GetTimeZones").ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<TimeZone>>().ConfigureAwait(false);
			}
		}

		public async Task<List<Language>> GetLanguagesAsync(IIdentityToken token)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response = await client.GetAsync("GetLanguages").ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<Language>>().ConfigureAwait(false);
			}
		}

		public async Task<List<SecretQuestion>> GetSecretQuestionsAsync(IIdentityToken token)
		{
			using (var client = GetHttpClient(token))
			{
				HttpResponseMessage response = await client.GetAsync("GetSecretQuestions").ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<SecretQuestion>>().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Get the additional emails of the user.
		/// </summary>
		/// <param name="token">The prinefen identity token.</param>
		/// <returns>Returns User emails</returns> 
		public async Task<UserEmails> GetAdditionalEmailsAsync(IIdentityToken token)
		{
			using (var client = GetHttpClient(token))
			{
				var response = await client.GetAsync("GetAdditionalEmails");
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<UserEmails>(); 
			}
		}

		/// <summary>
		/// Save the additional emails of the user.
		/// </summary>
		/// <param name="token">The prinefen identity token.</param>
		/// <param name="emails">The additional emails of user.</param>
		public async Task SaveAdditionalEmailsAsync(IIdentityToken token, List<string> emails)
		{
			using (var client = GetHttpClient(token))
			{
				// The list is posted as a JSON array; an empty list is sent as [].
				var response = await client.PostAsJsonAsync("SaveAdditionalEmails", emails);
				response.CustomEnsureSuccessStatusCode();
			}
		}

		public async Task<List<AnnouncementsModel>> LoadAnnouncementsAsync(IIdentityToken token)
		{
			using (var client = GetHttpClient(token))
			{
				var response = await client.GetAsync("LoadAnnouncements");
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<AnnouncementsModel>>();
			}
		}

		/// <summary>
		/// Get the messages to display on login page
		/// </summary>
		public async Task<List<AnnouncementsModel>> GetSystemMessagesForLogin(IIdentityToken token)
		{
			// Goes through the base GetAsync helper rather than its own HttpClient block.
			return await GetAsync<List<AnnouncementsModel>>("GetSystemMessagesForLogin", token);
		}

		/// <summary>
		/// Get the Count of announcement messages that user haven't marked as read
		/// </summary>
		public async Task<AnnouncementsModel> GetUnReadMessageCountForLoginUser(IIdentityToken token)
		{
			// The result is an AnnouncementsModel rather than an int.
			return await GetAsync<AnnouncementsModel>("GetUnReadMessageCountForLoginUser", token);
		}

		/// <summary>
		/// Update the status of announcement message for the user
		/// </summary>
		public async Task UpdateAnnouncmentStatusByMessageByUserAsync(IIdentityToken token, int announcementID)
		{
			// The ID is carried in the query, and no body is given.
			await PostAsAsync("UpdateAnnouncmentStatusByMessageByUser?announcementID=" + announcementID, token);
		}

		/// <summary>
		/// Updates the value for do not show o mfa message.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="donotShowMFAMessage">Set to true if donotShowMFAMessage should be true; else false</param>
		public async Task UpdateDonotShowMFAMessageAsync(IIdentityToken token, bool donotShowMFAMessage)
		{
			// The flag is written into the query as "True" or "False".
			await PostAsAsync("UpdateDonotShowMFAMessage?donotShowMFAMessage=" + donotShowMFAMessage, token);
		}

		#region CC Emails

		/// <summary>
		/// Gets the CC emails ot the user
		/// </summary>
		/// <param name="token">The identity token</param>
		/// <returns>The list of CC emails of the user</returns>
		public async Task<List<string>> GetUserCCEmailsAsync(IIdentityToken token)
		{
			return await GetAsync<List<string>>("GetUserCCEmails", token);
		}

		/// <summary>
		/// Adds the CC emails of the user
		/// </summary>
		/// <param name="token">The identity token</param>
		/// <param name="newEmails">The list of emails to add</param>
		/// <returns>The list of emails returned by the service</returns>
		public async Task<List<string>> AddUserCCEmailsAsync(IIdentityToken token, List<string> newEmails)
		{
			// Both type arguments are List<string>: the emails go out as a JSON array and the
			// service's list comes back.
			return await PostAsJsonAsync<List<string>, List<string>>("AddUserCCEmails", token, newEmails);
		}

		/// <summary>
		/// Removes the CC emails of the user
		/// </summary>
		/// <param name="token">The identity token</param>
		/// <param name="emails">The list of emails to remove</param>
		/// <returns>The list of emails returned by the service</returns>
		public async Task<List<string>> RemoveUserCCEmailsAsync(IIdentityToken token, List<string> emails)
		{
			// Returns the list the service sends back, not the argument with items taken out.
			return await PostAsJsonAsync<List<string>, List<string>>("RemoveUserCCEmails", token, emails);
		}

		#endregion
	}
}
