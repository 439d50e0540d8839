/*
 * Checks what SDK setup leaves behind: the answers Stage recorded for bad and good keys, and a
 * start counter and install date that are kept in local settings and sent with each init request.
 * It also covers the follow-up requests sent in the background after setup and the rating prompt,
 * which is shown only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using SeldaLor.Backend;
using Xunit;

namespace SeldaLor.Tests
{
    public class SetupTests
    {
        [Fact]
        public async Task SetupTakesTheBackendsTokenAndCountsEachStartInLocalSettings()
        {
            await Stage.ReadyAsync();
            Assert.Equal(401, Stage.UnknownKeySetup.ErrorCode);
            Assert.Equal(401, Stage.EmptyKeySetup.ErrorCode);
            Assert.True(Stage.Setup.ReturnValue);
            Assert.True(ApplicationManagerClass.SetupCompletedSuccessfully);
            Assert.Equal("http://api.gameportal.example/pay/apply", ApplicationManagerClass.AppInfo.Payment.Url);

            // LastSent parses the field of the latest recorded init request, so this is the
            // counter that Stage's setup sent.
            var counter = Stage.LastSent("init", "counter");
            var appsFlyer = BackendServer.Received.Count(r => r.Path == "init/appsflyer");
            // Set before the second setup so that its background work sends it as 'cid'.
            Environment.SetEnvironmentVariable("STORE_CAMPAIGN_ID", "campaign-7");
            Assert.True((await ApplicationManagerClass.SetupAsync(Stage.AppKey)).ReturnValue);
            Assert.Equal(counter + 1, Stage.LastSent("init", "counter"));
            // Local settings live in a single settings.json under the temporary XDG_DATA_HOME
            // folder that Stage created. Each key maps to an array whose second entry holds the
            // value.
            var file = Directory.GetFiles(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "settings.json", SearchOption.AllDirectories).Single();
            var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file));
            Assert.Equal((counter + 1).ToString(), stored["Counter"][1]);
            Assert.Equal(stored["InstallDate"][1], BackendServer.Received.Last(r => r.Path == "init").Form["installdate"]);

            // The market call runs after setup without being awaited; the campaign id and the
            // AppsFlyer data follow it.
            for (int i = 0; i < 100 && BackendServer.Received.Count(r => r.Path == "init/appsflyer") == appsFlyer; i++)
            {
                await Task.Delay(50);
            }
            Assert.Contains(BackendServer.Received, r => r.Path == "init/cid" && r.Form["cid"] == "campaign-7");
            Assert.Contains(BackendServer.Received, r => r.Path == "init/appsflyer" && r.Form["appid"] == "af-" + Stage.AppKey);
            Assert.Contains(BackendServer.Received, r => r.Path == "track/event");
        }

        [Fact]
        public async Task RatingIsAskedBeforeItIsSentOnce()
        {
            await Stage.ReadyAsync();
            Assert.Equal(100, Stage.RatingBeforeSetup);
            // After setup, asking before any prompt answers error code 0xFFFFFF. Showing the
            // prompt once marks it reviewed with Tag 1, and showing it again returns false.
            Assert.Equal(0xFFFFFF, (await ApplicationManagerClass.IsRatingReviewedAsync()).ErrorCode);
            Assert.True((await ApplicationManagerClass.ShowRatingReviewAsync()).ReturnValue);
            var reviewed = await ApplicationManagerClass.IsRatingReviewedAsync();
            Assert.True(reviewed.ReturnValue);
            Assert.Equal(1, reviewed.Tag);
            Assert.False((await ApplicationManagerClass.ShowRatingReviewAsync()).ReturnValue);
        }
    }
}
