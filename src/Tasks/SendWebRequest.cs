/*
 * Updater task that downloads one URL with retries, an idle timeout and optional MD5 verification,
 * then reports an UpdaterResult through a callback. Each attempt builds a fresh request through
 * the supplied factory. It polls that request every frame to track progress and aborts it if no
 * bytes arrive within the timeout. It then checks for errors, missing data and a hash mismatch. On
 * success the optional content processor replaces the result; on failure the task waits out the
 * cooldown and tries again until the attempts run out.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using LANNOLIX.Updater.Tasks.Interface;
using UnityEngine;
using UnityEngine.Networking;

namespace LANNOLIX.Updater.Tasks
{
    public class SendWebRequest : IUpdaterTask
    {
        private float timeout;
        private int numAttempts;
        private float cooldownSeconds;
        private string url;
        private string md5HashString;
        private Func<string, UnityWebRequest> createWebRequest;
        private Func<UnityWebRequest, UpdaterResult> processWebRequestContent;

        public int Id { get; private set; }
        public float Progress { get; private set; }

        public SendWebRequest(int id, string url, Func<string, UnityWebRequest> createWebRequest, Func<UnityWebRequest, UpdaterResult> processWebRequestContent, string md5HashString = null, float timeout = 30f, int numAttempts = 3, float cooldownSeconds = 1f)
        {
            Id = id;

            this.url = url;
            this.md5HashString = md5HashString;
            // A timeout of 0 disables the idle check, at least one attempt is always made, and the
            // cooldown is never below 0.1 seconds.
            this.timeout = Math.Max(0, timeout);
            this.numAttempts = Math.Max(1, numAttempts);
            this.cooldownSeconds = Math.Max(0.1f, cooldownSeconds);
            this.createWebRequest = createWebRequest;
            this.processWebRequestContent = processWebRequestContent;
        }

        public IEnumerator Execute(Action<UpdaterResult> onComplete)
        {
            Progress = 0.0f;
            var updaterResult = new UpdaterResult();

            for (var attempt = 0; attempt < numAttempts && !updaterResult.Success; ++attempt)
            {
                UnityWebRequest webRequest = createWebRequest(url);
                UnityWebRequestAsyncOperation asyncOperation = webRequest.SendWebRequest();

                yield return null;

                float timeSpentIdle = 0.0f;
                ulong downloadedByteCount = 0;
                while (!asyncOperation.isDone)
                {
                    if (timeout > 0.0f)
                    {
                        // A byte count that has not grown, or has gone backward, counts as idle
                        // time, and any growth resets the idle timer. Example: with a 30 second
                        // timeout, thirty seconds without new bytes aborts the request, which then
                        // completes as an error.
                        if (webRequest.downloadedBytes < downloadedByteCount ||
                           (webRequest.downloadedBytes - downloadedByteCount == 0))
                        {
                            timeSpentIdle += Time.deltaTime;
                            if (timeSpentIdle >= timeout)
                            {
                                webRequest.Abort();
                            }
                        }
                        else
                        {
                            timeSpentIdle = 0.0f;
                            downloadedByteCount = webRequest.downloadedBytes;
                            // Progress only rises within an attempt and is updated only when new
                            // bytes arrive.
                            Progress = Mathf.Clamp01(Mathf.Max(Progress, asyncOperation.progress));
                        }
                    }

                    yield return null;
                }

                bool success = true;
                // An empty body counts as a failure even when the status code reports success.
                if (webRequest.isNetworkError || webRequest.isHttpError || webRequest.downloadedBytes == 0)
                {
                    success = false;
                    updaterResult.Error = new UpdaterError() { ErrorMessage = $"[({Id}){GetType()}] {webRequest.error}" };
                }
                else if ((webRequest.downloadHandler == null) ||
                         (webRequest.downloadHandler.data == null))
                {
                    success = false;
                    updaterResult.Error = new UpdaterError() { ErrorMessage = $"[({Id}){GetType()}] Invalid web request data." };
                }
                else if (!string.IsNullOrEmpty(md5HashString))
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        // Produces a lowercase hex digest without dashes, so the expected hash
                        // must be lowercase hex to match.
                        string md5Hash = BitConverter.ToString(md5.ComputeHash(webRequest.downloadHandler.data)).Replace("-", string.Empty).ToLower();
                        Debug.Log($"Verifying MD5 Hash ({Id} - {url}): {md5Hash}");

                        if (md5Hash != md5HashString)
                        {
                            success = false;
                            updaterResult.Error = new UpdaterError() { ErrorMessage = $"[({Id}){GetType()}] Validation failed. Hash mismatch! Expected '{md5HashString}' but found '{md5Hash}'." };
                        }
                    }
                }

                if (success)
                {
                    Progress = 1.0f;
                    updaterResult.Success = true;
                    updaterResult.Progress = Progress;
                    updaterResult.Error = null;

                    if (processWebRequestContent != null)
                    {
                        updaterResult = processWebRequestContent(webRequest);
                    }

                    // Ends the loop after a successful download even if the content processor
                    // returns a failed result, so processing failures are not retried.
                    attempt = numAttempts;
                }
                else
                {
                    // A failed attempt resets Progress to 0, so anything reading progress sees it
                    // drop before the retry.
                    Progress = 0.0f;
                    updaterResult.Success = false;
                    updaterResult.Progress = Progress;
                    Debug.LogError($"Error! Attempt {attempt + 1}/{numAttempts}: {updaterResult.Error.ErrorMessage}");

                    // No cooldown is waited after the last attempt.
                    if (attempt < numAttempts - 1)
                    {
                        yield return new WaitForSeconds(cooldownSeconds);
                    }
                }

                // The request is disposed at the end of every attempt, after the content processor
                // has read it.
                webRequest.Dispose();
            }

            // Invoked once with the final result, either the last failure or the success result.
            onComplete?.Invoke(updaterResult);
            yield return null;
        }
    }
}
