/*
 * Tests of a user's key lifecycle against the test server through IdentityClient: creating keys
 * writes a private key file under the user profile and puts a public key in the profile, and the
 * two must validate as a pair. A backup survives the key file's deletion and restores it, but is
 * refused once new keys have replaced the pair, and a missing backup path is refused too. The
 * tests write the same key file and server-side keys, so they share a collection and xUnit runs
 * them one at a time.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.SDK;
using SollaNo.Crypto;
using Xunit;

namespace LannoTia.Tests
{
    /// <summary>The user's keys through IdentityClient and the key store the configuration names, as WebRequestUtils and PRINEFENManager call them.</summary>
    [Collection(UserKeys.Collection)]
    public class KeyStoreTests
    {
        private readonly IdentityClient identity = new IdentityClient();
        private readonly IMFXCrypto crypto = ELSANIACryptoFactory.CreateELSANIACrypto();

        [Fact]
        public async Task CreatedKeysAreKeptInTheKeyFileAndOnTheServerAndMatch()
        {
            var token = TestServer.SignIn("carol");
            await UserKeys.CreateAsync(token, "carol");
            // The key file is named from the username: NgpPrivate, then the username, then .key,
            // in the NGPKeys folder of the user profile.
            Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "NGPKeys", "NgpPrivatecarol.key")));

            var privateKey = await identity.GetPrivateKeyAsync(token, new KeyData { KeyType = KeyType.User, Username = "carol" });
            var profile = await new UserProfileClient().GetMyProfileAsync(token);
            // The private key from the store and the public key from the profile must form one
            // pair under the stored passphrase.
            Assert.True(crypto.ValidateELSANIAKeyPair(privateKey.KeyBytes, profile.PublicKey, privateKey.KeyPassphrase));
            // The passphrase field read from the public key carries the username.
            Assert.Equal("carol", crypto.DecodeRSAPublicKey(profile.PublicKey).Passphrase);
            // An unknown user gives null, not an exception.
            Assert.Null(await identity.GetPublicKeyAsync(token, new KeyData { KeyType = KeyType.User, UserUniqueID = "u-nobody" }));
        }

        [Fact]
        public async Task ABackedUpKeyIsRestoredAndABackupOfAnotherPairRefused()
        {
            var token = TestServer.SignIn("carol");
            await UserKeys.CreateAsync(token, "carol");
            string backup = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bak");
            await identity.CreatePrivateKeyBackupAsync(token, backup);
            // The upper-cased username, which the key file format puts in front of the key, must
            // not appear as readable text in the backup.
            Assert.DoesNotContain("CAROL", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(backup)));
            string keyFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "NGPKeys", "NgpPrivatecarol.key");
            File.Delete(keyFile);
            // With the file gone, the store has no private key for the user and answers null.
            Assert.Null(await identity.GetPrivateKeyAsync(token, new KeyData { KeyType = KeyType.User, Username = "carol" }));

            await identity.RestorePrivateKeyAsync(token, backup);
            var profile = await new UserProfileClient().GetMyProfileAsync(token);
            // The restored file validates against the profile's public key with the username as
            // passphrase.
            Assert.True(crypto.ValidateELSANIAKeyPair(File.ReadAllBytes(keyFile), profile.PublicKey, "carol"));

            // New keys replace the pair on the server, so the earlier backup no longer matches and
            // must be refused.
            await UserKeys.CreateAsync(token, "carol");
            var refused = await Assert.ThrowsAsync<ArgumentException>(() => identity.RestorePrivateKeyAsync(token, backup));
            Assert.Contains("Invalid Key Pair", refused.Message);
            await Assert.ThrowsAsync<ArgumentException>(() => identity.RestorePrivateKeyAsync(token, backup + ".missing"));
        }
    }

    /// <summary>Tests that create a user's keys share the key files and the server's public keys: they run one at a time.</summary>
    [CollectionDefinition(Collection)]
    public class UserKeys
    {
        /// <summary>
        /// The same constant names the collection here and in the attribute on the test class,
        /// which is what groups them.
        /// </summary>
        public const string Collection = "user keys";

        /// <summary>As WebRequestUtils.createUserKeys does.</summary>
        public static Task CreateAsync(IdentityToken token, string username) =>
            new IdentityClient().CreateKeyAsync(token, new KeyData { KeyType = KeyType.User, Username = username });
    }
}
