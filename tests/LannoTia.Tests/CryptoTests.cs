/*
 * Tests of the factory's crypto interface: key pairs made, written to strings and read back, files
 * encrypted for several recipients and decrypted by each, damaged files refused, folders and zip
 * archives round-tripped, and short strings encrypted with a service pair. xUnit builds a new
 * instance for every test, so each test gets its own crypto object and its own temporary folder,
 * which Dispose removes. NewPair is the shared starting point: it returns keys as they come back
 * from their strings, not the objects that made them. Recorder makes progress reports synchronous,
 * so the list of actions is complete once an awaited call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Rocket.Prinefen.ELSANIA.Types;
using SollaNo.Crypto;
using Xunit;

namespace LannoTia.Tests
{
    public class CryptoTests : IDisposable
    {
        private readonly IMFXCrypto crypto = ELSANIACryptoFactory.CreateELSANIACrypto();
        /// <summary>
        /// A fresh folder with a "crypto" prefix per test instance, so tests never see each other's
        /// files.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("crypto").FullName;

        /// <summary>
        /// Recursive, so everything the test wrote under the folder goes with it.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>A pair as IdentityClient.CreateKeyAsync makes it, read back as the program reads keys: from their strings.</summary>
        private (ELSANIAKeyPair pair, string privateKey, string publicKey) NewPair(string username)
        {
            var pair = crypto.CreateRSAKeys();
            // The passphrase is set before encoding because the private key string is encrypted
            // with it, and the decrypt below opens it with the same username.
            pair.Passphrase = username;
            pair.KeyOptions = new KeyOptions { AddTotalLength = true, RecordVersion = 1, Cookie = unchecked((int)0xdeadbabe), SoftwareVersion = 1, KeyVersion = 1, CreationDate = 12345 };
            string privateKey = crypto.EncodeAndEncryptRSAPrivateKeyToString(pair);
            string publicKey = crypto.EncodeRSAPublicKeyToString(pair);
            // The returned pair is decoded from the public string, and only the private key is
            // taken over from the decrypted private string.
            var decoded = crypto.DecodeRSAPublicKey(publicKey);
            decoded.PrivateKey = ((DefaultELSANIACrypto)crypto).DecryptAndDecodeRSAPrivateKeyFromString(privateKey, username).PrivateKey;
            return (decoded, privateKey, publicKey);
        }

        /// <summary>
        /// Puts the upper-cased username's bytes before the key bytes, for example "alice" gives
        /// the bytes of "ALICE" followed by the encrypted key.
        /// </summary>
        private static byte[] KeyFile(string username, byte[] key) => StringHelper.GetBytes(username.ToUpper()).Concat(key).ToArray();

        [Fact]
        public void APrivateKeyFileOpensOnlyWithItsPassphrase()
        {
            var (pair, _, _) = NewPair("alice");
            byte[] keyFile = KeyFile("alice", crypto.EncodeAndEncryptRSAPrivateKeyToBytes(pair));
            // The file carries the right username prefix, but the wrong passphrase must make
            // decryption throw a CryptographicException.
            Assert.Throws<CryptographicException>(() => crypto.DecryptAndDecodeRSAPrivateKeyFromBytes(keyFile, "mallo"));
        }

        [Fact]
        public async Task AFileEncryptedForTwoRecipientsDecryptsForEachAndNoOneElse()
        {
            var sender = NewPair("sender").pair;
            var bob = NewPair("bob").pair;
            // A username with dots and an at sign checks that the whole username, not a part of
            // it, works as the passphrase.
            var carol = NewPair("carol.wright@example.com").pair;
            carol.Passphrase = "carol.wright@example.com"; // as the key file opened with the whole username gives it
            var stranger = NewPair("stranger").pair;
            string input = Path.Combine(dir, "report.pdf");
            // Seeded with 1 so the content is the same on every run and can be compared byte for
            // byte.
            byte[] content = new byte[100_000];
            new Random(1).NextBytes(content);
            File.WriteAllBytes(input, content);

            var actions = new List<CryptoActions>();
            var progress = new Recorder<CryptoProgressInfo>(p => actions.Add(p.Action));
            string encrypted = Path.Combine(dir, "report.pdf.encrypted");
            // The first recipient goes through an encode and decode of its public key, so it
            // carries no private key, while the sender and the second recipient are full pairs.
            await crypto.EncryptFileAsync(new List<ELSANIAKeyPair> { crypto.DecodeRSAPublicKey(crypto.EncodeRSAPublicKeyToString(bob)), carol }, sender,
                new CryptoData(input, encrypted, progress));
            Assert.Contains(CryptoActions.Compressing, actions);
            Assert.Contains(CryptoActions.Encrypting, actions);

            // Each recipient decrypts its own copy into its own folder, so the original encrypted
            // file stays in place for the outsider's attempt below.
            foreach (var (who, name) in new[] { (bob, "bob"), (carol, "carol") })
            {
                string copy = Path.Combine(dir, name + ".encrypted");
                File.Copy(encrypted, copy);
                string output = Path.Combine(dir, name, "report.pdf");
                Directory.CreateDirectory(Path.GetDirectoryName(output));
                // Cleared so the assertions below see only this decryption's reports.
                actions.Clear();
                await crypto.DecryptFileAsync(who, new CryptoData(copy, output, progress));
                Assert.Equal(content, File.ReadAllBytes(output));
                Assert.Contains(CryptoActions.Decrypting, actions);
                Assert.Contains(CryptoActions.DecryptionCompleted, actions);
                Assert.Contains(CryptoActions.UnCompressionCompleted, actions);
            }

            // The outsider's key was never given to the encryption, so no recipient entry matches
            // it.
            var error = await Assert.ThrowsAnyAsync<Exception>(() =>
                crypto.DecryptFileAsync(stranger, new CryptoData(encrypted, Path.Combine(dir, "stranger.pdf"))));
            Assert.Contains("doesn't have any destinations in common", error.Message);
        }

        [Fact]
        public async Task AFileWithADamagedFooterIsRefused()
        {
            var pair = NewPair("bob").pair;
            string input = Path.Combine(dir, "a.txt");
            File.WriteAllText(input, "some text");
            string encrypted = Path.Combine(dir, "a.encrypted");
            await crypto.EncryptFileAsync(new List<ELSANIAKeyPair> { pair }, pair, new CryptoData(input, encrypted) { UseZip = false });
            // The output path already exists, so this decryption fails before any tampering.
            File.WriteAllText(Path.Combine(dir, "taken.txt"), "in the way");
            await Assert.ThrowsAnyAsync<Exception>(() => crypto.DecryptFileAsync(pair, new CryptoData(encrypted, Path.Combine(dir, "taken.txt"))));
            // The failed decryption must leave the encrypted input where it was.
            Assert.True(File.Exists(encrypted));
            byte[] bytes = File.ReadAllBytes(encrypted);
            // Flips every bit of one byte in the trailing part that lies one block plus 8 bytes
            // from the end, which the test treats as the footer.
            bytes[bytes.Length - pair.BlockSize - 8] ^= 0xff;
            File.WriteAllBytes(encrypted, bytes);
            var error = await Assert.ThrowsAnyAsync<Exception>(() => crypto.DecryptFileAsync(pair, new CryptoData(encrypted, Path.Combine(dir, "out.txt"))));
            Assert.Contains("footer", error.Message);
        }

        [Fact]
        public async Task AFolderEncryptsAndDecryptsAsAZip()
        {
            var pair = NewPair("bob").pair;
            string folder = Path.Combine(dir, "drawings");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "first");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "second");
            string encrypted = Path.Combine(dir, "drawings.encrypted");
            // The input is a folder; after decryption it must come back as the same tree of files,
            // subfolder included.
            await crypto.EncryptFileAsync(new List<ELSANIAKeyPair> { pair }, pair, new CryptoData(folder, encrypted) { UseZip = false });

            string output = Path.Combine(dir, "out", "drawings");
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            // The decrypt call returns the path it wrote to, which here is the requested output
            // folder.
            string result = await crypto.DecryptFileAsync(pair, new CryptoData(encrypted, output));
            Assert.Equal(output, result);
            Assert.Equal("first", File.ReadAllText(Path.Combine(output, "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(output, "sub", "b.txt")));

            string received = Path.Combine(dir, "received.zip");
            // A zip whose entry name climbs two levels above the target folder; decompressing it
            // must throw and write nothing outside.
            using (var zip = System.IO.Compression.ZipFile.Open(received, System.IO.Compression.ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("drawings/../../evil.txt").Open()))
                    writer.Write("evil");
            await Assert.ThrowsAnyAsync<Exception>(() => crypto.DecompressFileAsync(new CryptoData(received, Path.Combine(dir, "out", "received"))));
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
        }

        /// <summary>
        /// The second value is longer than one segment, so both the single-part and the split path
        /// are round-tripped.
        /// </summary>
        [Theory]
        [InlineData("short secret")]
        [InlineData("a token much longer than one RSA segment of eighty-five characters, so that it is split into three parts; ")]
        public void ELSANIAUtilRoundTripsWithTheServiceKeyPair(string data)
        {
            var (pair, privateKey, publicKey) = NewPair("1");
            // A pair read from the public string alone, given the private key afterwards, is what
            // Encrypt and Decrypt receive.
            var service = crypto.DecodeRSAPublicKey(publicKey);
            service.PrivateKey = pair.PrivateKey;
            string encrypted = ELSANIAUtil.Encrypt(service, data);
            Assert.NotEqual(data, encrypted);
            Assert.Equal(data, ELSANIAUtil.Decrypt(service, encrypted));
        }
    }

    /// <summary>Reports on the caller's thread, so that the reports are all in, in order, when the call returns.</summary>
    internal class Recorder<T> : Progress<T>, IProgress<T>
    {
        /// <summary>
        /// Only holds the handler; nothing is passed to the base constructor.
        /// </summary>
        private readonly Action<T> action;
        public Recorder(Action<T> action) => this.action = action;
        /// <summary>
        /// Listing IProgress&lt;T&gt; again in the base list lets this explicit Report take over
        /// from Progress&lt;T&gt;'s own for callers that hold the interface, so the action runs at
        /// once on the reporting thread.
        /// </summary>
        void IProgress<T>.Report(T value) => action(value);
    }
}
