// Stand-in for the TRUexchange web service's data (see StubServer.cs): users, communities, transactions, bids,
// web client sessions and the keys the service holds, seeded from seed.json and kept in memory; files under a temp folder.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Package;
using SollaNo.Crypto;
using Location = Rocket.Prinefen.API.Models.Identity.Location;

namespace TRUexchangeServer
{
    public class SeedUser
    {
        public UserProfile Profile { get; set; }
        public string RefreshToken { get; set; }
        public List<Role> Roles { get; set; } = new List<Role>();
        public List<int> Communities { get; set; } = new List<int>();
        public List<Feature> Subscriptions { get; set; } = new List<Feature>();
        public List<string> AdditionalEmails { get; set; } = new List<string>();
    }

    public class Seed
    {
        public string ClientVersion { get; set; }
        public string ApiVersion { get; set; }
        public int TokenMinutes { get; set; }
        public List<SeedUser> Users { get; set; }
        public List<Company> Companies { get; set; }
        public List<Location> Locations { get; set; }
        public List<Department> Departments { get; set; }
        public List<Community> Communities { get; set; }
        public List<BidPackage> Bids { get; set; } = new List<BidPackage>();
        public List<Package> Packages { get; set; } = new List<Package>();
        public List<JObject> Sessions { get; set; } = new List<JObject>();
    }

    /// <summary>A key pair the service holds, as it hands it out: hex strings and the key id.</summary>
    public class HeldKey
    {
        public string Passphrase;
        public string PublicKey;
        public string PrivateKey;

        public static HeldKey Create(string passphrase)
        {
            var crypto = new DefaultELSANIACrypto();
            var pair = crypto.CreateRSAKeys();
            pair.Passphrase = passphrase;
            pair.KeyOptions = new KeyOptions { AddTotalLength = true, RecordVersion = 1, SoftwareVersion = 1, KeyVersion = 1 };
            return new HeldKey { Passphrase = passphrase, PublicKey = crypto.EncodeRSAPublicKeyToString(pair), PrivateKey = crypto.EncodeRSAPrivateKeyToString(pair) };
        }
    }

    public class ServerState
    {
        public readonly object Lock = new object();
        public Seed Seed;
        public readonly Dictionary<string, Package> Packages = new Dictionary<string, Package>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, List<PackageRecipientHistory>> History = new Dictionary<string, List<PackageRecipientHistory>>();
        public readonly Dictionary<string, JObject> Sessions = new Dictionary<string, JObject>();
        public readonly Dictionary<string, HeldKey> CommunityKeys = new Dictionary<string, HeldKey>();
        public readonly HeldKey ServiceUserKey = HeldKey.Create("1");
        public readonly HeldKey AdhocServiceKey = HeldKey.Create("ADHOCSERVICE");
        public readonly string Storage;
        public int NextFileId = 1;
        private readonly SymmetricSecurityKey signingKey = new SymmetricSecurityKey(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());
        private int nextTransaction = 2001;
        private int nextRecipient = 100;

        public ServerState(string seedFile)
        {
            Seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedFile));
            Storage = Environment.GetEnvironmentVariable("TRUEXCHANGE_STORAGE") ?? Path.Combine(Path.GetTempPath(), "TRUexchangeServer");
            foreach (var package in Seed.Packages.Concat(Seed.Bids))
                Packages[package.PackageID] = Complete(package);
            foreach (var session in Seed.Sessions)
                Sessions[(string)session["SessionId"]] = session;
            foreach (var community in Seed.Communities.Where(c => c.EncryptionType == CommunityEncryptionType.CommunityKeyEncryption))
                CommunityKeys[community.CommunityUniqueID] = HeldKey.Create(community.CommunityCode);
        }

        public SeedUser FindUser(Func<UserProfile, bool> match) => Seed.Users.FirstOrDefault(u => match(u.Profile));

        public string IssueJwt(SeedUser user)
        {
            var token = new JwtSecurityToken(
                claims: new[] { new Claim("unique_name", user.Profile.Username), new Claim("uid", user.Profile.UserUniqueID) },
                expires: DateTime.UtcNow.AddMinutes(Seed.TokenMinutes),
                signingCredentials: new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>The user of a live JWT signed here; null for anything else.</summary>
        public SeedUser ValidateJwt(string jwt)
        {
            if (string.IsNullOrEmpty(jwt))
                return null;
            try
            {
                var parameters = new TokenValidationParameters { ValidateIssuer = false, ValidateAudience = false, IssuerSigningKey = signingKey, ClockSkew = TimeSpan.Zero };
                var principal = new JwtSecurityTokenHandler().ValidateToken(jwt, parameters, out _);
                string uid = principal.Claims.First(c => c.Type == "uid").Value;
                return FindUser(p => p.UserUniqueID == uid);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Community CommunityOf(Package package) => Seed.Communities.FirstOrDefault(c => c.CommunityUniqueID == package.CommunityUniqueID);

        /// <summary>Gives a new or seeded transaction its id, number, dates, recipients' ids and its community's encryption.</summary>
        public Package Complete(Package package)
        {
            if (string.IsNullOrEmpty(package.PackageID))
                package.PackageID = Guid.NewGuid().ToString();
            if (string.IsNullOrEmpty(package.TransactionRefNumber))
                package.TransactionRefNumber = "TX-" + nextTransaction++;
            package.CreatedDate = package.LastActivity = DateTime.UtcNow;
            foreach (var recipient in package.Recipients)
            {
                var user = FindUser(p => p.UserUniqueID == recipient.UserUniqueID || p.Username == recipient.Username);
                if (user != null)
                {
                    recipient.UserID = user.Profile.UserID;
                    recipient.UserUniqueID = user.Profile.UserUniqueID;
                    recipient.Username = user.Profile.Username;
                }
                if (recipient.RecipientID == 0)
                    recipient.RecipientID = nextRecipient++;
            }
            var community = CommunityOf(package);
            if (community != null)
            {
                package.CommunityID = community.CommunityID;
                package.CommunityCode = community.CommunityCode;
                package.CommunityEncryptionType = community.EncryptionType;
                package.AdhocTranEncReq = community.AdhocTranEncReq;
                if (CommunityKeys.TryGetValue(community.CommunityUniqueID, out var key))
                {
                    package.CommunityPublicKey = key.PublicKey;
                    package.CommunityPrivateKey = key.PrivateKey;
                }
            }
            return package;
        }

        public bool IsSender(Package package, SeedUser user) => user != null && package.Sender?.UserUniqueID == user.Profile.UserUniqueID;

        public Recipient RecipientOf(Package package, SeedUser user, int registrationRequestID) =>
            package.Recipients.FirstOrDefault(r => (user != null && r.UserUniqueID == user.Profile.UserUniqueID)
                || (registrationRequestID > 0 && r.RegistrationRequestID == registrationRequestID));

        public bool CanSee(Package package, SeedUser user, int registrationRequestID) =>
            IsSender(package, user) || RecipientOf(package, user, registrationRequestID) != null;

        /// <summary>Where a transaction's file is kept: by name, or by its FileGuid for bid files.</summary>
        public string FilePath(string packageID, string fileName, string fileGuid)
        {
            string name = !string.IsNullOrEmpty(fileGuid) ? fileGuid : fileName.Split('\\', '/').Last();
            if (name.Length == 0 || name == "." || name == ".." || packageID.IndexOfAny(new[] { '\\', '/', '.' }) >= 0)
                throw new ArgumentException("Invalid file name");
            return Path.Combine(Storage, packageID, name);
        }
    }
}
