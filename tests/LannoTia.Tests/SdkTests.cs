/*
 * Tests of the SDK clients against the test server: token refresh and whois, the service key pair
 * and API version, transactions created, updated, sent, downloaded and listed by role, a read by
 * an unregistered recipient, and profile, community, company, subscription, user, department and
 * location queries. The constructor starts the server for every test instance, since xUnit builds
 * one per test. Each client is a fresh object and each call carries the token of the user signed
 * in for it, so the answers depend on which user asks. NewTransaction builds every package in the
 * same community with the given recipients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Exceptions;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Package;
using Rocket.Prinefen.Common.Utilities;
using Rocket.Prinefen.SDK;
using SollaNo.Crypto;
using Xunit;

namespace LannoTia.Tests
{
    public class SdkTests
    {
        public SdkTests() => TestServer.Start();

        private static Package NewTransaction(params Recipient[] recipients)
        {
            var package = new Package { CommunityUniqueID = "c-open", Comments = "test" };
            package.Recipients.AddRange(recipients);
            return package;
        }

        [Fact]
        public async Task IdentityRefreshesTheTokenAndAnswersWhoisKeysAndVersion()
        {
            var client = new IdentityClient();
            // A known refresh token gives a JWT whose expiry is in the future.
            var token = await client.RefreshJwtAsync("alice-refresh");
            Assert.True(CommonMethods.ReadJWT(token.JWT).ValidTo > DateTime.UtcNow);

            // The same token serves as both the caller and the one asked about, so whois names the
            // signed-in user.
            var user = await client.WhoisAsync(token, token);
            Assert.Equal("alice", user.Username);

            var adhoc = await client.GetAdhocServiceKeyPairAsync();
            var crypto = ELSANIACryptoFactory.CreateELSANIACrypto();
            var pair = crypto.DecodeRSAPublicKey(adhoc.PublicKey.KeyString);
            // The private key is decoded with the passphrase the service sends alongside it, then
            // joined to the pair decoded from the public key.
            pair.PrivateKey = crypto.DecodeRSAPrivateKey(adhoc.PrivateKey.KeyString, adhoc.PrivateKey.KeyPassphrase).PrivateKey;
            Assert.True(crypto.ValidateELSANIAKeyPair(pair));

            var version = await client.GetAPIVersionAsync();
            Assert.True(version.Major > 0);

            // An unknown refresh token must fail as a ServiceException carrying status 400.
            var refused = await Assert.ThrowsAsync<ServiceException>(() => client.RefreshJwtAsync("nobody-refresh"));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        }

        [Fact]
        public void ServicesOfOneNameAreOneAndOneEnrolledTokenEnablesMFA()
        {
            // Two entries that share a name but differ in the second argument collapse into one,
            // so equality here ignores that argument.
            Assert.Single(new HashSet<ServiceInfos> { new ServiceInfos("identity", 0, 1), new ServiceInfos("identity", 5, 1) });
            // One enrolled token is enough for MFA to count as enabled.
            Assert.True(new User { EnrolledMFATokens = { new UserMFAToken() } }.IsMFAEnabled());
        }

        [Fact]
        public async Task ATransactionIsCreatedSentDownloadedAndListedByRole()
        {
            var alice = TestServer.SignIn("alice");
            var bob = TestServer.SignIn("bob");
            var share = new TRUShareClient();
            var created = await share.CreatePackageAsync(alice, NewTransaction(new Recipient { UserUniqueID = "u-bob" }));
            Assert.False(string.IsNullOrEmpty(created.PackageID));

            var received = await share.GetPackageAsync(bob, created.PackageID);
            // The recipient reads the package by its id and sees the same reference number the
            // sender got.
            Assert.Equal(created.TransactionRefNumber, received.TransactionRefNumber);
            // The package appears in the sender's SENT list and, below, in the recipient's
            // RECEIVED list.
            Assert.Contains((await share.GetPackagesAsync(alice, new PackageFilters(), PackageTypes.SENT)), p => p.PackageID == created.PackageID);
            Assert.Contains((await share.GetPackagesAsync(bob, new PackageFilters(), PackageTypes.RECEIVED)), p => p.PackageID == created.PackageID);

            created.Payloads.Add(new PackagePayload { FileName = "drawing.dwg", FileSize = 12 });
            // The payload added on the sender's side must then be visible when the recipient reads
            // the package.
            await share.UpdatePackagePayloadsAsync(alice, created);
            Assert.Equal("drawing.dwg", (await share.GetPackageAsync(bob, created.PackageID)).Payloads.Single().FileName);

            await share.ActionPackageAsync(alice, new PackageActionsDetail { PackageID = created.PackageID, Action = ShareActions.Send });
            await share.ActionPackageAsync(bob, new PackageActionsDetail { PackageID = created.PackageID, Action = ShareActions.Download });
            // After a send and a download, the sender's history has exactly one entry, for the one
            // recipient.
            var history = await share.GetPackageRecipientHistoryAsync(alice, created.PackageID);
            Assert.Equal(received.Recipients.Single().RecipientID, history.Single().RecipientID);
        }

        [Fact]
        public async Task AnUnregisteredRecipientReadsItsTransactionByItsRegistrationRequest()
        {
            var share = new TRUShareClient();
            var created = await share.CreatePackageAsync(TestServer.SignIn("alice"),
                NewTransaction(new Recipient { Email = "guest@example.test", RegistrationRequestID = 9001, RecipientTypeID = (int)RecipientTypes.UnRegisteredUser }));
            // No token here: the package is found by its id together with the registration request
            // id given to the recipient.
            var package = await share.GetEMGPackageAsycn(created.PackageID, 9001);
            Assert.Equal(created.TransactionRefNumber, package.TransactionRefNumber);
        }

        [Fact]
        public async Task ProfileAndDirectoryCallsAnswerForTheCaller()
        {
            var bob = TestServer.SignIn("bob");
            var profile = await new UserProfileClient().GetMyProfileAsync(bob);
            Assert.Equal("Baker Castings", profile.CompanyName);

            var profiles = new UserProfileClient();
            await profiles.SaveAdditionalEmailsAsync(bob, new List<string> { "bob@home.test" });
            Assert.Equal(new[] { "bob@home.test" }, (await profiles.GetAdditionalEmailsAsync(bob)).EmailsList);

            var communities = await new CommunityAdminClient().GetMyTRUexchangeCommunitiesAsync(TestServer.SignIn("carol"));
            Assert.Equal(new[] { "c-eng" }, communities.Select(c => c.CommunityUniqueID));
            Assert.Equal("Supplier Portal", (await new CommunityAdminClient().GetCommunityByIDAsync(bob, 12)).Name);

            var companies = new List<Company>();
            var filter = new Filter<Company> { MaxRecords = 1, SearchFilter = new Company() };
            // Each pass asks for one record and moves the start on by one; the loop ends at the
            // first empty page, so two companies give two pages of one and then an empty page.
            for (List<Company> page; (page = await new CompanyAdminClient().GetCompaniesAsync(bob, filter)).Count != 0; filter.StartRecord += 1)
                companies.AddRange(page);
            Assert.Equal(2, companies.Count);

            Assert.Equal("TRUexchange", (await new SubscriptionAdminClient().GetMySubscriptionsAsync(bob)).Single().Name);
            Assert.Equal("bob", (await new UserAdminClient().GetUserAsync(bob, 2)).Username);
            Assert.Contains(await new UserAdminClient().GetUserRolesAsync(TestServer.SignIn("alice"), "u-alice"), r => r.RoleName == "CompanyAdministrator");
            Assert.Equal(2, (await new DepartmentAdminClient().GetDepartmentsAsync(bob, new Filter<Department>())).Count);
            Assert.Equal("lo-stuttgart", (await new LocationAdminClient().GetMyLocationAsync(bob)).LocationUniqueID);
        }
    }
}
