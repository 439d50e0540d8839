/*
 * Shared preparation for every test class: each test awaits ReadyAsync, which returns one task
 * started the first time Stage is used, and then reads the answers recorded here and the backend's
 * recorded requests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SeldaLor;
using SeldaLor.Backend;
using SeldaLor.Models;
using SeldaLor.ViewModels;
using Windows.UI.Xaml.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeldaLor.Tests
{
    /// <summary>
    /// Starts the stand-in backend once, reached through HTTP_PROXY, with local settings in a new
    /// folder; notes what the SDK answers before setup and with bad keys, then sets it up.
    /// </summary>
    internal static class Stage
    {
        public const string AppKey = "sample-app-key";
        /// <summary>
        /// The static initializer runs once per process, so PrepareAsync runs a single time and
        /// every ReadyAsync returns this same task, including any failure.
        /// </summary>
        private static readonly Task Ready = PrepareAsync();

        public static int RatingBeforeSetup, UniversalAdBeforeSetup, ContentAdBeforeSetup, GameAdBeforeSetup;
        public static DefaultResult UnknownKeySetup, EmptyKeySetup, Setup;

        public static Task ReadyAsync() => Ready;

        /// <summary>
        /// Throws if no request on that path was recorded or if the field is not a number.
        /// </summary>
        public static int LastSent(string path, string name) => int.Parse(BackendServer.Received.Last(r => r.Path == path).Form[name]);

        private static async Task PrepareAsync()
        {
            // A fresh temporary folder keeps settings from earlier runs out of the counter and
            // install date.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            // Port 0 lets the system pick a free port. The real address is read from Urls after
            // the backend starts and is set as HTTP_PROXY.
            var backend = BackendServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await backend.StartAsync();
            Environment.SetEnvironmentVariable("HTTP_PROXY", backend.Urls.First());

            // These calls run before any SetupAsync, so they record how the SDK answers while it
            // is not set up.
            RatingBeforeSetup = (await ApplicationManagerClass.IsRatingReviewedAsync()).ErrorCode;
            var tcs = new TaskCompletionSource<DefaultResult>();
            new UniversalGoogleAdViewModel().Init(new WebView(), new GameAdRequestCommand { ChannelId = "channel" }, tcs, null, null);
            UniversalAdBeforeSetup = (await tcs.Task).ErrorCode;
            tcs = new TaskCompletionSource<DefaultResult>();
            new GoogleContentAdViewModel().Init(new WebView(), "http://ads.example", "client", "slot", tcs, new AdOptions(), null);
            ContentAdBeforeSetup = (await tcs.Task).ErrorCode;
            tcs = new TaskCompletionSource<DefaultResult>();
            new GoogleGameAdViewModel().Init(new WebView(), "code", tcs, new GameAdOptions(), null);
            GameAdBeforeSetup = (await tcs.Task).ErrorCode;

            // The bad keys are tried before the good one, so the SDK ends up set up with AppKey.
            UnknownKeySetup = await ApplicationManagerClass.SetupAsync("unknown-app-key");
            EmptyKeySetup = await ApplicationManagerClass.SetupAsync(string.Empty);
            Setup = await ApplicationManagerClass.SetupAsync(AppKey);
        }
    }
}
