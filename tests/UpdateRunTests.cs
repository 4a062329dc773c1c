/*
 * Checks of what an update run leaves on disk and reports: cleanup options applied to files
 * already in the install folder, an artifact whose hash no longer matches, and a missing manifest.
 * Each test publishes through Stage (or doesn't), starts the scene and checks files, screen text
 * and PatcherFailure events.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLIX.Updater.Configuration;
using Xunit;

namespace Updater.Tests
{
    public class UpdateRunTests
    {
        private static readonly Dictionary<string, string> Files = new Dictionary<string, string> { ["Game/game.txt"] = "v2" };

        /// <summary>
        /// None keeps both files; DeleteWriteable removes old.txt but keeps the read-only file;
        /// DeleteAll removes both. In every case Saves is kept by IgnorePath.
        /// </summary>
        [Theory]
        [InlineData(CleanupOptions.None, true, true)]
        [InlineData(CleanupOptions.DeleteWriteable, false, true)]
        [InlineData(CleanupOptions.DeleteAll, false, false)]
        public void CleanupKeepsWhatItsOptionSaysAndIgnorePath(CleanupOptions cleanup, bool writeableKept, bool readOnlyKept)
        {
            using (var stage = new Stage())
            {
                stage.Publish(Files);
                Directory.CreateDirectory(Path.Combine(stage.InstallPath, "Saves"));
                File.WriteAllText(Path.Combine(stage.InstallPath, "Saves", "save.dat"), "save");
                File.WriteAllText(Path.Combine(stage.InstallPath, "old.txt"), "old");
                File.WriteAllText(Path.Combine(stage.InstallPath, "locked.txt"), "locked");
                // The read-only flag is what separates the two delete options.
                new FileInfo(Path.Combine(stage.InstallPath, "locked.txt")).IsReadOnly = true;

                stage.Start(scene =>
                {
                    scene.Config.ConfigData.Cleanup = cleanup;
                    scene.Config.ConfigData.IgnorePath = "Saves";
                });

                Assert.True(stage.RunUpdate());
                Assert.Equal("v2", File.ReadAllText(Path.Combine(stage.InstallPath, "Game", "game.txt")));
                Assert.True(File.Exists(Path.Combine(stage.InstallPath, "Saves", "save.dat")));
                Assert.Equal(writeableKept, File.Exists(Path.Combine(stage.InstallPath, "old.txt")));
                Assert.Equal(readOnlyKept, File.Exists(Path.Combine(stage.InstallPath, "locked.txt")));
            }
        }

        [Fact]
        public void WrongMD5FailsAfterTheRetriesAndLeavesTheUpdatePending()
        {
            using (var stage = new Stage())
            {
                stage.Publish(Files);
                // Appending bytes after Publish leaves the manifest's MD5 describing the original
                // bytes, so the downloaded file never matches.
                File.AppendAllText(Path.Combine(stage.Site, "artifact.zip"), "tampered");
                stage.Start();

                Assert.False(stage.RunUpdate());
                // The third attempt must show before the run reports failure.
                Assert.Contains("Attempt 3/3", stage.Screen);
                Assert.True(LANNOLIX.Updater.Updater.Instance.IsUpdatePending);
                Assert.Contains("Hash mismatch", (string)stage.Events.Single(e => (string)e["event_name"] == "PatcherFailure")["message"]);
                // No Game folder means nothing from the bad artifact was installed.
                Assert.False(Directory.Exists(Path.Combine(stage.InstallPath, "Game")));
            }
        }

        [Fact]
        public void MissingManifestFails()
        {
            using (var stage = new Stage())
            {
                // Nothing is published, so manifest.json does not exist and the server answers
                // 404.
                stage.Start();

                Assert.False(stage.RunUpdate());
                Assert.Contains("404", (string)stage.Events.Single(e => (string)e["event_name"] == "PatcherFailure")["message"]);
                // The run stops at the manifest and never shows the downloading status.
                Assert.DoesNotContain("Status text: Downloading", stage.Screen);
            }
        }
    }
}
