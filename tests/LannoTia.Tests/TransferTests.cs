/*
 * Runs ELSANIAClient end to end against the server that TestServer.SignIn starts. In each test
 * alice creates a package through TRUShareClient and the test turns temp files into uploads. Bob
 * then downloads and restores them, and the test compares the result byte for byte with the
 * source. Every recorder made by Progress() appends to one reports list per test instance, so the
 * asserts can look at progress from all steps of a test at once. Each test works in its own temp
 * folder, which Dispose deletes with everything under it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Package;
using Rocket.Prinefen.ELSANIA.Types.Models;
using Rocket.Prinefen.SDK;
using Rocket.PRINEFEN.ELSANIA;
using SollaNo.Client;
using SollaNo.Crypto;
using Xunit;

namespace LannoTia.Tests
{
    /// <summary>Files through ELSANIAClient as WebRequestUtils.sendPackage and downloadFiles call it.</summary>
    [Collection(UserKeys.Collection)]
    public class TransferTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh folder and a fresh
        /// reports list.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("transfer").FullName;
        /// <summary>
        /// SignIn calls TestServer.Start first, so the server is up before any test code runs; the
        /// user name also forms the refresh token the token comes from.
        /// </summary>
        private readonly IdentityToken alice = TestServer.SignIn("alice");
        private readonly IdentityToken bob = TestServer.SignIn("bob");
        private readonly TRUShareClient share = new TRUShareClient();
        /// <summary>
        /// Progress can be reported off the test's thread, so adds go through the lock in
        /// Progress(); asserts read the list only after the awaited calls return.
        /// </summary>
        private readonly List<ProgressInfo> reports = new List<ProgressInfo>();

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Each call gives a new recorder, but all of them feed the same reports list, so one Clear
        /// resets what every later recorder has added.
        /// </summary>
        private Progress<ProgressInfo> Progress() => new Recorder<ProgressInfo>(r => { lock (reports) reports.Add(r); });

        private FileInfo NewFile(string name, int size)
        {
            var bytes = new byte[size];
            // Seeding with the size makes the content repeatable: two files of the same size get
            // the same bytes.
            new Random(size).NextBytes(bytes);
            string path = Path.Combine(dir, "source", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return new FileInfo(path);
        }

        /// <summary>
        /// Directory.CreateDirectory returns the existing folder when it is already there, which is
        /// why a test can ask for "out" twice.
        /// </summary>
        private string Folder(string name) => Directory.CreateDirectory(Path.Combine(dir, name)).FullName;

        /// <summary>
        /// The package always lists u-bob as recipient, so bob may download what alice uploads; the
        /// returned package carries the server-given PackageID.
        /// </summary>
        private async Task<Package> NewTransaction(string community = "c-open")
        {
            var package = new Package { CommunityUniqueID = community };
            package.Recipients.Add(new Recipient { UserUniqueID = "u-bob" });
            return await share.CreatePackageAsync(alice, package);
        }

        /// <summary>As PRINEFENManager.getPrivateKey and the profile give a user's keys to WebRequestUtils.</summary>
        private async Task<KeyData> UserKeyData(IdentityToken token, string username)
        {
            // The profile supplies the user id and public key, and the private key is fetched by
            // user name. Both halves carry the user name as passphrase, the same string the tests
            // pass to UserKeys.CreateAsync.
            var profile = await new UserProfileClient().GetMyProfileAsync(token);
            return new KeyData
            {
                KeyType = KeyType.User,
                UserUniqueID = profile.UserUniqueID,
                PrivateKey = await new IdentityClient().GetPrivateKeyAsync(token, new KeyData { KeyType = KeyType.User, Username = username }),
                PublicKey = new EncryptionKey { KeyString = profile.PublicKey, KeyPassphrase = username }
            };
        }

        /// <summary>
        /// Keys the caller already holds, with no KeyType or user id; one passphrase serves both
        /// halves.
        /// </summary>
        private static KeyData HeldKeyData(string publicKey, string privateKey, string passphrase) => new KeyData
        {
            PublicKey = new EncryptionKey { KeyString = publicKey, KeyPassphrase = passphrase },
            PrivateKey = new EncryptionKey { KeyString = privateKey, KeyPassphrase = passphrase }
        };

        [Fact]
        public async Task AFileIsCompressedUploadedDownloadedAndDecompressedAndADownloadResumes()
        {
            var client = new ELSANIAClient("HTTPS");
            var package = await NewTransaction();
            var file = NewFile("report.txt", 5_000_000);
            string outbox = Folder("outbox");
            // Compression writes into outbox under the source's name, so the upload below sends
            // the compressed copy, not the original.
            await client.CompressFilesAsync(alice, new List<FileInfo> { file }, outbox, Progress(), CancellationToken.None);
            await client.UploadAsync(alice, new List<FileInfo> { new FileInfo(Path.Combine(outbox, file.Name)) }, package.PackageID, Progress(), CancellationToken.None);
            Assert.Contains(reports, r => r.Action == Actions.Compressing && r.Protocol == "HTTPS");
            Assert.Contains(reports, r => r.Action == Actions.UploadCompleted);

            string temp = Folder("temp"), inbox = Folder("inbox");
            await client.DownloadFilesAsync(bob, package.PackageID, new List<string> { file.Name }, 0, temp, Progress(), true, CancellationToken.None, true);
            // The compressed bytes are kept to seed the partial download further on.
            byte[] compressed = File.ReadAllBytes(Path.Combine(temp, file.Name));
            await client.DecompressFilesAsync(bob, new List<string> { Path.Combine(temp, file.Name) }, inbox, Progress(), CancellationToken.None, false);
            Assert.Equal(File.ReadAllBytes(file.FullName), File.ReadAllBytes(Path.Combine(inbox, file.Name)));

            string partial = Folder("partial");
            // Half the compressed file, by integer division, is written where the next download
            // will land. For example, 2,000,001 bytes would leave 1,000,000.
            File.WriteAllBytes(Path.Combine(partial, file.Name), compressed.Take(compressed.Length / 2).ToArray());
            reports.Clear();
            await client.DownloadFilesAsync(bob, package.PackageID, new List<string> { file.Name }, 0, partial, Progress(), true, CancellationToken.None, true);
            Assert.Equal(compressed, File.ReadAllBytes(Path.Combine(partial, file.Name)));
            // A first Downloading report already past the half shows the download carried on from
            // the bytes on disk instead of starting at zero.
            Assert.True(reports.First(r => r.Action == Actions.Downloading).BytesExchanged > compressed.Length / 2);
        }

        [Fact]
        public async Task EachEncryptionFlowReachesItsRecipient()
        {
            var client = new ELSANIAClient("HTTPS");
            await UserKeys.CreateAsync(alice, "alice");
            await UserKeys.CreateAsync(bob, "bob");
            var bobPublic = await new IdentityClient().GetPublicKeyAsync(alice, new KeyData { KeyType = KeyType.User, UserUniqueID = "u-bob" });
            var supply = await NewTransaction("c-supply");
            // For the community flow the passphrase is the community code of the c-supply package.
            var community = HeldKeyData(supply.CommunityPublicKey, supply.CommunityPrivateKey, supply.CommunityCode);

            // SERVER encrypts with alice's user keys for bob's public key, and bob decrypts with
            // his own. SHAREPOINT uses the community keys on both sides, with the recipient named
            // by the community code.
            var flows = new (string name, KeyData sender, string recipient, string recipientKey, Func<Task<KeyData>> recipientKeys)[]
            {
                ("SERVER", await UserKeyData(alice, "alice"), "bob", bobPublic.KeyString, () => UserKeyData(bob, "bob")),
                ("SHAREPOINT", community, supply.CommunityCode, supply.CommunityPublicKey, () => Task.FromResult(community)),
            };
            foreach (var flow in flows)
            {
                // Every flow gets its own package and its own folders, named after the flow, so
                // the two runs don't overwrite each other.
                var package = await NewTransaction();
                var file = NewFile(flow.name + ".bin", 300_000);
                string outbox = Folder(flow.name + "-outbox"), temp = Folder(flow.name + "-temp"), inbox = Folder(flow.name + "-inbox");
                await client.EncryptFilesAsync(alice, flow.sender, new List<FileInfo> { file }, new Dictionary<string, string> { [flow.recipient] = flow.recipientKey },
                    outbox, Progress(), CancellationToken.None);
                await client.UploadAsync(alice, new List<FileInfo> { new FileInfo(Path.Combine(outbox, file.Name)) }, package.PackageID, Progress(), CancellationToken.None);

                await client.DownloadFilesAsync(bob, package.PackageID, new List<string> { file.Name }, 0, temp, Progress(), true, CancellationToken.None, true);
                await client.DecryptFilesAsync(bob, await flow.recipientKeys(), new List<string> { Path.Combine(temp, file.Name) }, inbox, Progress(), CancellationToken.None, false);
                Assert.Equal(File.ReadAllBytes(file.FullName), File.ReadAllBytes(Path.Combine(inbox, file.Name)));
            }
            // These asserts check the reports gathered over both flows together.
            Assert.Contains(reports, r => r.Action == Actions.EncryptionCompleted);
            Assert.Contains(reports, r => r.Action == Actions.DecryptionCompleted);
        }

        [Fact]
        public async Task KeyProblemsAreTheErrorsTransferManagerResolves()
        {
            var client = new ELSANIAClient("HTTPS");
            await UserKeys.CreateAsync(bob, "bob");
            var keys = await UserKeyData(bob, "bob");
            Assert.True(await client.IsKeyPairValidAsync(bob, keys));

            // A fresh RSA pair, encoded as a private key with passphrase "bob", does not match
            // bob's stored public key.
            var other = ELSANIACryptoFactory.CreateELSANIACrypto().CreateRSAKeys();
            other.Passphrase = "bob";
            other.KeyOptions = new KeyOptions { KeyVersion = 1 };
            var mismatched = new KeyData { PublicKey = keys.PublicKey, PrivateKey = new EncryptionKey { KeyString = ((DefaultELSANIACrypto)ELSANIACryptoFactory.CreateELSANIACrypto()).EncodeRSAPrivateKeyToString(other), KeyPassphrase = "bob" } };
            Assert.False(await client.IsKeyPairValidAsync(bob, mismatched));
            // The input is 10 random bytes; the asserts look only at the error code each key set
            // raises.
            string encrypted = NewFile("any.bin", 10).FullName;
            var error = await Assert.ThrowsAsync<DataExchangeException>(() =>
                client.DecryptFilesAsync(bob, mismatched, new List<string> { encrypted }, Folder("out"), null, CancellationToken.None, false));
            Assert.Equal(ErrorMessages.INVALID_KEY_PAIR, error.ErrorCode);

            // A private key with a passphrase but no key string raises code 1012, not
            // INVALID_KEY_PAIR.
            var noKeyFile = new KeyData { PublicKey = keys.PublicKey, PrivateKey = new EncryptionKey { KeyPassphrase = "bob" } };
            Assert.Equal(1012, (await Assert.ThrowsAsync<DataExchangeException>(() =>
                client.DecryptFilesAsync(bob, noKeyFile, new List<string> { encrypted }, Folder("out"), null, CancellationToken.None, false))).ErrorCode);
        }

        [Fact]
        public async Task BidFilesTravelByTheirFileGuid()
        {
            var client = new ELSANIAClient("HTTPS");
            var bid = await share.GetBidPackageAsync(alice, 501);
            var file = NewFile("quote.pdf", 70_000);
            bid.Payloads.Add(new PackagePayload { FileName = file.Name, FileSize = 68 });
            // The server gives each payload a FileGuid, and the upload below is keyed by that guid
            // rather than by file name.
            bid = await share.AddFilesToBidAsync(alice, bid);
            string guid = bid.Payloads.Single().FileGuid;
            await client.UploadAsync(alice, new Dictionary<string, FileInfo> { [guid] = file }, bid.PackageID, Progress(), CancellationToken.None);
            await share.ActivateUploadedBidFilesAsync(alice, bid);

            var payload = (await share.GetBidTransactionFilesAsync(bob, 501, bid.PackageID, 601, 1)).Single(p => p.FileGuid == guid);
            string inbox = Folder("bid");
            // The dictionary maps the guid to the file name, and the file lands in inbox under
            // that name, as the byte comparison below shows.
            await client.DownloadFilesAsync(bob, bid.PackageID, new Dictionary<string, string> { [payload.FileGuid] = payload.FileName }, 0, inbox, Progress(), true, CancellationToken.None, true);
            Assert.Equal(File.ReadAllBytes(file.FullName), File.ReadAllBytes(Path.Combine(inbox, file.Name)));
            // This passes only if the call does not throw; nothing is asserted on its result.
            await share.DownloadRFQAsync(bob, bid.PackageID, guid);
        }

        [Theory]
        [InlineData("UDT")]
        [InlineData("TCP")]
        public async Task TheNativeClientsMoveFilesWithTheServiceUsersKeyPair(string protocol)
        {
            // With these protocols the file is neither compressed nor encrypted, so the download
            // must equal the source exactly.
            var client = new ELSANIAClient(protocol);
            var package = await NewTransaction();
            var file = NewFile(protocol + ".bin", 200_000);
            await client.UploadAsync(alice, new List<FileInfo> { file }, package.PackageID, Progress(), CancellationToken.None);
            string inbox = Folder(protocol);
            await client.DownloadFilesAsync(bob, package.PackageID, new List<string> { file.Name }, 0, inbox, Progress(), true, CancellationToken.None, true);
            Assert.Equal(File.ReadAllBytes(file.FullName), File.ReadAllBytes(Path.Combine(inbox, file.Name)));
            // One Uploading report must count the whole file, 200,000 bytes, under the protocol
            // being tested.
            Assert.Contains(reports, r => r.Action == Actions.Uploading && r.Protocol == protocol && r.BytesExchanged == file.Length);

            var missing = await Assert.ThrowsAsync<DataExchangeException>(() =>
                client.DownloadFilesAsync(bob, package.PackageID, new List<string> { "missing.bin" }, 0, inbox, null, true, CancellationToken.None, true));
            // The transfer result code for a missing file comes back cast to int as the
            // exception's ErrorCode.
            Assert.Equal((int)TransferResult.E_FILE_NOT_EXIST, missing.ErrorCode);
        }

        [Fact]
        public void ALargeFileIsCutIntoAtMostTenThousandChunks()
        {
            // 10,000 × 5 MiB + 1 = 52,428,800,001 bytes; at 5 MiB per chunk that would take 10,001
            // chunks, so the chunk size has to grow.
            long size = 10_000L * 5 * 1024 * 1024 + 1;
            long chunk = ELSANIAClientUtil.GetChunkSizeForTransfer(size);
            // (size + chunk - 1) / chunk is the count rounded up, so a partial last chunk is
            // counted too.
            Assert.InRange((size + chunk - 1) / chunk, 1, 10_000);
        }

        [Fact]
        public async Task AnInterruptedUploadOfANameThatNeedsEncodingResumesWhereItStopped()
        {
            var client = new ELSANIAClient("HTTPS");
            var package = await NewTransaction();
            // The name holds an ampersand and a space.
            var files = new List<FileInfo> { NewFile("R&D Messplan.bin", 7_000_000) };
            // 3 MiB is 3,145,728 bytes, less than half of the 7,000,000-byte file.
            const long chunk = 3 * 1024 * 1024;
            using var interrupt = new CancellationTokenSource();
            // This recorder does not feed reports; it cancels as soon as any report reaches 3 MiB.
            var interrupting = new Recorder<ProgressInfo>(r => { if (r.BytesExchanged >= chunk) interrupt.Cancel(); });
            // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => client.UploadAsync(alice, files, package.PackageID, interrupting, interrupt.Token));

            await client.UploadAsync(alice, files, package.PackageID, Progress(), CancellationToken.None);
            // The second upload's first report already beyond 3 MiB shows it went on from where
            // the interrupted upload stopped.
            Assert.True(reports.First(r => r.Action == Actions.Uploading).BytesExchanged > chunk);
            string inbox = Folder("inbox");
            await client.DownloadFilesAsync(bob, package.PackageID, new List<string> { files[0].Name }, 0, inbox, null, true, CancellationToken.None, true);
            Assert.Equal(File.ReadAllBytes(files[0].FullName), File.ReadAllBytes(Path.Combine(inbox, files[0].Name)));
        }

        [Fact]
        public async Task AutoPassesOverProtocolsThatCannotBeMadeOrDoNotAnswer()
        {
            var client = new ELSANIAClient("Auto");
            var package = await NewTransaction();
            var file = NewFile("auto.bin", 1000);
            await client.UploadAsync(alice, new List<FileInfo> { file }, package.PackageID, Progress(), CancellationToken.None);
            // Auto must report a change past the unreachable TCP and then to UDT.
            Assert.Contains(reports, r => r.Action == Actions.ChangingProtocol && r.Protocol == "TCP-Offline");
            Assert.Contains(reports, r => r.Action == Actions.ChangingProtocol && r.Protocol == "UDT");
            // The last report of the test must be UDT's UploadCompleted, so UDT carried the file.
            Assert.Equal("UDT", reports.Last().Protocol);
            Assert.Equal(Actions.UploadCompleted, reports.Last().Action);
        }
    }
}
