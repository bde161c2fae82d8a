/*
 * Wraps the community endpoints of a remote service in one async HTTP client. Each public method
 * turns its arguments into a relative path with a query string or a JSON body, sends it under the
 * caller's identity token, checks the status and reads the reply into a model. Most methods open
 * their own HttpClient from the base class and dispose it when the call ends, so no connection
 * state is kept between calls. The later methods send through the base GetAsync and
 * PostAsJsonAsync helpers instead. Several endpoints come in pairs, one keyed by string unique IDs
 * and one by integer IDs, sharing a route but using different query keys.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using SollaNo.Crypto;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.SDK.Common;
using Rocket.Prinefen.API.Models.Common;
using System.Net.Http.Formatting;
using Rocket.Prinefen.API.Models.ViewModel;
using Rocket.Prinefen.Configuration;

namespace Rocket.Prinefen.SDK
{
  /// <summary>
  /// Every request path in this class is relative. The absolute prefix is read from IdentityConfig
  /// once, when the chosen constructor runs, and stays fixed for the life of the instance.
  /// </summary>
  public class CommunityAdminClient : AbstractApiClient
  {
    #region Constructor
    /// <summary>
    /// When a relative URI is resolved against this prefix, the trailing slash keeps community as a
    /// path segment, so Create becomes .../api/community/Create; without the slash, resolution
    /// would replace that segment.
    /// </summary>
    public CommunityAdminClient() : base(IdentityConfig.Settings.IdentityAPIUrl + "/api/community/") { }
    /// <summary>
    /// Uses the same prefix and also hands the proxy settings to the base class.
    /// </summary>
    public CommunityAdminClient(ProxySettings proxySettings) : base(IdentityConfig.Settings.IdentityAPIUrl + "/api/community/", proxySettings) { } 
    #endregion
    /// <summary>
    /// Posts the community as JSON to Create and returns the raw reply body as text once its quotes
    /// are stripped.
    /// </summary>
    public async Task<string> CreateAsync(IIdentityToken token, Community community)
    {
      // The client is built from the token for this call only and is disposed at the end of the
      // using block.
      using (var client = base.GetHttpClient(token))
      {
        // HTTP POST
        var response = await client.PostAsJsonAsync("Create", community).ConfigureAwait(false);
        // The body is read only after this status check has returned.
        response.CustomEnsureSuccessStatusCode();
        // The body is read raw rather than deserialized, so a JSON string reply arrives with its
        // surrounding quotes. Replace removes every double-quote character, including any inside
        // the value, so a quoted abc becomes abc.
        return (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Replace("\"", "");
      }
    }
    /// <summary>
    /// Sends the same kind of JSON post as CreateAsync, to Update, and returns nothing. Success
    /// shows only in the status check passing.
    /// </summary>
    public async Task UpdateAsync(IIdentityToken token, Community community)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP POST
        var response = await client.PostAsJsonAsync("Update", community);
        response.CustomEnsureSuccessStatusCode();
      }
    }
    /// <summary>
    /// Pages through the caller's communities, filtered by community and company name.
    /// StartRowIndex and MaxRows are sent unchanged, so the server decides how they are read.
    /// </summary>
    public async Task<List<Community>> GetMyCommunitiesAsync(IIdentityToken token, string CommunityName, string companyName, int StartRowIndex, int MaxRows)
    {
      // The names are URL-encoded so that & and spaces stay inside their value: A&B Ltd becomes
      // A%26B+Ltd. A null name encodes to null, and string concatenation turns that into an empty
      // value.
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetMyCommunities?CommunityName=" + HttpUtility.UrlEncode(CommunityName) + "&companyName=" + HttpUtility.UrlEncode(companyName) + "&StartRowIndex=" + StartRowIndex.ToString() + "&MaxRows=" + MaxRows.ToString()).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<Community>>().ConfigureAwait(false);
      }
    }
    /// <summary>
    /// Fetches all public communities with no filter or paging and reads the JSON array as a list.
    /// </summary>
    public async Task<List<Community>> GetAllPublicCommunitiesAsync(IIdentityToken token)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetAllPublicCommunities").ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<Community>>().ConfigureAwait(false);
      }
    }
    /// <summary>
    /// The user's unique ID is placed in the query exactly as given, and the reply is read as a
    /// list of Community.
    /// </summary>
    public async Task<List<Community>> GetCommunitiesOfUserAsync(IIdentityToken token, string userUniqueID)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetCommunitiesOfUser?userUniqueID=" + userUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<Community>>().ConfigureAwait(false);
      }
    }
    /// <summary>
    /// Both the location ID and the community ID go in the query as given, and together they narrow
    /// the member list.
    /// </summary>
    public async Task<List<User>> GetUsersInCommunityAsync(IIdentityToken token, string locationUniqueID, string communityUniqueID)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetUsersInCommunity?locationUniqueID=" + locationUniqueID + "&communityUniqueID=" + communityUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
      }
    }
    /// <summary>
    /// The community ID travels in the query and the metadata field values form the JSON body. An
    /// empty list posts an empty array.
    /// </summary>
    public async Task JoinCommunityAsync(IIdentityToken token, string communityUniqueID, List<MetaDataField> metaDataFields)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP POST
        var response = await client.PostAsJsonAsync("JoinCommunity?communityUniqueID=" + communityUniqueID, metaDataFields).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
      }
    }
    /// <summary>
    /// No ID is passed, so which requests come back depends only on the token.
    /// </summary>
    public async Task<List<CommunityMembershipRequest>> GetPendingCommunityMembershipRequestsAsync(IIdentityToken token)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetPendingCommunityMembershipRequests").ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<CommunityMembershipRequest>>().ConfigureAwait(false);
      }
    }
    /// <summary>
    /// Approval posts the whole request object as JSON, not just its ID.
    /// </summary>
    public async Task ApproveCommunityMembershipRequestAsync(IIdentityToken token, CommunityMembershipRequest request)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP POST
        var response = await client.PostAsJsonAsync("ApproveCommunityMembershipRequest", request).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
      }
    }
    /// <summary>
    /// The email goes in the query, encoded so that a plus sign becomes %2B instead of being read
    /// back as a space. The request object forms the body, and the reply is read as an
    /// InvitationResult.
    /// </summary>
    public async Task<InvitationResult> InviteToCommunityByEmailAsync(IIdentityToken token, CommunityMembershipRequest communityMemberRequest, string email)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP POST
        var response = await client.PostAsJsonAsync("InviteToCommunityByEmail?email=" + HttpUtility.UrlEncode(email), communityMemberRequest).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<InvitationResult>().ConfigureAwait(false);
      }
    }
    /// <summary>
    /// The post has no body because all of its data is in the query. The reply is read as the
    /// resulting membership status.
    /// </summary>
    public async Task<CommunityMembershipStatus> InviteToCommunityByUserAsync(IIdentityToken token, string communityUniqueId, string userUniqueId)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP POST
        var response = await client.PostAsync("InviteToCommunityByUser?communityUniqueId=" + communityUniqueId + "&userUniqueId=" + userUniqueId + " ", null).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<CommunityMembershipStatus>().ConfigureAwait(false);
      }
    }
		/// <summary>
		/// This integer overload uses the same route with communityID and userID keys. int.ToString
		/// yields plain digits, so these values are not encoded.
		/// </summary>
		public async Task<CommunityMembershipStatus> InviteToCommunityByUserAsync(IIdentityToken token, int communityId, int userId)
		{
			using (var client = base.GetHttpClient(token))
			{
				// HTTP POST
				var response = await client.PostAsync("InviteToCommunityByUser?communityID=" + communityId.ToString() + "&userID=" + userId.ToString() + " ", null).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<CommunityMembershipStatus>().ConfigureAwait(false);
			}
		}
		/// <summary>
		/// Builds the query one piece at a time so that either date can be left blank.
		/// requestStatus, startRecord and maxRecords are sent as plain numbers without range
		/// checks.
		/// </summary>
		public async Task<List<CommunityMembershipRequest>> GetSentInvitationsAsync(IIdentityToken token, string communityUniqueID, DateTime? startDate, DateTime? endDate, string email, int requestStatus, int startRecord, int maxRecords)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var url = "GetSentInvitations?communityUniqueID=" + communityUniqueID;
        // A date is formatted as year-month-day, which drops any time of day. A null date still
        // sends the key with an empty value, so startDate= appears in every request.
        if (startDate.HasValue)
          url += "&startDate=" + ((DateTime)startDate).ToString("yyyy-MM-dd");
        else
          url += "&startDate=";

        // The end date follows the same rule. The range is not compared with the start date, so
        // whatever the caller passes is sent.
        if (endDate.HasValue)
          url += "&endDate=" + ((DateTime)endDate).ToString("yyyy-MM-dd");
        else
          url += "&endDate=";

        // A null email encodes to null and is sent as an empty email= value. The numeric paging
        // values are appended after it.
        url += "&email=" + HttpUtility.UrlEncode(email) + "&requestStatus=" + requestStatus.ToString() + "&startRecord=" + startRecord.ToString() + "&maxRecords=" + maxRecords.ToString();
        var response = await client.GetAsync(url).ConfigureAwait(false);

        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<CommunityMembershipRequest>>().ConfigureAwait(false);
      }
    }

    /// <summary>
    /// The request ID is posted as the JSON body, which serializes a bare string as a quoted JSON
    /// string literal rather than as an object.
    /// </summary>
    public async Task ResendInvitationAsync(IIdentityToken token, string requestUniqueID)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP POST
        var response = await client.PostAsJsonAsync("ResendInvitation", requestUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
      }
    }
    /// <summary>
    /// The enum is cast to int so that its numeric value travels: a member with underlying value 2
    /// sends metaDataType=2, whatever its name.
    /// </summary>
    public async Task<List<MetaDataField>> GetAllMetaDataFieldsAsync(IIdentityToken token, string communityUniqueId, MetaDataType metaDataType)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetAllMetaDataFields?communityUniqueId=" + communityUniqueId + "&metaDataType=" + ((int)metaDataType).ToString()).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<MetaDataField>>().ConfigureAwait(false);
      }
    }
		/// <summary>
		/// This integer overload sends communityID in place of communityUniqueId and handles the
		/// enum the same way.
		/// </summary>
		public async Task<List<MetaDataField>> GetAllMetaDataFieldsAsync(IIdentityToken token, int communityID, MetaDataType metaDataType)
		{
			using (var client = base.GetHttpClient(token))
			{
				// HTTP GET
				var response = await client.GetAsync("GetAllMetaDataFields?communityID=" + communityID.ToString() + "&metaDataType=" + ((int)metaDataType).ToString()).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<MetaDataField>>().ConfigureAwait(false);
			}
		}
    
    #region Encryption
    /// <summary>
    /// Asks the server to generate encryption keys for the community. The ID is posted as a JSON
    /// string body, and nothing is returned.
    /// </summary>
    public async Task GenerateEncryptionKeysAsync(IIdentityToken token, string communityUniqueID)
    {
      using (var client = GetHttpClient(token))
      {
        // HTTP POST
        var response = await client.PostAsJsonAsync("GenerateEncryptionKeys", communityUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
      }
    }
    /// <summary>
    /// The reply is deserialized as a JSON string, so the formatter removes the surrounding quotes
    /// and no further stripping is done here.
    /// </summary>
    public async Task<string> GetCommunityPublicKeyAsync(IIdentityToken token, string communityUniqueID)
    {
      using (var client = GetHttpClient(token))
      {
        var response = await client.GetAsync("GetCommunityPublicKey?communityUniqueID=" + communityUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<string>();
      }
    }

    /// <summary>
    /// After the JSON string is deserialized, Replace removes any double-quote characters still
    /// left in the key text.
    /// </summary>
    public async Task<string> GetCommunityPrivateKeyAsync(IIdentityToken token, string communityUniqueID)
    {
      using (var client = GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetCommunityPrivateKey?communityUniqueID=" + communityUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return (await response.Content.ReadAsAsync<string>().ConfigureAwait(false)).Replace("\"", "");
      }
    } 
    #endregion

    /// <summary>
    /// Lists the communities owned by the token's user. The call takes no other parameters.
    /// </summary>
    public async Task<List<Community>> GetOwnedCommunitiesOfUserAsync(IIdentityToken token)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetOwnedCommunitiesOfUser").ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<Community>>().ConfigureAwait(false);
      }
    }
    
    /// <summary>
    /// Reads the metadata fields attached to a membership request. EnsureSuccessStatusCode is the
    /// standard HttpResponseMessage method, which throws HttpRequestException for any status
    /// outside 200–299.
    /// </summary>
    public async Task<List<MetaDataField>> GetMetaDataFieldsAsync(IIdentityToken token, string CommunityMembershipRequestUniqueID)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetMetaDataFields?communityRequestUniqueId=" + CommunityMembershipRequestUniqueID);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<MetaDataField>>().ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Uses the same standard status check and then reads the reply as a single User.
    /// </summary>
    public async Task<User> GetCommunityRequestUserAsync(IIdentityToken token, string CommunityMembershipRequestUniqueID)
    {
      using (var client = GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetCommunityRequestUser?communityRequestUniqueId=" + CommunityMembershipRequestUniqueID).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        // convert dehydrated DataContract into User model object 
        return await response.Content.ReadAsAsync<User>().ConfigureAwait(false);
      }
    }
    /// <summary>
    /// Fetches one community through the Community route, with the ID sent in an id query key.
    /// </summary>
    public async Task<Community> CommunityAsync(IIdentityToken token, string communityUniqueID)
    {
      using (var client = GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("Community?id=" + communityUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        // convert dehydrated DataContract into Community model object 
        return await response.Content.ReadAsAsync<Community>().ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Posts the community unique ID as a JSON string body to deactivate that community.
    /// </summary>
    public async Task DeactivateCommunityAsync(IIdentityToken token, string communityUniqueID)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP POST
        var response = await client.PostAsJsonAsync("DeactivateCommunity", communityUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
      }
    }
    /// <summary>
    /// Lists the caller's communities from its own route, with no parameters.
    /// </summary>
    public async Task<List<Community>> GetMyTRUexchangeCommunitiesAsync(IIdentityToken token)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetMyTRUexchangeCommunities").ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<Community>>().ConfigureAwait(false);
      }
    }
    
    /// <summary>
    /// Reads the metadata fields returned by the GetSendMetaDataFields route for one community.
    /// </summary>
    public async Task<List<MetaDataField>> GetSendMetaDataFieldsAsync(IIdentityToken token, string communityUniqueId)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetSendMetaDataFields?communityUniqueId=" + communityUniqueId).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<List<MetaDataField>>().ConfigureAwait(false);
      } 
    }

    /// <summary>
    /// Reads a single Company for the community from the route named here.
    /// </summary>
    public async Task<Company> GetCompanyOfCommunity(IIdentityToken token, string communityUniqueID)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetOgignatorCompanyOfCommunity?communityUniqueID=" + communityUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<Company>().ConfigureAwait(false);
      }
    }
		/// <summary>
		/// Returns a paged member list. startRecord and maxRecords are sent unchanged.
		/// </summary>
		public async Task<List<User>> GetUsersOfCommunity(IIdentityToken token, string communityUniqueID, int startRecord, int maxRecords)
		{
			using (var client = base.GetHttpClient(token))
			{
				// HTTP GET
				var response = await client.GetAsync("GetUsersOfCommunity?communityUniqueID=" + communityUniqueID + "&startRecord=" + startRecord.ToString() + "&maxRecords=" + maxRecords.ToString()).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Resolves a membership request's unique ID to the Community it belongs to.
		/// </summary>
		public async Task<Community> GetCommunityofCommunityRequestAsync(IIdentityToken token, string communityMembershipRequestUniqueID)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetCommunityofCommunityRequest?communityRequestUniqueId=" + communityMembershipRequestUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<Community>().ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Resolves a membership request's unique ID to the Subscription returned for it.
    /// </summary>
    public async Task<Subscription> GetSubscriptionOfCommunityRequestAsync(IIdentityToken token, string communityMembershipRequestUniqueID)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetSubscriptionOfCommunityRequest?communityRequestUniqueId=" + communityMembershipRequestUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<Subscription>().ConfigureAwait(false);
      }
    }

    /// <summary>
    /// The ID forms the last path segment here, whereas CommunityAsync sends it as a query value.
    /// </summary>
    public async Task<Community> GetCommunityAsync(IIdentityToken token, string communityUniqueID)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetCommunity/" + communityUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<Community>().ConfigureAwait(false);
      }
    }

    /// <summary>
    /// The request ID also forms a path segment, and the reply is read as one
    /// CommunityMembershipRequest.
    /// </summary>
    public async Task<CommunityMembershipRequest> GetMembershipRequestAsync(IIdentityToken token, string membershipRequestUniqueID)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP GET
        var response = await client.GetAsync("GetCommunityRequest/" + membershipRequestUniqueID).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<CommunityMembershipRequest>().ConfigureAwait(false);
      }
    }
    /// <summary>
    /// Posts the supplier code item and returns the reply deserialized as a JSON string.
    /// </summary>
    public async Task<string> AddSupplierCodeAsync(IIdentityToken token, SupplierCodeItem supplierCodeItem)
    {
      using (var client = base.GetHttpClient(token))
      {
        // HTTP POST
        var response = await client.PostAsJsonAsync("AddSupplierCode", supplierCodeItem).ConfigureAwait(false);
        response.CustomEnsureSuccessStatusCode();
        return await response.Content.ReadAsAsync<string>().ConfigureAwait(false);
      }
    }
    /// <summary>
    /// Wraps each unique ID in an otherwise empty User, so the body is a JSON array of user
    /// objects. An empty list posts an empty array, while a null list throws NullReferenceException
    /// in the foreach before any request is sent.
    /// </summary>
    public async Task DisableUsersOnCommunityAsync(IIdentityToken token, List<string> listOfUserUniqueIDs, string locationUniqueID, string communityUniqueID)
    {
      User obj = new User();
      List<User> lstobjUsers = new List<User>();
      // A new User is created for each ID. Duplicate IDs produce duplicate entries, because
      // nothing removes them.
      foreach (string uID in listOfUserUniqueIDs)
      {
        obj = new User();
        obj.UserUniqueID = uID;
        lstobjUsers.Add(obj);
      }
      // Sends through the base helper rather than a local HttpClient. The location and community
      // IDs stay in the query.
      await base.PostAsJsonAsync("DisableUsersOnCommunity?locationUniqueID=" + locationUniqueID + "&communityUniqueID=" + communityUniqueID, token, lstobjUsers);
    }
    /// <summary>
    /// This integer overload sets UserID instead of UserUniqueID and uses the locationId and
    /// CommunityId query keys.
    /// </summary>
    public async Task DisableUsersOnCommunityAsync(IIdentityToken token, List<int> listOfUserIds, int locationId, int CommunityId)
    {
      User obj = new User();
      List<User> lstobjUsers = new List<User>();
      foreach (int uID in listOfUserIds)
      {
        obj = new User();
        obj.UserID = uID;
        lstobjUsers.Add(obj);
      }
      await base.PostAsJsonAsync("DisableUsersOnCommunity?locationId=" + locationId.ToString() + "&CommunityId=" + CommunityId.ToString(), token, lstobjUsers);
    }
		/// <summary>
		/// Lists the communities returned for one partner location ID.
		/// </summary>
		public async Task<List<Community>> GetCommonCommunitiesForPartnerLocationAsync(IIdentityToken token, int partnerLocationId)
		{
			using (var client = base.GetHttpClient(token))
			{
				// HTTP GET
				var response = await client.GetAsync("GetCommonCommunitiesForPartnerLocation?partnerLocationId=" + partnerLocationId.ToString()).ConfigureAwait(false);
				response.CustomEnsureSuccessStatusCode();
				return await response.Content.ReadAsAsync<List<Community>>().ConfigureAwait(false);
			}
		}
		/// <summary>
		/// The base GetAsync helper takes the relative path and the token and returns the
		/// deserialized list directly.
		/// </summary>
		public async Task<List<Community>> GetRecipientCommunityDetailsAsync(IIdentityToken token, int senderId, int recipientId)
		{
			return await GetAsync<List<Community>>("GetRecipientCommunityDetails?senderId=" + senderId.ToString() + "&recipientId=" + recipientId.ToString(), token);
		}
		/// <summary>
		/// This string overload uses the same route with senderUniqueId and recipientUniqueId keys.
		/// </summary>
		public async Task<List<Community>> GetRecipientCommunityDetailsAsync(IIdentityToken token, string senderUniqueId, string recipientUniqueId)
		{
			return await GetAsync<List<Community>>("GetRecipientCommunityDetails?senderUniqueId=" + senderUniqueId + "&recipientUniqueId=" + recipientUniqueId, token);
		}
    /// <summary>
    /// Returns the full supplier code items for the community.
    /// </summary>
    public async Task<List<SupplierCodeItem>> GetAllSupplierCodesAsync(IIdentityToken token, int communityID)
    {
		  return await GetAsync<List<SupplierCodeItem>>("GetAllSupplierCodes?communityID=" + communityID.ToString(), token);
	  }
		/// <summary>
		/// Returns only the code strings from the active-codes route, not the full items.
		/// </summary>
		public async Task<List<string>> GetAllActiveSupplierCodesAsync(IIdentityToken token, int communityID)
		{
			return await GetAsync<List<string>>("GetAllActiveSupplierCodes?communityID=" + communityID.ToString(), token);
		}

		/// <summary>
		/// Posts the sync flag update object as JSON through the base helper.
		/// </summary>
		public async Task UpdateContactsSyncFlagsAsync(IIdentityToken token, CommunitySyncFlagsUpdate communitySyncFlagsUpdate)
		{
			await PostAsJsonAsync("UpdateContactsSyncFlags", token, communitySyncFlagsUpdate).ConfigureAwait(false);
		}
		/// <summary>
		/// Fetches one community by its integer ID through the base helper.
		/// </summary>
		public async Task<Community> GetCommunityByIDAsync(IIdentityToken token, int communityID)
		{
			return await GetAsync<Community>("GetCommunityByID?communityID=" + communityID.ToString(), token).ConfigureAwait(false);
		}
		/// <summary>
		/// The optional text filters default to null. UrlEncode returns null for them and
		/// concatenation makes that an empty value, so every filter key is still sent.
		/// sortExpression defaults to FirstName and is sent without encoding.
		/// </summary>
		public async Task<List<User>> GetUserBasedCommunityUsersAsync(IIdentityToken token, int communityID, int subscriptionStatus, int subscriptionID, int userFilter, int startRowIndex, int maxRows, string companyName = null, string locationName = null, string username = null, string firstName = null, string lastName = null, string email = null, string sortExpression = "FirstName")
		{
			return await GetAsync<List<User>>("GetUserBasedCommunityUsers?communityID=" + communityID.ToString() + "&subscriptionStatus=" + subscriptionStatus.ToString() + "&subscriptionID=" + subscriptionID.ToString() + "&userFilter=" + userFilter.ToString() + "&startRowIndex=" + startRowIndex.ToString() + "&maxRows=" + maxRows.ToString() + "&companyName=" + HttpUtility.UrlEncode(companyName) + "&locationName=" + HttpUtility.UrlEncode(locationName) + "&username=" + HttpUtility.UrlEncode(username) + "&firstName=" + HttpUtility.UrlEncode(firstName) + "&lastName=" + HttpUtility.UrlEncode(lastName) + "&email=" + HttpUtility.UrlEncode(email) + "&sortExpression=" + sortExpression, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Takes the same filters as GetUserBasedCommunityUsersAsync, minus paging and sorting, and
		/// reads the reply as a single int.
		/// </summary>
		public async Task<int> GetUserBasedCommunityUsersCountAsync(IIdentityToken token, int communityID, int subscriptionStatus, int subscriptionID, int userFilter, string companyName = null, string locationName = null, string username = null, string firstName = null, string lastName = null, string email = null)
		{
			return await GetAsync<int>("GetUserBasedCommunityUsersCount?communityID=" + communityID.ToString() + "&subscriptionStatus=" + subscriptionStatus.ToString() + "&subscriptionID=" + subscriptionID.ToString() + "&userFilter=" + userFilter.ToString() + "&companyName=" + HttpUtility.UrlEncode(companyName) + "&locationName=" + HttpUtility.UrlEncode(locationName) + "&username=" + HttpUtility.UrlEncode(username) + "&firstName=" + HttpUtility.UrlEncode(firstName) + "&lastName=" + HttpUtility.UrlEncode(lastName) + "&email=" + HttpUtility.UrlEncode(email), token).ConfigureAwait(false);
		}

		/// <summary>
		/// All four IDs go in the query, and the body argument passed to the base helper is null.
		/// </summary>
		public async Task RemoveUserFromUserBasedCommunityAsync(IIdentityToken token, int communityID, int userID, int subscriptionID, int productID)
		{
			await PostAsJsonAsync<object>("RemoveUserFromUserBasedCommunity?communityID=" + communityID.ToString() + "&userID=" + userID.ToString() + "&subscriptionID=" + subscriptionID.ToString() + "&productID=" + productID.ToString(), token, null).ConfigureAwait(false);
		}

		/// <summary>
		/// Mirrors the remove call on the AddUserToUserBasedCommunity route, with the same query
		/// keys and a null body.
		/// </summary>
		public async Task AddUserToUserBasedCommunityAsync(IIdentityToken token, int communityID, int userID, int subscriptionID, int productID)
		{
			await PostAsJsonAsync<object>("AddUserToUserBasedCommunity?communityID=" + communityID.ToString() + "&userID=" + userID.ToString() + "&subscriptionID=" + subscriptionID.ToString() + "&productID=" + productID.ToString(), token, null).ConfigureAwait(false);
		}
  }
}
