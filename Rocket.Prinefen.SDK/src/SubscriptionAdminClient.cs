/*
 * Wraps the subscription part of the identity service's HTTP API as typed async calls covering
 * subscriptions, their products, features and attributes, and the companies, locations, users and
 * communities linked to them. Most methods open their own HttpClient from the base class with the
 * caller's identity token, send one GET or POST to a path relative to the '/api/subscription/' URL
 * set in the constructor, check the status, and deserialize the JSON body into API model types.
 * The only state the class keeps is that base URL, so its methods can be called in any order.
 * Several operations have two overloads: one takes string unique IDs and the other takes integer
 * IDs, and each sends differently named query parameters to the same endpoint.
 */
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Identity.Interfaces;
using Rocket.Prinefen.Configuration;
using Rocket.Prinefen.SDK.Common;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace Rocket.Prinefen.SDK
{
    /// <summary>
    /// Declares no fields of its own; the subscription API URL and, optionally, proxy settings are
    /// handed to the base class, which builds every client.
    /// </summary>
    public class SubscriptionAdminClient : AbstractApiClient
    {
        /// <summary>
        /// The URL is concatenated once, at construction. The trailing slash keeps 'subscription'
        /// when a relative path is resolved against it: '/api/subscription/' plus 'GetProduct/x'
        /// gives '/api/subscription/GetProduct/x', while without the slash the last segment would
        /// be replaced.
        /// </summary>
        public SubscriptionAdminClient()
            : base(string.Concat(IdentityConfig.Settings.IdentityAPIUrl, "/api/subscription/"))
        {
        }

        /// <summary>
        /// Same base URL as the parameterless constructor, with proxy settings also forwarded to
        /// the base class for the clients it creates.
        /// </summary>
        public SubscriptionAdminClient(ProxySettings proxySettings)
            : base(string.Concat(IdentityConfig.Settings.IdentityAPIUrl, "/api/subscription/"), proxySettings)
        {
        }

        public async Task<List<Feature>> GetMySubscriptionsAsync(IIdentityToken token)
        {
            // The client is created and disposed inside each call, so no connection object
            // outlives a single request.
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync("GetMySubscriptions").ConfigureAwait(false);

                // The SDK's own status check from Rocket.Prinefen.SDK.Common runs before the body
                // is read, so a failed response is never handed to the deserializer.
                response.CustomEnsureSuccessStatusCode();

                // The response body is read as a list of Feature models, not Subscription models.
                return await response.Content.ReadAsAsync<List<Feature>>().ConfigureAwait(false);
            }
        }

        public async Task<List<Subscription>> GetSubscriptionsOnCommunityAsync(IIdentityToken token, string communityUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // The community ID is the only parameter and goes into the query string exactly as
                // passed.
                HttpResponseMessage response = await client.GetAsync("GetSubscriptionsOnCommunity?communityUniqueID=" + communityUniqueID).ConfigureAwait(false);

                response.CustomEnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<Subscription>>().ConfigureAwait(false);
            }

        }
        public async Task<Subscription> GetSubscriptionForFeatureAsync(IIdentityToken token, string featureName)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // featureName is percent-encoded so that characters such as '&', '=' or spaces
                // stay inside the single parameter value instead of splitting the query.
                HttpResponseMessage response = await client.GetAsync("GetSubscriptionForFeature?featureName=" + Uri.EscapeDataString(featureName)).ConfigureAwait(false);

                response.CustomEnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<Subscription>();
            }

        }
        
        public async Task<List<Subscription>> GetAllSubscriptionsAsync(IIdentityToken token, Filter<Subscription> searchFilter)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                
                // The filter is serialized as the JSON request body, which is why this lookup uses
                // POST rather than a query string.
                HttpResponseMessage response = await client.PostAsJsonAsync("GetAllSubscriptions", searchFilter).ConfigureAwait(false);

                // EnsureSuccessStatusCode throws HttpRequestException for any non-2xx status.
                // Methods that call CustomEnsureSuccessStatusCode go through the SDK's own check
                // instead, so callers can see different failures depending on the method.
                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<Subscription>>().ConfigureAwait(false);
            }
        }

        public async Task<Subscription> GetSubscriptionAsync(IIdentityToken token, string subscriptionUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync("GetSubscription?subscriptionUniqueID=" + subscriptionUniqueID).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                // Deserializes a single Subscription; the local name is kept as it stands.
                var lstmembers = await response.Content.ReadAsAsync<Subscription>().ConfigureAwait(false);

                return lstmembers;
            }
        }

        public async Task AssignSubscriptionAsync(IIdentityToken token, string subscriptionUniqueId, string productUniqueId, string userUniqueId)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // new object() serializes to an empty JSON object, so every argument travels only
                // in the query string and the body carries nothing.
                HttpResponseMessage response = await client.PostAsJsonAsync("AssignSubscription?subscriptionUniqueId=" + subscriptionUniqueId + "&productUniqueId=" + productUniqueId + "&userUniqueId=" + userUniqueId, new object()).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();
            }
        }

        public async Task AssignSubscriptionAsync(IIdentityToken token, int subscriptionId, int productId, int userId)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Integer overload of the same endpoint: AssignSubscriptionAsync(token, 5, 7, 9)
                // requests 'AssignSubscription?subscriptionId=5&productId=7&userId=9'.
                HttpResponseMessage response = await client.PostAsJsonAsync("AssignSubscription?subscriptionId=" + subscriptionId.ToString() + "&productId=" + productId.ToString() + "&userId=" + userId.ToString(), new object()).ConfigureAwait(false);

                response.CustomEnsureSuccessStatusCode();
            }
        }
        public async Task UnAssignSubscriptionAsync(IIdentityToken token, string subscriptionUniqueId, string productUniqueId, string userUniqueId)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Mirrors the string-ID assign call with the same three query parameters and an
                // empty JSON body, but against the UnAssignSubscription endpoint.
                HttpResponseMessage response = await client.PostAsJsonAsync("UnAssignSubscription?subscriptionUniqueId=" + subscriptionUniqueId + "&productUniqueId=" + productUniqueId + "&userUniqueId=" + userUniqueId, new object()).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();
            }
        }

        public async Task UnAssignSubscriptionAsync(IIdentityToken token, int subscriptionId, int productId, int userId)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Integer overload; it uses the SDK status check, whereas the string overload
                // above uses EnsureSuccessStatusCode.
                HttpResponseMessage response = await client.PostAsJsonAsync("UnAssignSubscription?subscriptionId=" + subscriptionId.ToString() + "&productId=" + productId.ToString() + "&userId=" + userId.ToString(), new object()).ConfigureAwait(false);

                response.CustomEnsureSuccessStatusCode();
            }
        }
        public async Task<List<Company>> GetCompaniesForSubscriptionAsync(IIdentityToken token, string subscriptionUniqueId, string productUniqueId, bool unAssignedCompanies)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // bool.ToString() yields 'True' or 'False', so passing true produces
                // '&unAssignedCompanies=True'.
                var uri = "GetCompaniesForSubscription?subscriptionUniqueId=" + subscriptionUniqueId + "&productUniqueId=" + productUniqueId + "&unAssignedCompanies=" + unAssignedCompanies.ToString();

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<Company>>().ConfigureAwait(false);
            }
        }
        public async Task<List<Location>> GetLocationsForSubscriptionAsync(IIdentityToken token, string subscriptionUniqueId, string productUniqueId, string companyUniqueID, bool unAssignedLocations)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // The company ID narrows the listing below the subscription and product level; the
                // flag chooses between assigned and unassigned locations in the same way as the
                // company call.
                var uri = "GetLocationsForSubscription?subscriptionUniqueId=" + subscriptionUniqueId + "&productUniqueId=" + productUniqueId + "&companyUniqueID=" + companyUniqueID + "&unAssignedLocations=" + unAssignedLocations.ToString();

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<Location>>().ConfigureAwait(false);
            }
        }
        public async Task<List<User>> GetUsersForSubscriptionAsync(IIdentityToken token, string subscriptionUniqueId, string productUniqueId, string companyUniqueID, string locationUniqueID, bool unAssignedUsers)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // String concatenation treats a null ID as empty, so a null locationUniqueID sends
                // 'locationUniqueID=' with no value rather than failing on the client side.
                var uri = "GetUsersForSubscription?subscriptionUniqueId=" + subscriptionUniqueId + "&productUniqueId=" + productUniqueId + "&companyUniqueID=" + companyUniqueID + "&locationUniqueID=" + locationUniqueID + "&unAssignedUsers=" + unAssignedUsers.ToString();

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
            }
        }
        public async Task<List<User>> GetUsersForSubscriptionAsync(IIdentityToken token, int subscriptionId, int productId, int companyID, int locationID, bool unAssignedUsers)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // For example, IDs 1, 2, 3, 4 and false give
                // 'GetUsersForSubscription?subscriptionId=1&productId=2&companyID=3&locationID=4&unAssignedUsers=False'.
                var uri = "GetUsersForSubscription?subscriptionId=" + subscriptionId.ToString() + "&productId=" + productId.ToString() + "&companyID=" + companyID.ToString() + "&locationID=" + locationID.ToString() + "&unAssignedUsers=" + unAssignedUsers.ToString();

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<User>>().ConfigureAwait(false);
            }
        }
        public async Task<int> GetAssignedUserCountOfSubscriptionAsync(IIdentityToken token, string SubscriptionUniqueID, string productUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                HttpResponseMessage response = await client.GetAsync("GetAssignedUserCountOfSubscription?subscriptionUniqueID=" + SubscriptionUniqueID + "&productUniqueID=" + productUniqueID).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                // The body is parsed as a bare JSON integer, not as an object wrapping the count.
                int ret = await response.Content.ReadAsAsync<int>().ConfigureAwait(false);

                return ret;
            }
        }
        public async Task<Company> GetCompanyOfSubscriptionAsync(IIdentityToken token, string subscriptionUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // The subscription ID is the only parameter; the service returns a single Company,
                // not a list.
                var uri = "GetCompanyOfSubscription?subscriptionUniqueID=" + subscriptionUniqueID;

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<Company>().ConfigureAwait(false);
            }
        }
        
        public async Task<Community> GetCommunityOfSubscriptionAsync(IIdentityToken token, string subscriptionUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Same pattern as the company lookup, but it deserializes a single Community
                // model.
                var uri = "GetCommunityOfSubscription?subscriptionUniqueID=" + subscriptionUniqueID;

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<Community>().ConfigureAwait(false);
            }
        }

        public async Task<List<Product>> GetProductsOfSubscriptionAsync(IIdentityToken token, string subscriptionUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Returns every product attached to the subscription; the product unique IDs from
                // this list are the ones the product lookups below expect.
                var uri = "GetProductsOfSubscription?subscriptionUniqueID=" + subscriptionUniqueID;

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<Product>>().ConfigureAwait(false);
            }
        }

        public async Task<Community> GetCommunityOfProductAsync(IIdentityToken token, string productUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Looks up a community from a product ID rather than a subscription ID.
                var uri = "GetCommunityOfProduct?productUniqueID=" + productUniqueID;

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<Community>().ConfigureAwait(false);
            }
        }

        public async Task<List<ProductAttribute>> GetAttributesOfProductAsync(IIdentityToken token, string productUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Reads the product's attribute list as ProductAttribute models.
                var uri = "GetAttributesOfProduct?productUniqueID=" + productUniqueID;

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<ProductAttribute>>().ConfigureAwait(false);
            }
        }

        public async Task<List<Feature>> GetFeaturesOfProductAsync(IIdentityToken token, string productUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Same product-level pattern, returning the product's features as Feature models.
                var uri = "GetFeaturesOfProduct?productUniqueID=" + productUniqueID;

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<List<Feature>>().ConfigureAwait(false);
            }
        }

        public async Task<Product> GetProductAsync(IIdentityToken token, string productUniqueID)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // The ID goes into the path rather than the query string: ID 'abc' requests
                // 'GetProduct/abc'.
                var uri = "GetProduct/" + productUniqueID;

                HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsAsync<Product>().ConfigureAwait(false);
            }
        }
        public async Task<bool> HasTRUExchangeSubscriptionAsync(IIdentityToken token, string userUniqueID, string communityUniqueID)
        {
            // Delegates to the base class's GetAsync helper, which takes the path before the
            // token, instead of building and disposing a client here.
            return await GetAsync<bool>("HasTRUExchangeSubscription?userUniqueID=" + userUniqueID + "&communityUniqueID=" + communityUniqueID, token);
        }
        public async Task<bool> HasTRUExchangeSubscriptionAsync(IIdentityToken token, int userID, int communityID)
        {
            // Integer overload; IDs 4 and 8 produce
            // 'HasTRUExchangeSubscription?userID=4&communityID=8'.
            return await GetAsync<bool>("HasTRUExchangeSubscription?userID=" + userID.ToString() + "&communityID=" + communityID.ToString(), token);
        }
        public async Task NotifyReceiverAboutNoSubscriptionAsync(IIdentityToken token, string senderUniqueID, string receiverUniqueID, string communityUniqueID, bool isJobCancelled = false)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // With the optional flag left at its default, the query ends in
                // '&isJobCancelled=False'. The body is an empty JSON object, so all four values
                // are sent as query parameters.
                HttpResponseMessage response = await client.PostAsJsonAsync("NotifyReceiverAboutNoSubscription?senderUniqueID=" + senderUniqueID + "&receiverUniqueID=" + receiverUniqueID + "&communityUniqueID=" + communityUniqueID + "&isJobCancelled=" + isJobCancelled.ToString(), new object()).ConfigureAwait(false);

                response.CustomEnsureSuccessStatusCode();
            }
        }

        public async Task NotifyReceiverAboutNoSubscriptionAsync(IIdentityToken token, int senderID, int receiverID, int communityID, bool isJobCancelled = false)
        {
            using (HttpClient client = base.GetHttpClient(token))
            {
                // Integer overload of the same notification, sending senderID, receiverID and
                // communityID; the flag is formatted the same way as in the string overload.
                HttpResponseMessage response = await client.PostAsJsonAsync("NotifyReceiverAboutNoSubscription?senderID=" + senderID.ToString() + "&receiverID=" + receiverID.ToString() + "&communityID=" + communityID.ToString() + "&isJobCancelled=" + isJobCancelled.ToString(), new object()).ConfigureAwait(false);

                response.CustomEnsureSuccessStatusCode();
            }
        }
    }
}
