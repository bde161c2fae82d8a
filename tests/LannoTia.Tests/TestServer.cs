using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Rocket.Prinefen.API.Models.Identity;
using Rocket.Prinefen.Configuration;
using Rocket.Prinefen.SDK;

namespace LannoTia.Tests
{
    /// <summary>Starts the stand-in TRUexchange server once, on the address the tests' App.config names.</summary>
    public static class TestServer
    {
        /// <summary>
        /// ExecutionAndPublication lets tests that start at the same time create only one server.
        /// </summary>
        private static readonly Lazy<WebApplication> server = new Lazy<WebApplication>(() =>
        {
            // the server also answers on the UDT and TCP protocols' ports, so that their Ping finds it
            var app = TRUexchangeServer.StubServer.Create(new[] { "--urls", IdentityConfig.Settings.WebURL + ";http://127.0.0.1:57991;http://127.0.0.1:57992" });
            // Blocks until the server listens, so the first request cannot arrive before it does.
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }, LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>Before anything reads configuration: the assembly's own .dll.config, and a user profile folder of the tests' own.</summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(TestServer).Assembly.Location + ".config");
            // On Unix, Environment.SpecialFolder.UserProfile is read from HOME, so key files land
            // in this temporary folder and not in the real profile.
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("home").FullName);
        }

        public static void Start() => _ = server.Value;

        /// <summary>A signed-in user, as PRINEFENManager.SetToken gets one from the refresh token of the URL.</summary>
        public static IdentityToken SignIn(string username)
        {
            Start();
            // The refresh token for a user is the username followed by "-refresh".
            return new IdentityClient().RefreshJwtAsync(username + "-refresh").GetAwaiter().GetResult();
        }
    }
}
