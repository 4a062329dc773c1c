/*
 * Runs the updater screen. On start it resets the UI, wires the play, retry and support buttons,
 * and starts a coroutine that subscribes to Updater events and waits on Updater.ApplyUpdate. While
 * that flag is set, Update feeds Updater progress into the meter every frame. Once the meter stops
 * animating and the Updater is idle, Update settles the screen into success (play enabled) or
 * failure (retry enabled, error popup shown), depending on whether an update is still pending. The
 * completion callback only fills the popup text and sends analytics. The play button launches the
 * app named on the command line and then quits.
 */
using System.Collections;
using System.Diagnostics;
using LANNOLIX.Localization;
using LANNOLIX.Updater.Components.ReleaseNotes;
using LANNOLIX.Updater.Utility;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Lannolix.Analytics;
using LANNOLIX.Updater.Analytics;

namespace LANNOLIX.Updater.Components
{
    public class UpdaterComponent : MonoBehaviour
    {
        [SerializeField] private LocText statusLocText = null;
        [SerializeField] private ReleaseNotesView releaseNotesView = null;
        [SerializeField] private Button playButton = null;
        [SerializeField] private Button retryButton = null;
        [SerializeField] private Button supportButton = null;
        [SerializeField] private MarketingArtView marketingArtView = null;
        [SerializeField] private ErrorPopup errorPopup = null;
        [SerializeField] private MeterController meterController = null;

        /// <summary>
        /// True from the start of ApplyUpdates until Update decides the outcome; it gates the
        /// per-frame meter feed and blocks retry while set.
        /// </summary>
        bool isApplyingUpdates = false;

        void Start()
        {
            statusLocText.SetTextDirect(string.Empty);
            meterController.SetFillAmount(0.0f);
            meterController.SetState(MeterController.MeterState.InProgress);

            playButton.interactable = false;
            playButton.onClick.AddListener(OnPlayButtonClicked);

            retryButton.interactable = false;
            retryButton.onClick.AddListener(OnRetryButtonClicked);

            supportButton.onClick.AddListener(OnSupportButtonClicked);

            // StartCoroutine runs ApplyUpdates synchronously up to its first yield, which sets
            // this back to true before Start returns.
            isApplyingUpdates = false;
            StartCoroutine(ApplyUpdates());
        }

        private IEnumerator ApplyUpdates()
        {
            isApplyingUpdates = true;

            // Subscribing before ApplyUpdate starts lets status, release notes and background
            // images raised during the update reach the UI. The handlers are removed once the
            // update finishes, and again in OnDestroy in case this object dies mid-update.
            Updater.Instance.OnStatusChanged += UpdateInProgressStatus;
            Updater.Instance.OnReleaseNotesAvailable += OnReleaseNotesAvailable;
            Updater.Instance.OnBackgroundTextureAvailable += OnBackgroundTextureAvailable;

            yield return Updater.Instance.ApplyUpdate(OnUpdateComplete);

            Updater.Instance.OnStatusChanged -= UpdateInProgressStatus;
            Updater.Instance.OnReleaseNotesAvailable -= OnReleaseNotesAvailable;
            Updater.Instance.OnBackgroundTextureAvailable -= OnBackgroundTextureAvailable;
        }

        private void UpdateInProgressStatus(Updater.Status status)
        {
            // Status values not listed here leave the current text as it is; background retrieval
            // and release notes both show the checking message.
            switch(status)
            {
            case Updater.Status.RetrievingBackground:
            case Updater.Status.ReleaseNotes:
                statusLocText.SetTextByID("status_checking");
                break;
            case Updater.Status.Downloading:
                statusLocText.SetTextByID("status_downloading");
                break;
            case Updater.Status.Applying:
                statusLocText.SetTextByID("status_applying");
                break;
            }
        }

        private void OnReleaseNotesAvailable(LANNOLIX.Updater.ReleaseNotes releaseNotes)
        {
            // Skips the call when the view already reports itself initialized, so notes delivered
            // again, for example on a retry, do not re-initialize it.
            if (!releaseNotesView.IsInitialized)
            {
                releaseNotesView.Initialize(releaseNotes);
            }
        }

        private void OnBackgroundTextureAvailable(Texture texture)
        {
            // Null textures are dropped. The first valid texture makes the art view appear; later
            // ones are only appended to its rotation.
            if (texture != null)
            {
                marketingArtView.AddMarketingArt(texture);

                if (!marketingArtView.IsShowingArt)
                {
                    marketingArtView.ShowArt();
                }
            }
        }

        private void OnUpdateComplete(UpdaterResult updaterResult)
        {
            // Only the popup text is set here. Update decides whether to show the popup, based on
            // IsUpdatePending.
            if (!updaterResult.Success)
            {
                errorPopup.SetTitle(LocalizationManager.Instance.GetString("error_generic_title"));
                errorPopup.SetMessage(LocalizationManager.Instance.GetString("error_generic_body"));
            }

            SendUpdaterAnalytics(updaterResult);
        }

        private void SendUpdaterAnalytics(UpdaterResult updaterResult)
        {
            // Without an initialized analytics manager, the result is only logged as an error and
            // is not sent.
            if (AnalyticsManager.Instance == null || !AnalyticsManager.Instance.IsInitialized)
            {
                Debug.LogError("Failed to send updater analytics.");
                return;
            }

            if (updaterResult.Success)
            {
                var patcherSuccessEvent = new AnalyticsEventBuilder(AnalyticsEventTypes.PatcherSuccess, "")
                        .Build();

                AnalyticsManager.Instance.SendAnalyticsData(patcherSuccessEvent);
            }
            else
            {
                // The failure event carries progress, error message and stack trace, so Error must
                // be non-null whenever Success is false.
                var patcherFailureEvent = new AnalyticsEventBuilder(AnalyticsEventTypes.PatcherFailure, "")
                        .Add(AnalyticsFieldTypes.UpdaterProgress, updaterResult.Progress.ToString())
                        .Add(AnalyticsFieldTypes.Message, updaterResult.Error.ErrorMessage)
                        .Add(AnalyticsFieldTypes.StackTrace, updaterResult.Error.StackTrace)
                        .Build();

                AnalyticsManager.Instance.SendAnalyticsData(patcherFailureEvent);
            }
        }

        private void Update()
        {
            if (!isApplyingUpdates)
            {
                return;
            }

            // MeterController animates increases and snaps decreases, so a falling progress value
            // shows immediately.
            meterController.SetFillAmount(Updater.Instance.Progress);

            // Waits for both the fill animation and the Updater to finish, so the final state
            // appears only after the bar has visibly caught up.
            if (!(meterController.IsAnimating || Updater.Instance.IsBusy))
            {
                isApplyingUpdates = false;
                // The outcome is judged by whether an update is still pending, not by the result
                // passed to OnUpdateComplete.
                if(!Updater.Instance.IsUpdatePending)
                {
                    statusLocText.SetTextByID("status_success");
                    playButton.interactable = true;
                    retryButton.interactable = false;
                    meterController.SetState(MeterController.MeterState.Success);
                }
                else
                {
                    statusLocText.SetTextByID("status_fail");
                    playButton.interactable = false;
                    retryButton.interactable = true;
                    errorPopup.Show();
                    meterController.SetState(MeterController.MeterState.Fail);
                }
            }
        }

        /// <summary>
        /// Removes the button listeners, and unsubscribes from Updater events if the Updater still
        /// exists, so no callbacks reach this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            playButton.onClick.RemoveListener(OnPlayButtonClicked);
            retryButton.onClick.RemoveListener(OnRetryButtonClicked);
            supportButton.onClick.RemoveListener(OnSupportButtonClicked);

            if (Updater.Instance != null)
            {
                Updater.Instance.OnStatusChanged -= UpdateInProgressStatus;
                Updater.Instance.OnReleaseNotesAvailable -= OnReleaseNotesAvailable;
                Updater.Instance.OnBackgroundTextureAvailable -= OnBackgroundTextureAvailable;
            }
        }

        private void OnPlayButtonClicked()
        {
            // The launch path and arguments come from the updater's own command line. Exceptions
            // from Process.Start are logged and reported to analytics below.
            CommandLineArgs.TryGet("--launchAppAt", out string appPath);
            CommandLineArgs.TryGet("--launchAppWithArgs", out string appArgs);

            try
            {
                Debug.Log("Launching app at: '" + appPath + "' with arguments: '" + appArgs + "'");

                Process appProcess = Process.Start(appPath, appArgs);
                // The updater quits only when a process object is returned; otherwise it stays
                // open with play still enabled.
                if (appProcess != null)
                {
                    Application.Quit();
                }
            }
            catch(System.Exception ex)
            {
                Debug.LogError(ex);

                var patcherExceptionEvent = new AnalyticsEventBuilder(AnalyticsEventTypes.PatcherException, "")
                        .Add(AnalyticsFieldTypes.ExceptionType, ex.GetType().ToString())
                        .Add(AnalyticsFieldTypes.Message, ex.Message)
                        .Add(AnalyticsFieldTypes.StackTrace, ex.StackTrace)
                        .Build();

                if (AnalyticsManager.Instance != null)
                {
                    AnalyticsManager.Instance.SendAnalyticsData(patcherExceptionEvent);
                }
            }
        }

        private void OnRetryButtonClicked()
        {
            // A retry is refused while Update is still driving the current run.
            if(isApplyingUpdates)
            {
                Debug.LogError("Failed to retry due to inprogress update");
                return;
            }

            var patcherRetryEvent = new AnalyticsEventBuilder(AnalyticsEventTypes.PatcherRetry, "")
                        .Build();

            if (AnalyticsManager.Instance != null)
            {
                AnalyticsManager.Instance.SendAnalyticsData(patcherRetryEvent);
            }

            // Resets the UI to in-progress before rerunning ApplyUpdates, which sets
            // isApplyingUpdates again. The meter fill is not reset here, so a lower progress value
            // snaps it down in Update.
            retryButton.interactable = false;
            meterController.SetState(MeterController.MeterState.InProgress);
            errorPopup.Hide();
            StartCoroutine(ApplyUpdates());
        }

        private void OnSupportButtonClicked()
        {
            var patcherSupportEvent = new AnalyticsEventBuilder(AnalyticsEventTypes.PatcherSupport, "")
                        .Build();

            if (AnalyticsManager.Instance != null)
            {
                AnalyticsManager.Instance.SendAnalyticsData(patcherSupportEvent);
            }

            // The support page opens only when configuration is loaded and holds a non-empty
            // support URL; the analytics event is sent either way.
            if (Updater.Instance.ConfigurationData != null &&
                !string.IsNullOrEmpty(Updater.Instance.ConfigurationData.SupportUrl))
            {
                Application.OpenURL(Updater.Instance.ConfigurationData.SupportUrl);
            }
        }
    }
}
