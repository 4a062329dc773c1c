/*
 * End-to-end checks of the updater scene. Each test builds a Stage, publishes content to its local
 * UpdateServer, starts the scene and runs engine frames until the captured console text, read as
 * the screen, shows the expected outcome. Assertions then check that text with substring and regex
 * matches, and also check files under the install folder and the analytics events the server
 * received. Commands typed into the scene, such as retry, play, support, notes and quit, drive the
 * buttons. Publish comes before Start whenever the run needs content, and Start comes before
 * RunUpdate or RunUntil.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityStandIn;
using UpdateServerStandIn;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// One test a job, through the scene that the player builds, against the stand-in server.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Two entries, one of them nested, so the install has to create a subfolder; the content
        /// of game.txt is what the tests read back to prove the install happened.
        /// </summary>
        private static readonly Dictionary<string, string> Files = new Dictionary<string, string> { ["Game/game.txt"] = "v2", ["readme.txt"] = "hi" };

        [Fact]
        public void UpdateRunInstallsAndASecondStartDownloadsNothing()
        {
            using (var stage = new Stage())
            {
                stage.Publish(Files);
                stage.Start();

                Assert.True(stage.RunUpdate());
                // Each (.|\n)* lets the match run across lines, so the pattern fixes the order:
                // checking, downloading, installing, a full meter, ready, then Play switched on.
                Assert.Matches("Checking for updates(.|\n)*Downloading update(.|\n)*Installing update(.|\n)*Percentage text: 100.0%(.|\n)*Ready to play!(.|\n)*Play on", stage.Screen);
                Assert.Equal("v2", File.ReadAllText(Path.Combine(stage.InstallPath, "Game", "game.txt")));

                // With the artifact gone from the site a second download could not succeed, so a
                // successful second run without any download line shows nothing new was fetched.
                File.Delete(Path.Combine(stage.Site, "artifact.zip"));
                // Start replaces the screen buffer, so the assertions below see only the second
                // run's output.
                stage.Start();

                Assert.True(stage.RunUpdate());
                Assert.DoesNotContain("Downloading update", stage.Screen);
                Assert.Contains("Play on", stage.Screen);
            }
        }

        [Fact]
        public void FailureShowsTheErrorAndRetryRunsAgainFromZero()
        {
            using (var stage = new Stage())
            {
                // The manifest's MD5 is computed from these same three bytes, so only the
                // artifact's content is bad.
                stage.Publish(Files, artifact: new byte[] { 1, 2, 3 });
                stage.Start();

                Assert.False(stage.RunUpdate());
                Assert.Contains("ErrorPopup shown", stage.Screen);
                Assert.Contains("ErrorTitle text: Something went wrong", stage.Screen);
                Assert.Contains("ErrorMessage text: The update could not be completed.", stage.Screen);
                Assert.Contains("Meter State = -1", stage.Screen);
                Assert.Contains("Retry on", stage.Screen);

                // Good content is republished before the retry so that the second attempt can
                // succeed.
                stage.Publish(Files);
                // Only text written after this offset belongs to the retry, so output from the
                // failed run cannot satisfy the checks below.
                int retryAt = stage.Screen.Length;
                stage.Scene.Type("retry");
                stage.RunUntil(() => stage.Screen.Substring(retryAt).Contains("Ready to play!"));

                string retry = stage.Screen.Substring(retryAt);
                Assert.Contains("ErrorPopup hidden", retry);
                string beforeDownload = retry.Substring(0, retry.IndexOf("Downloading update"));
                // Every percentage shown before the download starts must read 0.0, which shows the
                // retry reset the meter instead of carrying over the failed run's value.
                Assert.All(Regex.Matches(beforeDownload, @"Percentage text: (.*)%").Select(m => m.Groups[1].Value), fill => Assert.Equal("0.0", fill));
                Assert.Contains("Meter State = 1", retry);
            }
        }

        [Fact]
        public void PlayWithoutAnAppReportsTheException()
        {
            using (var stage = new Stage())
            {
                stage.Publish(Files);
                stage.Start();
                Assert.True(stage.RunUpdate());

                // No launch app is given here, so play must leave the engine running and send
                // exactly one PatcherException event with an exception_type.
                stage.Scene.Type("play");

                Assert.False(Engine.IsQuitting);
                Assert.NotNull(stage.Events.Single(e => (string)e["event_name"] == "PatcherException")["exception_type"]);
            }
        }

        [Fact]
        public void PlayStartsTheNamedAppWithItsArgumentsAndQuits()
        {
            using (var stage = new Stage())
            {
                stage.Publish(Files);
                string player = Path.Combine(stage.Folder, "player");
                // Copies the whole test output folder so the player can run as its own process
                // from a separate copy.
                foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
                {
                    string copy = Path.Combine(player, Path.GetRelativePath(AppContext.BaseDirectory, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy, true);
                }
                foreach (string settings in new[] { "settings.json", "Resources/Config.json" })
                {
                    string path = Path.Combine(player, settings);
                    File.WriteAllText(path, File.ReadAllText(path).Replace("127.0.0.1:8085", "127.0.0.1:" + stage.Port));
                }
                // touch creates the file named by its argument, so the file existing afterwards
                // proves the app was started with the given arguments.
                string launched = Path.Combine(stage.Folder, "launched");
                // Redirected input and output let the test read the player's screen lines and type
                // play into it.
                var start = new ProcessStartInfo("dotnet") { WorkingDirectory = stage.Folder, RedirectStandardInput = true, RedirectStandardOutput = true };
                foreach (string arg in new[] { Path.Combine(player, "Player.dll"), "--launchAppAt", "touch", "--launchAppWithArgs", launched })
                {
                    start.ArgumentList.Add(arg);
                }

                using (Process process = Process.Start(start))
                using (new System.Threading.Timer(_ => process.Kill(), null, 30000, -1))
                {
                    string line;
                    // Skips output until the Play button is on; if the output closes first the
                    // loop ends on null and the assertions below fail.
                    while ((line = process.StandardOutput.ReadLine()) != null && line != "[screen] Play on")
                    {
                    }
                    process.StandardInput.WriteLine("play");

                    // ReadToEnd returns only once the process closes its output, so the quit line
                    // must be there by then.
                    Assert.Contains("[screen] application quit", process.StandardOutput.ReadToEnd());
                    Assert.True(process.WaitForExit(10000));
                }
                Assert.True(File.Exists(launched));
                // The quit event must be the last one the server received.
                Assert.Equal("PatcherQuit", (string)stage.Events.Last()["event_name"]);
            }
        }

        [Fact]
        public void SupportOpensTheSupportUrl()
        {
            using (var stage = new Stage())
            {
                // The change hook runs before the scene is switched on, so the support URL is in
                // place before anything reads it.
                stage.Start(scene => scene.Config.ConfigData.SupportUrl = "https://support.invalid/help");
                // Nothing is published, so this run fails; its result is ignored because the
                // support button is checked either way.
                stage.RunUpdate();

                stage.Scene.Type("support");

                Assert.Contains("open URL https://support.invalid/help", stage.Screen);
                Assert.Equal("PatcherSupport", (string)stage.Events.Last()["event_name"]);
            }
        }

        [Fact]
        public void ReleaseNotesPanelShowsTheNotesAndItsButtonOpensAndClosesIt()
        {
            using (var stage = new Stage())
            {
                stage.Publish(Files);
                stage.Start();
                stage.RunUpdate();
                // The notes panel shows version, date, each header with its line items, then the
                // support text, and afterwards the Notes button is switched on.
                Assert.Matches("NotesVersion text: 2.0.1(.|\n)*NotesDate text: 2026-12-24(.|\n)*Header text: Fixed(.|\n)*LineItem text: Crash on start(.|\n)*SupportInfo text: Ask support(.|\n)*Notes on", stage.Screen);

                stage.Scene.Type("notes");
                stage.RunUntil(() => stage.Screen.Contains("NotesCanvas faded in"));
                // The second press is checked only against text written after the panel finished
                // fading in.
                int openedAt = stage.Screen.Length;
                stage.Scene.Type("notes");
                stage.RunUntil(() => stage.Screen.Substring(openedAt).Contains("NotesCanvas faded out"));
            }
        }

        [Fact]
        public void BackgroundImageReachesTheArtViewWhichFadesIn()
        {
            using (var stage = new Stage())
            {
                stage.Publish(Files);
                stage.Start();

                stage.RunUntil(() => stage.Screen.Contains("Background faded in"));
                Assert.Matches("Background shown(.|\n)*Background image background.png 40x30", stage.Screen);
            }
        }

        [Fact]
        public void AnalyticsEventsCarryTheStandardFieldsAndOneSession()
        {
            using (var stage = new Stage())
            {
                stage.Publish(Files);
                stage.Start();
                stage.RunUpdate();

                stage.Scene.Type("quit");

                List<JObject> events = stage.Events;
                // Exactly three events in this order: startup, success after the update, and quit
                // after the typed quit.
                Assert.Equal(new[] { "PatcherStartup", "PatcherSuccess", "PatcherQuit" }, events.Select(e => (string)e["event_name"]));
                Assert.All(events, e => Assert.All(new[] { "timestamp", "app_name", "app_version", "server_type", "build_version", "platform", "session_id" },
                    field => Assert.False(string.IsNullOrEmpty((string)e[field]), field)));
                Assert.Equal("1.0.0", (string)events[0]["app_version"]);
                // Every event carries the same session id.
                Assert.Single(events.Select(e => (string)e["session_id"]).Distinct());
            }
        }

        [Fact]
        public void ConnectivityWarningShowsWhileTheCheckFailsAndHidesOnceItPasses()
        {
            // This port has no listener yet, so the connectivity check fails until a second
            // UpdateServer is started on it below.
            int port = Stage.FreePort();
            using (var stage = new Stage())
            {
                stage.Start(connectivityUrl: $"http://127.0.0.1:{port}/");
                stage.RunUntil(() => stage.Screen.Contains("ConnectivityWarning shown"));

                // The server stays up until the warning is seen hidden, then is disposed before
                // the stage.
                using (new UpdateServer(port, stage.Site))
                {
                    stage.RunUntil(() => stage.Screen.Contains("ConnectivityWarning hidden"));
                }
            }
        }

        [Fact]
        public void WindowIsSizedAndShowsTheVersionAndTheLocalizedImage()
        {
            using (var stage = new Stage())
            {
                stage.Start();
                // Nothing is published; these checks need only the first frame after the scene is
                // switched on.
                Engine.RunFrame();

                Assert.Contains("window size 713x525 Windowed", stage.Screen);
                Assert.Contains("AppVersion text: 1.0.0", stage.Screen);
                Assert.Contains("Logo image logo_en", stage.Screen);
                Assert.Contains("Updater kept across scene loads", stage.Screen);
            }
        }
    }
}
