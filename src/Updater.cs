/*
 * Fetches a JSON manifest, the background images and release notes it lists, then downloads a
 * zipped build and installs it, reporting status, progress and results through events and
 * properties. ApplyUpdate steps RunUpdate by hand and turns an exception from its code into a
 * failed result. RunUpdate yields to Download for each file, and Download leaves its outcome in
 * the shared fields stepResult and stepData, which RunUpdate reads right after each yield, so only
 * one run may be in flight at a time. A marker file holding the installed artifact's MD5 lets a
 * later run skip an unchanged build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using LANNOLIX.Updater.Analytics;
using LANNOLIX.Updater.Configuration;
using LANNOLIX.Updater.IO;
using LANNOLIX.Updater.Manifest;
using LANNOLIX.Updater.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace LANNOLIX.Updater
{
    /// <summary>
    /// Scene singleton that runs the update: the manifest, the background art and release notes, then
    /// the artifact's download and its install into the configured path.
    /// </summary>
    public class Updater : MonoBehaviour
    {
        /// <summary>
        /// RunUpdate raises these in this order; a run that finds the build already installed stops
        /// after ReleaseNotes.
        /// </summary>
        public enum Status
        {
            RetrievingBackground, ReleaseNotes, Downloading, Applying
        }

        /// <summary>
        /// Written into the install folder after a successful install; its text is compared with
        /// the MD5 of the manifest's artifact.
        /// </summary>
        private const string InstalledMD5FileName = "installed.md5";

        [SerializeField]
        private ScriptableConfigurationData configuration;

        private readonly FileDirectoryResolver fileDirectoryResolver = new FileDirectoryResolver();
        /// <summary>
        /// Holds the outcome of the latest Download and is overwritten by each step; stepData stays
        /// null unless the request's handler stored the response bytes.
        /// </summary>
        private UpdaterResult stepResult;
        private byte[] stepData;

        public static Updater Instance { get; private set; }
        /// <summary>
        /// Null without a configuration asset; RunUpdate then throws at the manifest URL, and
        /// ApplyUpdate reports that as a failure.
        /// </summary>
        public ConfigurationData ConfigurationData => configuration != null ? configuration.ConfigData : null;
        public float Progress { get; private set; }
        public bool IsBusy { get; private set; }
        /// <summary>
        /// Set at the start of each run and cleared only by an install or a matching marker, so it
        /// stays true after any failure.
        /// </summary>
        public bool IsUpdatePending { get; private set; }

        public event Action<Status> OnStatusChanged;
        public event Action<ReleaseNotes> OnReleaseNotesAvailable;
        public event Action<Texture> OnBackgroundTextureAvailable;

        private void Awake()
        {
            // A second Updater removes only this component, not its object, and the first one
            // stays Instance.
            if (Instance != null)
            {
                DestroyImmediate(this);
                return;
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// IsBusy stays set until onComplete has run, so a reader sees the result and IsUpdatePending
        /// together.
        /// </summary>
        public IEnumerator ApplyUpdate(Action<UpdaterResult> onComplete)
        {
            IsBusy = true;
            IsUpdatePending = true;
            Progress = 0f;

            UpdaterResult result = null;
            IEnumerator run = RunUpdate(runResult => result = runResult);
            // MoveNext sits inside the try and the yield sits outside it, because C# does not
            // allow yield return inside a try block that has a catch clause.
            while (result == null)
            {
                try
                {
                    if (!run.MoveNext())
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    // Only exceptions from RunUpdate's own code land here; the enumerators it
                    // yields, such as Download, are stepped by whoever runs this coroutine.
                    result = Failure(e.Message, e.StackTrace);
                    break;
                }

                yield return run.Current;
            }

            onComplete?.Invoke(result);
            IsBusy = false;
        }

        private IEnumerator RunUpdate(Action<UpdaterResult> onComplete)
        {
            if (AnalyticsManager.Instance != null)
            {
                // Analytics is set up before anything is fetched, and only when a manager exists.
                yield return AnalyticsManager.Instance.Initialize();
            }

            ConfigurationData config = ConfigurationData;
            // The manifest has no checksum to verify, and a failed fetch ends the run with the
            // download's own result.
            yield return Download(0, config.ManifestUrl, null);
            if (!stepResult.Success)
            {
                onComplete(stepResult);
                yield break;
            }
            UpdaterManifest manifest = JsonConvert.DeserializeObject<UpdaterManifest>(Encoding.UTF8.GetString(stepData));

            OnStatusChanged?.Invoke(Status.RetrievingBackground);
            // A null image list counts as empty. Each image is fetched in turn against its MD5,
            // and a failed one is only logged.
            foreach (UpdaterManifest.AssetInfo image in manifest.BackgroundImages ?? new List<UpdaterManifest.AssetInfo>())
            {
                yield return Download(1, image.Url, image.MD5);
                // 2x2 is only the initial size; a successful LoadImage replaces it with the
                // image's own size.
                var texture = new Texture2D(2, 2) { name = Path.GetFileName(image.Url) };
                if (stepResult.Success && texture.LoadImage(stepData))
                {
                    OnBackgroundTextureAvailable?.Invoke(texture);
                }
                else
                {
                    Debug.LogError("Failed to retrieve background image " + image.Url + ": " + stepResult.Error?.ErrorMessage);
                }
            }

            OnStatusChanged?.Invoke(Status.ReleaseNotes);
            // Notes are fetched only for the configured locale's key; a missing key skips them
            // silently, and a failed fetch is only logged.
            if (manifest.ReleaseNotes != null && manifest.ReleaseNotes.TryGetValue(config.Locale, out string notesUrl))
            {
                yield return Download(2, notesUrl, null);
                if (stepResult.Success)
                {
                    OnReleaseNotesAvailable?.Invoke(JsonConvert.DeserializeObject<ReleaseNotes>(Encoding.UTF8.GetString(stepData)));
                }
                else
                {
                    Debug.LogError("Failed to retrieve release notes " + notesUrl + ": " + stepResult.Error.ErrorMessage);
                }
            }

            string installPath = Path.GetFullPath(config.InstallPath);
            string installedMD5Path = Path.Combine(installPath, InstalledMD5FileName);
            // This is an exact, case-sensitive text comparison, and the marker written after a
            // successful install matches it exactly.
            if (File.Exists(installedMD5Path) && File.ReadAllText(installedMD5Path) == manifest.CompressedArtifact.MD5)
            {
                Debug.Log("Artifact " + manifest.CompressedArtifact.MD5 + " is already installed at " + installPath);
                IsUpdatePending = false;
                Progress = 1f;
                onComplete(new UpdaterResult() { Success = true, Progress = Progress });
                yield break;
            }

            OnStatusChanged?.Invoke(Status.Downloading);
            // Only this step feeds Progress, so Progress follows the artifact download alone, and
            // the smaller fetches leave it at 0.
            yield return Download(3, manifest.CompressedArtifact.Url, manifest.CompressedArtifact.MD5, followProgress: true);
            if (!stepResult.Success)
            {
                onComplete(stepResult);
                yield break;
            }

            OnStatusChanged?.Invoke(Status.Applying);
            // Runs synchronously: extraction, cleanup and copying all happen inside the current
            // frame.
            UpdaterResult installResult = Install(stepData, installPath, config);
            if (installResult.Success)
            {
                // Written only after every file has been copied, so a failed install never records
                // this MD5 and the next run downloads again.
                File.WriteAllText(installedMD5Path, manifest.CompressedArtifact.MD5);
                IsUpdatePending = false;
                Progress = 1f;
            }
            onComplete(installResult);
        }

        /// <summary>
        /// Leaves the task's result in stepResult and the downloaded bytes in stepData.
        /// </summary>
        private IEnumerator Download(int id, string url, string md5, bool followProgress = false)
        {
            // Cleared first, so a failed step leaves null rather than the previous step's bytes.
            stepData = null;
            var task = new SendWebRequest(id, url, UnityWebRequest.Get, webRequest =>
            {
                // Copies the response bytes into the shared field, for RunUpdate to read after the
                // yield.
                stepData = webRequest.downloadHandler.data;
                return new UpdaterResult() { Success = true, Progress = 1f };
            }, md5);

            IEnumerator execute = task.Execute(result => stepResult = result);
            // Stepping the task by hand lets Progress be sampled between its steps; with
            // followProgress, a task at 0.4 sets Progress to 0.4.
            while (execute.MoveNext())
            {
                if (followProgress)
                {
                    Progress = task.Progress;
                }
                yield return execute.Current;
            }
        }

        private UpdaterResult Install(byte[] artifact, string installPath, ConfigurationData config)
        {
            // A fresh folder for each call under the system temp path; the N format gives the
            // GUID's 32 digits without hyphens.
            string stagingPath = Path.Combine(Path.GetTempPath(), "updater-staging-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The whole archive is extracted before Cleanup runs, so a corrupt zip throws
                // before anything in the install folder is deleted.
                ZipFile.ExtractToDirectory(new MemoryStream(artifact), stagingPath);
                Cleanup(installPath, config);

                foreach (string file in Directory.GetFiles(stagingPath, "*", SearchOption.AllDirectories))
                {
                    // The path relative to staging keeps the folder layout: staging/Data/a.bin
                    // goes to installPath/Data/a.bin.
                    FileDirectoryResolverResult copyResult = fileDirectoryResolver.CreatePathAndCopyFile(file, Path.Combine(installPath, Path.GetRelativePath(stagingPath, file)));
                    if (copyResult.status != IO.Status.Success)
                    {
                        // The first failed copy ends the install, and the files copied before it
                        // stay in place.
                        return Failure(copyResult.caughtException?.Message ?? copyResult.ToString(), null);
                    }
                }

                return new UpdaterResult() { Success = true, Progress = 1f };
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return Failure(e.Message, e.StackTrace);
            }
            finally
            {
                // Runs on success, on an early failure return and on an exception alike, removing
                // the staging folder in each case.
                if (Directory.Exists(stagingPath))
                {
                    Directory.Delete(stagingPath, recursive: true);
                }
            }
        }

        /// <summary>
        /// None keeps every file; DeleteWriteable deletes those that are not read-only; DeleteAll deletes
        /// them all. Files under IgnorePath, relative to the install path, are always kept.
        /// </summary>
        private void Cleanup(string installPath, ConfigurationData config)
        {
            if (config.Cleanup == CleanupOptions.None || !Directory.Exists(installPath))
            {
                return;
            }

            // Made absolute against the install folder, with any trailing separator trimmed: an
            // IgnorePath of Saves/ becomes …/install/Saves, and the prefix test below then matches
            // …/install/Saves/x.dat but not …/install/SavesOld/x.dat.
            string ignorePath = string.IsNullOrEmpty(config.IgnorePath) ? null
                : Path.GetFullPath(Path.Combine(installPath, config.IgnorePath)).TrimEnd(Path.DirectorySeparatorChar);
            foreach (string file in Directory.GetFiles(installPath, "*", SearchOption.AllDirectories))
            {
                var fileInfo = new FileInfo(file);
                // The equality test covers an IgnorePath that names a single file.
                bool isIgnored = ignorePath != null && (file == ignorePath || file.StartsWith(ignorePath + Path.DirectorySeparatorChar));
                if (isIgnored || (config.Cleanup == CleanupOptions.DeleteWriteable && fileInfo.IsReadOnly))
                {
                    continue;
                }

                // Read-only is cleared first because deleting a read-only file throws
                // UnauthorizedAccessException, and DeleteAll reaches this line for such files.
                // Only files are removed; directories stay.
                fileInfo.IsReadOnly = false;
                fileInfo.Delete();
            }
        }

        private UpdaterResult Failure(string message, string stackTrace)
        {
            // Keeps the current Progress, so a failure reports how far the run had got.
            return new UpdaterResult() { Success = false, Progress = Progress, Error = new UpdaterError() { ErrorMessage = message, StackTrace = stackTrace } };
        }
    }
}
