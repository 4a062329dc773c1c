/*
 * Test fixture that owns a temp folder, an UpdateServer serving its site subfolder on a free
 * loopback port, and the console output captured as the screen. Publish writes content into the
 * site; Start clears the engine, points the console at a fresh buffer, then builds and activates
 * the scene aimed at this server; RunUntil and RunUpdate run engine frames until the screen meets
 * a condition. Dispose restores the console, stops the server and deletes the folder. The assembly
 * attribute turns off parallel tests because the console and Engine are shared static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using LANNOLIX.Updater.Player;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityStandIn;
using UpdateServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Updater.Tests
{
    /// <summary>
    /// A stand-in server on a free port with content the test publishes, the player's scene against it,
    /// and the console, which is the screen, captured.
    /// </summary>
    public sealed class Stage : IDisposable
    {
        /// <summary>
        /// Site and install live under this folder, so deleting it in Dispose removes both.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("stage").FullName;
        public readonly int Port = FreePort();
        public readonly UpdateServer Server;
        public UpdaterScene Scene;
        /// <summary>
        /// Kept from before any Start redirects the console, so Dispose can put it back.
        /// </summary>
        private readonly TextWriter console = Console.Out;
        /// <summary>
        /// Null until Start runs, so reading Screen before Start throws.
        /// </summary>
        private StringWriter screen;

        public Stage()
        {
            Directory.CreateDirectory(Site);
            // The site folder is created first because the server serves files from it.
            Server = new UpdateServer(Port, Site);
        }

        public string Site => Path.Combine(Folder, "site");
        public string InstallPath => Path.Combine(Folder, "install");
        public string Screen => screen.ToString();
        /// <summary>
        /// Parses the server's raw event strings again on every access and returns a new list each
        /// time.
        /// </summary>
        public List<JObject> Events => Server.Events.Select(JObject.Parse).ToList();

        public static int FreePort()
        {
            // Port 0 asks the OS for a free port; stopping the listener frees it for the caller to
            // bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Writes the manifest, an artifact zip of the given files (or the given bytes), a background
        /// image and English release notes.
        /// </summary>
        public void Publish(Dictionary<string, string> files, byte[] artifact = null)
        {
            // With no bytes given, the artifact is a zip of the files built in memory.
            if (artifact == null)
            {
                var zip = new MemoryStream();
                // The archive must be disposed before ToArray so the zip's central directory is
                // written.
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
                {
                    foreach (KeyValuePair<string, string> file in files)
                    {
                        using (var writer = new StreamWriter(archive.CreateEntry(file.Key).Open()))
                        {
                            writer.Write(file.Value);
                        }
                    }
                }
                // MemoryStream.ToArray still works after the archive has closed the stream.
                artifact = zip.ToArray();
            }
            byte[] image = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 40, 0, 0, 0, 30 };
            File.WriteAllBytes(Path.Combine(Site, "artifact.zip"), artifact);
            File.WriteAllBytes(Path.Combine(Site, "background.png"), image);
            File.WriteAllText(Path.Combine(Site, "notes_en.json"), JsonConvert.SerializeObject(new
            {
                Version = "2.0.1",
                Date = "2026-12-24",
                Notes = new[] { new { Header = "Fixed", LineItems = new[] { "Crash on start" } } },
                SupportInfo = "Ask support"
            }));
            string url = $"http://127.0.0.1:{Port}/";
            // The manifest holds URLs on this stage's port and the MD5 of exactly the bytes
            // written above, so any later change to a site file no longer matches its hash.
            File.WriteAllText(Path.Combine(Site, "manifest.json"), JsonConvert.SerializeObject(new
            {
                CompressedArtifact = new { Url = url + "artifact.zip", MD5 = MD5Of(artifact) },
                BackgroundImages = new[] { new { Url = url + "background.png", MD5 = MD5Of(image) } },
                ReleaseNotes = new Dictionary<string, string> { ["en"] = url + "notes_en.json" }
            }));
        }

        /// <summary>
        /// Lowercase hex, 32 characters for the 16-byte MD5 digest.
        /// </summary>
        public static string MD5Of(byte[] data) => Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

        /// <summary>
        /// Builds the player's scene against this stage, lets the caller change it, then switches it on.
        /// </summary>
        public void Start(Action<UpdaterScene> change = null, string connectivityUrl = null)
        {
            Engine.Clear();
            screen = new StringWriter();
            // Synchronized keeps writes from different threads from interleaving inside the
            // buffer.
            Console.SetOut(TextWriter.Synchronized(screen));
            Scene = UpdaterScene.Build(new UpdaterScene.Settings()
            {
                AnalyticsKey = "test-key",
                AnalyticsUri = $"http://127.0.0.1:{Port}{UpdateServer.IntakePath}",
                ConnectivityUrl = connectivityUrl ?? $"http://127.0.0.1:{Port}/"
            });
            // Set after Build but before SetActive, so the scene starts with this server's
            // manifest and the stage's install path.
            Scene.Config.ConfigData.ManifestUrl = $"http://127.0.0.1:{Port}/manifest.json";
            Scene.Config.ConfigData.InstallPath = InstallPath;
            change?.Invoke(Scene);
            Scene.Root.SetActive(true);
        }

        public void RunUntil(Func<bool> condition, double seconds = 15)
        {
            // The condition is checked before each frame, so if it already holds, no frame runs.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                // On timeout the assertion fails and prints the whole screen.
                Assert.True(DateTime.Now < end, "Timed out; the screen shows:\n" + Screen);
                Engine.RunFrame();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Runs until the status line shows the end of the update, then returns whether it succeeded.
        /// </summary>
        public bool RunUpdate()
        {
            RunUntil(() => Screen.Contains("Status text: Ready to play!") || Screen.Contains("Status text: Update failed."));
            // Success when the ready line is present, even if a failed line is there too.
            return Screen.Contains("Status text: Ready to play!");
        }

        public void Dispose()
        {
            // The engine is cleared before the console is restored and the folder is deleted.
            Engine.Clear();
            Console.SetOut(console);
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
