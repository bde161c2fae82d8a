// Stand-in for the TRUexchange web service, with only the endpoints that the program and the SDK's calls use: identity,
// profile, directory, share, ELSANIA file storage and the web client session, doing their work on ServerState.
// Run by hand: dotnet run --project stubs/TRUexchangeServer --urls "http://127.0.0.1:5799;http://127.0.0.1:5800;http://127.0.0.1:5801"
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rocket.Prinefen.API.Models;
using Rocket.Prinefen.API.Models.Admin;
using Rocket.Prinefen.API.Models.Common;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.API.Models.Package;
using Rocket.Prinefen.ELSANIA.Types.Models;
using Location = Rocket.Prinefen.API.Models.Identity.Location;

namespace TRUexchangeServer
{
    public static class StubServer
    {
        /// <summary>Calls that need no JWT: the token refresh, the version checks, the ad-hoc service key,
        /// the web client session (its id is the credential) and an unregistered recipient's transaction.</summary>
        private static readonly string[] Anonymous =
        {
            "/api/identity/RefreshJwt", "/api/identity/GetAPIVersion", "/api/identity/GetAdhocServiceKeyPair",
            "/api/identity/GetTRUexchangeClientVersion", "/api/share/GetUpdatedOnWebClientSession",
            "/api/share/UpdateWebClientSessionProgress", "/api/share/GetEMGPackage"
        };

        /// <summary>Calls an unregistered recipient makes with its registration request id instead of a JWT.</summary>
        private static readonly string[] ForRegistrationRequests = { "/download.aspx", "/api/share/ActionPackage" };

        public static WebApplication Create(string[] args, string seedFile = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
            var app = builder.Build();
            var state = new ServerState(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            app.Use(async (ctx, next) =>
            {
                string path = ctx.Request.Path.Value;
                string auth = ctx.Request.Headers.Authorization.ToString();
                var user = auth.StartsWith("Bearer ") ? state.ValidateJwt(auth.Substring(7)) : null;
                int.TryParse(ctx.Request.Headers[RegistrationRequestToken.RegistrationRequestHeaderName], out int registration);
                if (user == null && !Anonymous.Any(a => a.Equals(path, StringComparison.OrdinalIgnoreCase))
                    && !(registration > 0 && ForRegistrationRequests.Any(a => a.Equals(path, StringComparison.OrdinalIgnoreCase))))
                {
                    ctx.Response.StatusCode = 401;
                    await ctx.Response.WriteAsync("Missing or invalid authentication token.");
                    return;
                }
                ctx.Items["user"] = user;
                ctx.Items["registration"] = registration;
                await next();
            });
            MapIdentity(app, state);
            MapDirectory(app, state);
            MapShare(app, state);
            MapFiles(app, state);
            return app;
        }

        private static SeedUser Caller(HttpContext ctx) => (SeedUser)ctx.Items["user"];

        private static int Registration(HttpContext ctx) => (int)ctx.Items["registration"];

        private static IResult Json(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json");

        private static async Task<T> Body<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        private static List<T> Page<T>(List<T> items, Filter<T> filter) =>
            items.Skip(filter?.StartRecord ?? 0).Take(filter == null || filter.MaxRecords <= 0 ? int.MaxValue : filter.MaxRecords).ToList();

        private static void MapIdentity(WebApplication app, ServerState state)
        {
            var identity = app.MapGroup("/api/identity");
            identity.MapGet("RefreshJwt", (string token) =>
            {
                var user = state.Seed.Users.FirstOrDefault(u => u.RefreshToken == token);
                if (user == null)
                    return Results.BadRequest("Invalid refresh token.");
                string jwt = state.IssueJwt(user);
                return Json(new IdentityToken { JWT = jwt, AuthenticationToken = jwt, RefreshToken = user.RefreshToken });
            });
            identity.MapGet("GetAPIVersion", () => Json(new APIVersion(state.Seed.ApiVersion)));
            identity.MapGet("GetTRUexchangeClientVersion", () => Json(state.Seed.ClientVersion));
            identity.MapGet("GetAdhocServiceKeyPair", () => Json(new KeyData
            {
                KeyType = KeyType.AdhocServiceUser,
                Username = state.AdhocServiceKey.Passphrase,
                PublicKey = new EncryptionKey { KeyString = state.AdhocServiceKey.PublicKey, KeyPassphrase = state.AdhocServiceKey.Passphrase },
                PrivateKey = new EncryptionKey { KeyString = state.AdhocServiceKey.PrivateKey, KeyPassphrase = state.AdhocServiceKey.Passphrase }
            }));
            identity.MapPost("Whois", async (HttpContext ctx, HttpRequest request) =>
            {
                var token = await Body<IdentityToken>(request);
                var user = state.ValidateJwt(token?.JWT);
                return user == null ? Results.BadRequest("Invalid token.") : Json(user.Profile);
            });
            identity.MapPost("SaveUserPublicKey", async (HttpContext ctx, HttpRequest request) =>
            {
                var keyData = await Body<KeyData>(request);
                if (keyData.KeyType != KeyType.User || string.IsNullOrEmpty(keyData.PublicKey?.KeyString))
                    return Results.BadRequest("Invalid KeyType");
                lock (state.Lock)
                    Caller(ctx).Profile.PublicKey = keyData.PublicKey.KeyString;
                return Results.Ok();
            });
            identity.MapPost("GetPublicKey", async (HttpContext ctx, HttpRequest request) =>
            {
                var keyData = await Body<KeyData>(request);
                switch (keyData.KeyType)
                {
                    case KeyType.User:
                        var user = state.FindUser(p => (keyData.UserUniqueID != null && p.UserUniqueID == keyData.UserUniqueID)
                            || (keyData.Username != null && p.Username.Equals(keyData.Username, StringComparison.OrdinalIgnoreCase)));
                        return Json(new EncryptionKey { KeyString = user?.Profile.PublicKey, KeyPassphrase = user?.Profile.Username });
                    case KeyType.System:
                        return Json(new EncryptionKey { KeyString = state.ServiceUserKey.PublicKey, KeyPassphrase = state.ServiceUserKey.Passphrase });
                    case KeyType.Community:
                        state.CommunityKeys.TryGetValue(keyData.CommunityUniqueID ?? "", out var key);
                        return Json(new EncryptionKey { KeyString = key?.PublicKey, KeyPassphrase = key?.Passphrase });
                    default:
                        return Results.BadRequest("Invalid KeyType");
                }
            });
            identity.MapPost("GetPrivateKey", async (HttpContext ctx, HttpRequest request) =>
            {
                var keyData = await Body<KeyData>(request);
                if (keyData.KeyType == KeyType.System)
                    return Json(new EncryptionKey { KeyString = state.ServiceUserKey.PrivateKey, KeyPassphrase = state.ServiceUserKey.Passphrase });
                var community = state.Seed.Communities.FirstOrDefault(c => c.CommunityUniqueID == keyData.CommunityUniqueID);
                if (keyData.KeyType == KeyType.Community && community != null && Caller(ctx).Communities.Contains(community.CommunityID)
                    && state.CommunityKeys.TryGetValue(community.CommunityUniqueID, out var key))
                    return Json(new EncryptionKey { KeyString = key.PrivateKey, KeyPassphrase = key.Passphrase });
                return Results.BadRequest("The service holds no such private key.");
            });
        }

        private static void MapDirectory(WebApplication app, ServerState state)
        {
            var profile = app.MapGroup("/api/profile");
            profile.MapGet("GetMyProfile", (HttpContext ctx) => Json(Caller(ctx).Profile));
            profile.MapGet("GetAdditionalEmails", (HttpContext ctx) => Json(new UserEmails
            {
                UserID = Caller(ctx).Profile.UserID,
                PrimaryEmail = Caller(ctx).Profile.Email,
                EmailsList = Caller(ctx).AdditionalEmails
            }));
            profile.MapPost("SaveAdditionalEmails", async (HttpContext ctx, HttpRequest request) =>
            {
                var emails = await Body<List<string>>(request);
                if (emails == null || emails.Any(e => !e.Contains('@')))
                    return Results.BadRequest("Invalid e-mail address.");
                Caller(ctx).AdditionalEmails = emails;
                return Results.Ok();
            });

            app.MapGet("/api/community/GetMyTRUexchangeCommunities", (HttpContext ctx) =>
                Json(state.Seed.Communities.Where(c => Caller(ctx).Communities.Contains(c.CommunityID)).ToList()));
            app.MapGet("/api/community/GetCommunityByID", (int communityID) =>
            {
                var community = state.Seed.Communities.FirstOrDefault(c => c.CommunityID == communityID);
                return community == null ? Results.NotFound("Community not found.") : Json(community);
            });
            app.MapPost("/api/company/GetCompanies", async (HttpContext ctx, HttpRequest request) => Json(Page(state.Seed.Companies, await Body<Filter<Company>>(request))));
            app.MapPost("/api/department/GetDepartments", async (HttpContext ctx, HttpRequest request) => Json(Page(state.Seed.Departments, await Body<Filter<Department>>(request))));
            app.MapGet("/api/subscription/GetMySubscriptions", (HttpContext ctx) => Json(Caller(ctx).Subscriptions));
            app.MapGet("/api/location/GetMyLocation", (HttpContext ctx) =>
                Json(state.Seed.Locations.First(l => l.LocationUniqueID == Caller(ctx).Profile.LocationUniqueID)));

            var users = app.MapGroup("/api/user");
            Func<HttpContext, SeedUser> named = ctx => state.FindUser(p =>
                p.UserID.ToString() == ctx.Request.Query["userID"] || p.UserUniqueID == ctx.Request.Query["userUniqueID"]);
            users.MapGet("GetUser", (HttpContext ctx) => named(ctx) is SeedUser user ? Json((User)user.Profile) : Results.NotFound("User not found."));
            users.MapGet("GetUserRoles", (HttpContext ctx) => named(ctx) is SeedUser user ? Json(user.Roles) : Results.NotFound("User not found."));
        }

        private static void MapShare(WebApplication app, ServerState state)
        {
            var share = app.MapGroup("/api/share");
            share.MapPost("CreatePackage", async (HttpContext ctx, HttpRequest request) =>
            {
                var package = await Body<Package>(request);
                if (package == null || package.Recipients.Count == 0)
                    return Results.BadRequest("A transaction needs recipients.");
                lock (state.Lock)
                {
                    package.PackageID = null;
                    package.TransactionRefNumber = null;
                    package.Sender = Caller(ctx).Profile;
                    package.StatusID = (int)PackageStatus.Intransit;
                    package.StatusName = PackageStatus.Intransit.ToString();
                    state.Packages[state.Complete(package).PackageID] = package;
                }
                return Json(package);
            });
            share.MapGet("GetPackage", (HttpContext ctx, string packageId) =>
                state.Packages.TryGetValue(packageId, out var package) && state.CanSee(package, Caller(ctx), 0)
                    ? Json(package) : Results.NotFound("Transaction not found."));
            share.MapGet("GetEMGPackage", (string packageId, int regRequestID) =>
                state.Packages.TryGetValue(packageId, out var package) && state.RecipientOf(package, null, regRequestID) != null
                    ? Json(package) : Results.NotFound("Transaction not found."));
            share.MapPost("GetPackages", (HttpContext ctx, string type) =>
            {
                var user = Caller(ctx);
                lock (state.Lock)
                {
                    if (PackageTypes.SENT.Equals(type))
                        return Json(state.Packages.Values.Where(p => !(p is BidPackage) && state.IsSender(p, user)).ToList());
                    if (PackageTypes.RECEIVED.Equals(type))
                        return Json(state.Packages.Values.Where(p => !(p is BidPackage) && state.RecipientOf(p, user, 0) != null).ToList());
                }
                return Results.BadRequest("Unknown transaction type.");
            });
            share.MapPost("ActionPackage", async (HttpContext ctx, HttpRequest request) =>
            {
                var action = await Body<PackageActionsDetail>(request);
                if (!state.Packages.TryGetValue(action.PackageID ?? "", out var package))
                    return Results.NotFound("Transaction not found.");
                lock (state.Lock)
                {
                    if (action.Action == ShareActions.Send && state.IsSender(package, Caller(ctx)))
                    {
                        package.StatusID = (int)PackageStatus.Delivered;
                        package.StatusName = PackageStatus.Delivered.ToString();
                    }
                    else if (action.Action == ShareActions.Download && state.RecipientOf(package, Caller(ctx), Registration(ctx)) is Recipient recipient)
                    {
                        if (!state.History.ContainsKey(package.PackageID))
                            state.History[package.PackageID] = new List<PackageRecipientHistory>();
                        state.History[package.PackageID].Add(new PackageRecipientHistory
                        {
                            PackageID = package.PackageID,
                            RecipientID = recipient.RecipientID,
                            ActivityDateTime = DateTime.UtcNow,
                            StatusID = (int)PackageStatus.Received,
                            StatusName = PackageStatus.Received.ToString()
                        });
                    }
                    else
                        return Results.BadRequest("This action is not allowed on the transaction.");
                    package.LastActivity = DateTime.UtcNow;
                }
                return Results.Ok();
            });
            share.MapGet("GetPackageRecipientHistory", (HttpContext ctx, string packageID) =>
            {
                if (!state.Packages.TryGetValue(packageID, out var package) || !state.CanSee(package, Caller(ctx), 0))
                    return Results.NotFound("Transaction not found.");
                lock (state.Lock)
                    return Json(state.History.TryGetValue(packageID, out var history) ? history.ToList() : new List<PackageRecipientHistory>());
            });
            share.MapPost("UpdatePackagePayloads", async (HttpContext ctx, HttpRequest request) =>
            {
                var update = await Body<Package>(request);
                if (!state.Packages.TryGetValue(update.PackageID ?? "", out var package) || !state.IsSender(package, Caller(ctx)))
                    return Results.NotFound("Transaction not found.");
                lock (state.Lock)
                {
                    foreach (var payload in update.Payloads.Where(p => p.FileId == 0))
                        payload.FileId = package.Payloads.FirstOrDefault(p => p.FileName == payload.FileName)?.FileId ?? state.NextFileId++;
                    package.Payloads = update.Payloads;
                }
                return Results.Ok();
            });

            BidPackage Bid(HttpContext ctx, int bidID) =>
                state.Packages.Values.OfType<BidPackage>().FirstOrDefault(b => b.BidID == bidID && state.CanSee(b, Caller(ctx), 0));
            share.MapGet("GetBidPackage", (HttpContext ctx, int bidID) =>
            {
                var bid = Bid(ctx, bidID);
                if (bid == null)
                    return Results.NotFound("Bid not found.");
                lock (state.Lock)
                {
                    var copy = JsonConvert.DeserializeObject<BidPackage>(JsonConvert.SerializeObject(bid));
                    copy.Payloads = new List<PackagePayload>();
                    return Json(copy);
                }
            });
            share.MapPost("AddFilesToBid", async (HttpContext ctx, HttpRequest request) =>
            {
                var bidRequest = await Body<BidPackage>(request);
                var bid = Bid(ctx, bidRequest.BidID);
                if (bid == null)
                    return Results.NotFound("Bid not found.");
                lock (state.Lock)
                {
                    foreach (var payload in bidRequest.Payloads)
                    {
                        payload.FileGuid = Guid.NewGuid().ToString();
                        payload.StatusID = 0;
                        payload.CreatedByCompanyName = Caller(ctx).Profile.CompanyName;
                        bid.Payloads.Add(JsonConvert.DeserializeObject<PackagePayload>(JsonConvert.SerializeObject(payload)));
                    }
                }
                return Json(bidRequest);
            });
            share.MapPost("ActivateUploadedBidFiles", async (HttpContext ctx, HttpRequest request) =>
            {
                var bidRequest = await Body<BidPackage>(request);
                var bid = Bid(ctx, bidRequest.BidID);
                if (bid == null)
                    return Results.NotFound("Bid not found.");
                lock (state.Lock)
                {
                    var pending = bidRequest.Payloads.Select(p => bid.Payloads.FirstOrDefault(b => b.FileGuid == p.FileGuid)).ToList();
                    if (pending.Any(p => p == null || !File.Exists(state.FilePath(bid.PackageID, p.FileName, p.FileGuid))))
                        return Results.BadRequest("A file of the bid was not uploaded.");
                    pending.ForEach(p => p.StatusID = 1);
                }
                return Results.Ok();
            });
            share.MapGet("GetBidTransactionFiles", (HttpContext ctx, int bidID, string transactionID) =>
            {
                var bid = Bid(ctx, bidID);
                if (bid == null || bid.PackageID != transactionID)
                    return Results.NotFound("Bid transaction not found.");
                lock (state.Lock)
                    return Json(bid.Payloads.Where(p => p.StatusID == 1).ToList());
            });
            share.MapPost("DownloadRFQ", (HttpContext ctx, string transactionID, string fileGuids) =>
            {
                var bid = state.Packages.TryGetValue(transactionID ?? "", out var package) ? package as BidPackage : null;
                var guids = (fileGuids ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);
                if (bid == null || !state.CanSee(bid, Caller(ctx), 0))
                    return Results.NotFound("Bid transaction not found.");
                lock (state.Lock)
                {
                    if (guids.Length == 0 || guids.Any(g => !bid.Payloads.Any(p => p.FileGuid == g)))
                        return Results.BadRequest("Unknown bid file.");
                }
                return Results.Ok();
            });

            share.MapGet("GetUpdatedOnWebClientSession", (string wcSessionid) =>
            {
                lock (state.Lock)
                    return state.Sessions.TryGetValue(wcSessionid ?? "", out var session) ? Json(session) : Results.BadRequest("Unknown web client session.");
            });
            share.MapPost("UpdateWebClientSessionProgress", async (HttpContext ctx, HttpRequest request) =>
            {
                var update = await Body<JObject>(request);
                lock (state.Lock)
                {
                    if (!state.Sessions.TryGetValue((string)update?["SessionId"] ?? "", out var session))
                        return Results.BadRequest("Unknown web client session.");
                    foreach (var transaction in update["Transactions"] ?? new JArray())
                        foreach (var known in session["Transactions"].Where(t => (string)t["TransactionId"] == (string)transaction["TransactionId"]))
                            known["Status"] = transaction["Status"];
                }
                return Results.Ok();
            });
        }

        private static void MapFiles(WebApplication app, ServerState state)
        {
            Package Writable(HttpContext ctx, string packageID) =>
                state.Packages.TryGetValue(packageID ?? "", out var package) && (state.IsSender(package, Caller(ctx)) || package is BidPackage && state.CanSee(package, Caller(ctx), 0))
                    ? package : null;

            app.MapGet("/api/elsania/GetFileSizeInStorage", (HttpContext ctx, string packageID, string fileName) =>
            {
                if (Writable(ctx, packageID) == null)
                    return Results.NotFound("Transaction not found.");
                var file = new FileInfo(state.FilePath(packageID, fileName, null));
                return Json(file.Exists ? file.Length : 0L);
            });
            app.MapPost("/upload.aspx", async (HttpContext ctx, HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var chunk = JsonConvert.DeserializeObject<ChunkData>(form["data"]);
                if (chunk == null || form.Files.Count != 1 || Writable(ctx, chunk.PackageID) == null)
                    return Results.NotFound("Transaction not found.");
                string path = state.FilePath(chunk.PackageID, chunk.FileName, chunk.FileGuid);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var output = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    if (chunk.StartByte > output.Length)
                        return Results.BadRequest("Chunk does not follow the stored part of the file.");
                    output.SetLength(chunk.StartByte);
                    output.Seek(chunk.StartByte, SeekOrigin.Begin);
                    await form.Files[0].CopyToAsync(output);
                }
                return Results.Ok();
            });
            app.MapGet("/download.aspx", async (HttpContext ctx, string packageID, string fileName, long startByte, string fileGuid) =>
            {
                if (!state.Packages.TryGetValue(packageID ?? "", out var package) || !state.CanSee(package, Caller(ctx), Registration(ctx)))
                    return Results.NotFound("Transaction not found.");
                var file = new FileInfo(state.FilePath(packageID, fileName, fileGuid));
                if (!file.Exists || startByte > file.Length)
                    return Results.NotFound("File not found.");
                ctx.Response.Headers["File-Size"] = file.Length.ToString();
                ctx.Response.ContentLength = file.Length - startByte;
                ctx.Response.ContentType = "application/octet-stream";
                using (var input = file.OpenRead())
                {
                    input.Seek(startByte, SeekOrigin.Begin);
                    await input.CopyToAsync(ctx.Response.Body);
                }
                return Results.Empty;
            });
        }
    }
}
