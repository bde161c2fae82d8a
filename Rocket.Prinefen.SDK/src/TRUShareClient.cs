/*
 * Wraps the share API's HTTP actions as async methods, each calling one endpoint and returning its
 * typed result or nothing. A method gets an HttpClient from the base class for the caller's
 * identity token, builds a relative action path with URL-encoded string arguments in the query
 * string, and sends a GET or a JSON POST. It then runs CustomEnsureSuccessStatusCode on the
 * response before it reads any body. The JsonSerializerSettings built in the constructor are
 * shared by the package and partner calls for posting and reading, while the contact calls use the
 * default formatters. The bid and group calls at the end delegate to the base class's GetAsync,
 * PostAsJsonAsync and PostAsAsync helpers.
 */
using Newtonsoft.Json.Serialization;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rocket.Prinefen.Repository.Factory;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Contact;
using Rocket.Prinefen.API.Models.Package;
using System.Net;
using System.Web;
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.SDK.Common;
using Rocket.Prinefen.Configuration;

namespace Rocket.Prinefen.SDK
{
    public class TRUShareClient : AbstractApiClient
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards. It is passed to each
        /// JsonMediaTypeFormatter created below, so every call that names it serializes and
        /// deserializes with the same rules.
        /// </summary>
        private JsonSerializerSettings serializerSettings;
        #region Constructor

        /// <summary>
        /// The base class gets the configured API URL with /api/share/ appended, so each method
        /// passes only an action name and query, e.g. "GetPackages?type=...".
        /// </summary>
        public TRUShareClient(ProxySettings proxySettings) : base(TRUShareConfig.Settings.APIUrl + "/api/share/", proxySettings)
        {
            var securitySafeResolver = new DefaultContractResolver();
            // Adding NonPublic to the search flags makes Json.NET include non-public members as
            // well as public ones when it serializes or fills models.
            securitySafeResolver.DefaultMembersSearchFlags |= System.Reflection.BindingFlags.NonPublic;
            // ReferenceLoopHandling.Ignore makes the serializer skip a reference back to an object
            // already being written instead of throwing on the loop.
            serializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = securitySafeResolver,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
        }

        /// <summary>
        /// Passes a null ProxySettings to the main constructor; the base class decides what null
        /// means.
        /// </summary>
        public TRUShareClient() : this(null)
        {

        }

        #endregion Constructor

        public async Task CancelPackageActionAsync(IIdentityToken token, string packageID, string Comments)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Both arguments go in the query string, and the body is an empty object that this
                // formatter writes as {}. A packageID of "a b" is sent as "packageID=a+b", because
                // HttpUtility.UrlEncode turns spaces into plus signs.
                HttpResponseMessage response = await client.PostAsync("CancelPackageAction?packageID=" + HttpUtility.UrlEncode(packageID) + "&Comments=" + HttpUtility.UrlEncode(Comments), new object(), new JsonMediaTypeFormatter() { SerializerSettings = serializerSettings }).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion
            }
        }

        /// <summary>
        /// Posts the filter object as the JSON body and puts type in the query string. The returned
        /// packages have their Comments HTML-decoded.
        /// </summary>
        public async Task<List<Package>> GetPackagesAsync(IIdentityToken token, PackageFilters filter, string type)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {

                HttpResponseMessage response = await client.PostAsync("GetPackages?type=" + HttpUtility.UrlEncode(type), filter, new JsonMediaTypeFormatter() { SerializerSettings = serializerSettings }).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                // Reads with the shared settings, so non-public members of Package in the response
                // are filled too.
                List<Package> packages = await response.Content.ReadAsAsync<List<Package>>(new JsonMediaTypeFormatter[] { new JsonMediaTypeFormatter() { SerializerSettings = serializerSettings } }).ConfigureAwait(false);
                // Decodes HTML entities in each comment, e.g. "&amp;" becomes "&". An empty list
                // is returned unchanged.
                foreach (var pkg in packages)
                {
                    pkg.Comments = WebUtility.HtmlDecode(pkg.Comments);
                }
                return packages;
            }
        }


        /// <summary>
        /// Fetches one package by ID. RecipientID is sent only when the caller supplies one.
        /// </summary>
        public async Task<Package> GetPackageAsync(IIdentityToken token, string packageId, int? RecipientID = null)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                string url = string.Format("GetPackage?packageId={0}", HttpUtility.UrlEncode(packageId));
                // The int needs no encoding. With RecipientID 7 the URL ends "&RecipientID=7", and
                // with null the parameter is left out.
                if (RecipientID != null) url += string.Format("&RecipientID={0}", RecipientID);
                var response = await client.GetAsync(url).ConfigureAwait(false);
                #region Errors

                response.CustomEnsureSuccessStatusCode();

                #endregion

                // Reads with the shared settings, then HTML-decodes Comments in the same way as
                // GetPackagesAsync.
                Package package = await response.Content.ReadAsAsync<Package>(new JsonMediaTypeFormatter[] { new JsonMediaTypeFormatter() { SerializerSettings = serializerSettings } }).ConfigureAwait(false);
                package.Comments = WebUtility.HtmlDecode(package.Comments);
                return package;
            }
        }

        /// <summary>
        /// Searches partners by the given text filters with sorting and paging (startRowIndex,
        /// maxRecords). The three optional IDs narrow the search only when they are supplied.
        /// </summary>
        public async Task<List<Recipient>> FindPartnersAsync(IIdentityToken token, string CommunityUniqueID, string companyname, string locationname, string departmentname, 
            string firstname, string lastname, string email, string phone, string supplierCode, string sortExpression, int startRowIndex, int maxRecords,
            int? locationId = null, int? communityID = null, int? senderID = null)
        {
            // The URL is fully built before a client is taken, so the client exists only for the
            // request itself. Each string filter is URL-encoded, and the paging integers are added
            // as plain numbers.
            string url = "FindPartners?CommunityUniqueID=" + HttpUtility.UrlEncode(CommunityUniqueID) + "&companyname=" + HttpUtility.UrlEncode(companyname) + " &locationname=" +
                HttpUtility.UrlEncode(locationname) + " &departmentname=" + HttpUtility.UrlEncode(departmentname) + " &firstname=" + HttpUtility.UrlEncode(firstname) + " &lastname=" + HttpUtility.UrlEncode(lastname) +
                " &email=" + HttpUtility.UrlEncode(email) + " &phone=" + HttpUtility.UrlEncode(phone) + " &supplierCode=" + HttpUtility.UrlEncode(supplierCode) + "&sortExpression=" + HttpUtility.UrlEncode(sortExpression) +
                " &startRowIndex=" + startRowIndex + " &maxRecords=" + maxRecords + " ";
            // Each optional ID is appended only when it has a value. With locationId 12 and the
            // other two null, only "&locationId=12" is added.
            if (locationId != null) url = url + "&locationId=" + locationId;
            if (communityID != null) url = url + "&communityID=" + communityID;
            if (senderID != null) url = url + "&senderID=" + senderID;

                using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<List<Recipient>>(new JsonMediaTypeFormatter[] { new JsonMediaTypeFormatter() { SerializerSettings = serializerSettings } }).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Takes the same filter fields as FindPartnersAsync but no sort or paging arguments, and
        /// returns an integer count. senderID is appended only when it is supplied.
        /// </summary>
        public async Task<int> FindPartnersCountAsync(IIdentityToken token, string CommunityUniqueID, string companyname, string locationname, string departmentname, 
            string firstname, string lastname, string email, string phone, string supplierCode, int? senderID = null )
        {
            string url = "FindPartnersCount?CommunityUniqueID=" + HttpUtility.UrlEncode(CommunityUniqueID) + "&companyname=" + HttpUtility.UrlEncode(companyname) + " &locationname=" +
                HttpUtility.UrlEncode(locationname) + " &departmentname=" + HttpUtility.UrlEncode(departmentname) + " &firstname=" + HttpUtility.UrlEncode(firstname) + " &lastname=" + HttpUtility.UrlEncode(lastname) +
                " &email=" + HttpUtility.UrlEncode(email) + " &phone=" + HttpUtility.UrlEncode(phone) + " &supplierCode=" + HttpUtility.UrlEncode(supplierCode);
            if (senderID != null) url = url + "&senderID=" + senderID;

            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                // Reads the int with the default formatters rather than the shared settings.
                return await response.Content.ReadAsAsync<int>().ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Posts the whole package with the shared settings. The response is read back with the
        /// default formatters, so the returned Package comes from the server's reply.
        /// </summary>
        public async Task<Package> CreatePackageAsync(IIdentityToken token, Package pkg)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsync("CreatePackage", pkg, new JsonMediaTypeFormatter() { SerializerSettings = serializerSettings }).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<Package>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Posts the action details with the shared settings and returns nothing. Any failure shows
        /// up only through the status check.
        /// </summary>
        public async Task ActionPackageAsync(IIdentityToken token, PackageActionsDetail packageActionDetails)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsync("ActionPackage", packageActionDetails, new JsonMediaTypeFormatter() { SerializerSettings = serializerSettings }).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion
            }
        }

        /// <summary>
        /// Posts the recipient list as the body and passes the community ID in the query. The
        /// returned field list is read with the default formatters.
        /// </summary>
        public async Task<List<MetaDataField>> GetSendMetaDataFieldsOfCommunityAsync(IIdentityToken token, 
            List<User> recipients, string communityUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsync("GetSendMetaDataFieldsOfCommunity?communityUniqueID=" + HttpUtility.UrlEncode(communityUniqueID), recipients, new JsonMediaTypeFormatter() { SerializerSettings = serializerSettings }).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<List<MetaDataField>>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Plain GET that reads a bool from the body.
        /// </summary>
        public async Task<bool> CanSendEmergencyPackageAsync(IIdentityToken token, string communityUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync("CanSendEmergencyPackage?communityUniqueID=" + HttpUtility.UrlEncode(communityUniqueID)).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<bool>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uses the PostAsJsonAsync extension, which serializes with the default formatter, not the
        /// shared settings. Non-public members of Recipient are therefore not sent here.
        /// </summary>
        public async Task SaveTPContactsAsync(IIdentityToken token, List<Recipient> recipients)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsJsonAsync("SaveTPContacts", recipients).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion
            }
        }

        /// <summary>
        /// Same as the overload above, with senderID added to the query string. As an int it needs
        /// no encoding.
        /// </summary>
        public async Task SaveTPContactsAsync(IIdentityToken token, List<Recipient> recipients, int senderID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsJsonAsync("SaveTPContacts?senderID=" + senderID, recipients).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion
            }
        }

        /// <summary>
        /// Reads a bool answer. The overload below asks the same action for a given senderID.
        /// </summary>
        public async Task<bool> CanAddUnRegisteredContactAsync(IIdentityToken token)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync("CanAddUnRegisteredContact").ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<bool>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same action as above, with senderID in the query string.
        /// </summary>
        public async Task<bool> CanAddUnRegisteredContactAsync(IIdentityToken token, int senderID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync("CanAddUnRegisteredContact?senderID=" + senderID).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<bool>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Posts one recipient with default serialization and reads an int back from the body.
        /// </summary>
        public async Task<int> SaveUnRegisteredTPContactAsync(IIdentityToken token, Recipient unRegisteredRecipient)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsJsonAsync("SaveUnRegisteredTPContact", unRegisteredRecipient).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<int>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same as the overload above, with senderID in the query string.
        /// </summary>
        public async Task<int> SaveUnRegisteredTPContactAsync(IIdentityToken token, Recipient unRegisteredRecipient, int senderID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsJsonAsync("SaveUnRegisteredTPContact?senderID=" + senderID,
                    unRegisteredRecipient).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<int>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// GET with no query arguments. The list is read with the default formatters.
        /// </summary>
        public async Task<List<Recipient>> GetAllMyContactsAsync(IIdentityToken token)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync("GetAllMyContacts").ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<List<Recipient>>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same action as above, with senderID in the query string.
        /// </summary>
        public async Task<List<Recipient>> GetAllMyContactsAsync(IIdentityToken token, int senderID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync("GetAllMyContacts?senderID=" + senderID).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<List<Recipient>>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Posts the whole recipient list with default serialization. The same list type is used to
        /// save contacts.
        /// </summary>
        public async Task RemoveContactsAsync(IIdentityToken token, List<Recipient> recipient)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsJsonAsync("RemoveContacts", recipient).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion
            }
        }

        /// <summary>
        /// The community ID is URL-encoded in the query. The result is read with default
        /// formatters.
        /// </summary>
        public async Task<List<Recipient>> GetCommunityUsersWithKeysAsync(IIdentityToken token, string CommunityUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync("GetCommunityUsersWithKeys?CommunityUniqueID=" + HttpUtility.UrlEncode(CommunityUniqueID)).ConfigureAwait(false);
                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<List<Recipient>>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Turns each integer ID into a Location with only LocationId set and posts that list, with
        /// paging in the query string. An empty ID list posts an empty JSON array.
        /// </summary>
        public async Task<List<User>> GetAllTradingPartnerUsersForCompanyAsync(IIdentityToken token, List<int> locationIDs, int startRecord,int recordCount)
        {
            Location objLoc = new Location();            
            List<Location> lstobjLocs = new List<Location>();
            // A new Location is created on every pass, so each list entry is a separate object and
            // not one instance added repeatedly.
            foreach (int ID in locationIDs) 
            {
                objLoc = new Location();
                objLoc.LocationId = ID;
                lstobjLocs.Add(objLoc);
            }
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Paging values go in the query string, and the Location list is the JSON body.
                HttpResponseMessage response = await client.PostAsJsonAsync("GetAllTradingPartnerUsersForCompany?startRecord=" + startRecord + "&recordCount=" +
                   recordCount, lstobjLocs).ConfigureAwait(false);

                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same endpoint and paging as the overload above, but each Location carries only
        /// LocationUniqueID. Which property is filled tells the two request bodies apart.
        /// </summary>
        public async Task<List<User>> GetAllTradingPartnerUsersForCompanyAsync(IIdentityToken token, List<string> locationUniqueIDs, int startRecord, int recordCount)
        {
            Location objLoc = new Location();
            List<Location> lstobjLocs = new List<Location>();
            foreach (string uID in locationUniqueIDs)
            {
                objLoc = new Location();
                objLoc.LocationUniqueID = uID;
                lstobjLocs.Add(objLoc);
            }
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.PostAsJsonAsync("GetAllTradingPartnerUsersForCompany?startRecord=" + startRecord + "&recordCount=" +
                   recordCount, lstobjLocs).ConfigureAwait(false);
                
                #region Errors
                response.CustomEnsureSuccessStatusCode();
                #endregion

                return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Requests changes since the given timestamp for the listed locations and reads an
        /// IncrementalUpdateResult.
        /// </summary>
        public async Task<IncrementalUpdateResult> GetIncrementalUpdateAsync(IIdentityToken token, DateTime LastSuccessfulDTinGMT, List<int> locationIDs)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // The timestamp is written as "yyyy-MM-dd HH:mm:ss". The IDs are joined with
                // commas and then encoded: [3, 8] becomes "3,8", sent as "3%2c8" because
                // HttpUtility.UrlEncode uses lowercase hex.
                HttpResponseMessage response = await client.GetAsync("GetIncrementalUpdate?LastSuccessfulDTinGMT=" + LastSuccessfulDTinGMT.ToString("yyyy-MM-dd HH:mm:ss") +
                    "&locationIDs=" + HttpUtility.UrlEncode(string.Join(",", locationIDs.ToArray())));

                #region Errors

                response.CustomEnsureSuccessStatusCode();

                #endregion

                return await response.Content.ReadAsAsync<IncrementalUpdateResult>();
            }
        }

        /// <summary>
        /// Delegates the GET and the body read to the base-class GetAsync helper, passing the
        /// URL-encoded packageID and the token.
        /// </summary>
        public async Task<List<PackageRecipientHistory>> GetPackageRecipientHistoryAsync(IIdentityToken token, string packageID)
        {
            return await GetAsync<List<PackageRecipientHistory>>("GetPackageRecipientHistory?packageID=" + HttpUtility.UrlEncode(packageID), token).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the filter through the base helper and returns its int result. It uses the same
        /// PackageFilters type as GetPackagesAsync.
        /// </summary>
        public async Task<int> GetPackageReportCountAsync(IIdentityToken token, PackageFilters filter)
        {
            return await PostAsJsonAsync<int, PackageFilters>("GetPackageReportCount", token, filter).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the package through the base helper's overload that returns no value.
        /// </summary>
        public async Task UpdatePackagePayloadsAsync(IIdentityToken token, Package package)
        {
            await PostAsJsonAsync("UpdatePackagePayloads", token, package).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a BidPackage and gets a BidPackage back through the base helper. The response type
        /// and request type are both BidPackage.
        /// </summary>
        public async Task<BidPackage> AddFilesToBidAsync(IIdentityToken token, BidPackage package)
        {
            return await PostAsJsonAsync<BidPackage, BidPackage>("AddFilesToBid", token, package);
        }

        /// <summary>
        /// The integer bidID goes straight into the query string.
        /// </summary>
        public async Task<BidPackage> GetBidPackageAsync(IIdentityToken token, int bidID)
        {
            return await GetAsync<BidPackage>("GetBidPackage?bidID=" + bidID, token);
        }

        /// <summary>
        /// Posts the bid package through the base helper and expects no result.
        /// </summary>
        public async Task ActivateUploadedBidFilesAsync(IIdentityToken token, BidPackage bidPackage)
        {
            await PostAsJsonAsync<BidPackage>("ActivateUploadedBidFiles", token, bidPackage);
        }
        /// <summary>
        /// Only transactionID is URL-encoded. The three integers are appended as plain numbers.
        /// </summary>
        public async Task<List<PackagePayload>> GetBidTransactionFilesAsync(IIdentityToken token, int bidID, string transactionID, int bidTransactionID, int bidTransType)
        {
            return await GetAsync<List<PackagePayload>>("GetBidTransactionFiles?bidID=" + bidID + "&transactionID=" + HttpUtility.UrlEncode(transactionID) + "&bidTransactionID=" + bidTransactionID + "&bidTransType=" + bidTransType, token);
        }

        /// <summary>
        /// Both values travel in the query string, and a null body is passed to the base helper's
        /// PostAsAsync.
        /// </summary>
        public async Task DownloadRFQAsync(IIdentityToken token, string transactionID, string fileGuids)
        {
            await PostAsAsync("DownloadRFQ?transactionID=" + HttpUtility.UrlEncode(transactionID) + "&fileGuids=" + HttpUtility.UrlEncode(fileGuids), token, null);
        }

        /// <summary>
        /// Unlike the other methods, this one passes no identity token to the base GetAsync helper.
        /// </summary>
        public async Task<Package> GetEMGPackageAsycn(string packageId, int regRequestID)
        {
            return await GetAsync<Package>("GetEMGPackage?packageId=" + HttpUtility.UrlEncode(packageId) + "&regRequestID=" + regRequestID);
        }

        /// <summary>
        /// Takes the same arguments as GetBidTransactionFilesAsync but in a different parameter
        /// order. Callers must match the order of bidTransType and bidTransactionID.
        /// </summary>
        public async Task<List<PackagePayload>> GetBidTransactionFilesToEditAsync(IIdentityToken token, int bidID, string transactionID, int bidTransType, int bidTransactionID)
        {
            return await GetAsync<List<PackagePayload>>("GetBidTransactionFilesToEdit?bidID=" + bidID + "&transactionID=" + HttpUtility.UrlEncode(transactionID) + "&bidTransType=" + bidTransType + "&bidTransactionID=" + bidTransactionID, token);
        }

        /// <summary>
        /// Group name and sort expression are URL-encoded. startRowIndex and maxRows page the
        /// result, which comes back as a ReportViewModel of UserGroup.
        /// </summary>
        public async Task<ReportViewModel<UserGroup>> SearchGroupContactsAsync(IIdentityToken token, string groupName, string sortExpression, int startRowIndex, int maxRows)
        {
            return await GetAsync<ReportViewModel<UserGroup>>("SearchGroupContacts?groupName=" + HttpUtility.UrlEncode(groupName) + "&sortExpression=" + HttpUtility.UrlEncode(sortExpression) + "&startRowIndex=" + startRowIndex + "&maxRows=" + maxRows, token);
        }

        /// <summary>
        /// Posts the group list through the base helper and expects no result.
        /// </summary>
        public async Task AddGroupsToContactListAsync(IIdentityToken token, List<UserGroup> groups)
        {
            await PostAsJsonAsync<List<UserGroup>>("AddGroupsToContactList", token, groups);
        }
    }
}
