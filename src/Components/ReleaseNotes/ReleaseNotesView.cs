/*
 * Fills and animates the release notes panel. Awake hides the notes canvas and disables the toggle
 * button. Initialize, which is allowed once, spawns a NotesSection per section plus an optional
 * support line and then enables the button. Each click runs AnimateNotesPanel, which slides the
 * left cover, fades the right cover and swaps the icons, and starts AnimateNotesCanvas to fade the
 * content. The shared isReleasePanelOpen flag picks the direction and flips only when the panel
 * animation ends.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Updater.Components.ReleaseNotes
{
    public class ReleaseNotesView : MonoBehaviour
    {
        /// <summary>
        /// Distances the button icons and text slide: icons move between 0 and ±16, and the text
        /// moves between -6.5 and +6.5.
        /// </summary>
        private float releaseIconPosOffset = 16f;
        private float releaseTextPosOffset = 6.5f;

        [SerializeField]
        private Button releaseNotesButton;

        [SerializeField]
        private TMP_Text versionText;

        [SerializeField]
        private TMP_Text dateText;

        [SerializeField]
        private Transform contentTransform;

        [SerializeField]
        private NotesSection notesSectionPrefab;

        [SerializeField]
        private LineItem supportInfoPrefab;

        [Header("Release Notes Button")]
        [SerializeField]
        private Image backIcon;

        [SerializeField]
        private Image forwardIcon;

        [SerializeField]
        private RectTransform textRectTransform;

        private RectTransform backIconRT;
        private RectTransform forwardIconRT;

        [Header("Release Notes Menu")]
        [SerializeField]
        private RectTransform leftCoverRectTransform;

        [SerializeField]
        private RectTransform contentRectTransform;

        [SerializeField]
        private CanvasGroup notesCanvas;

        [SerializeField]
        private Image rightCoverImage;

        public bool IsInitialized { get; private set; }

        private bool isReleasePanelOpen;

        private Coroutine notesPanelAnimationCoroutine;
        private Coroutine notesCanvasAnimationCoroutine;

        [Header("Designer Variables")]
        [SerializeField, Min(0)]
        private float notesMenuDuration = 0.5f;

        [SerializeField, Min(0)]
        private float notesCanvasFadeInDuration = 0.2f;

        [SerializeField, Min(0)]
        private float notesCanvasFadeOutDuration = 0.05f;

        [SerializeField]
        private AnimationCurve openNotesCurve;

        private void Awake()
        {
            // IsInitialized is still false here, so the button stays disabled until Initialize has
            // built the content.
            releaseNotesButton.interactable = IsInitialized;

            backIconRT = backIcon.GetComponent<RectTransform>();
            forwardIconRT = forwardIcon.GetComponent<RectTransform>();

            forwardIcon.SetAlpha(0f);

            notesCanvas.alpha = 0f;
            notesCanvas.blocksRaycasts = false;
        }

        public void Initialize(LANNOLIX.Updater.ReleaseNotes releaseNotes)
        {
            if (IsInitialized)
            {
                Debug.LogError("Unable to Initialize ReleaseNotesView - Already initialized!");
                return;
            }

            if (releaseNotes == null)
            {
                Debug.LogError("Unable to Initialize ReleaseNotesView - Release notes are not valid.");

                return;
            }

            versionText.text = releaseNotes.Version;
            dateText.text = releaseNotes.Date;

            // Add each of the notes
            if (releaseNotes.Notes != null)
            {
                foreach (LANNOLIX.Updater.ReleaseNotes.NotesSection section in releaseNotes.Notes)
                {
                    NotesSection sectionObj = Instantiate(notesSectionPrefab, contentTransform);

                    // A failed section stops further sections from being added, but the support
                    // info and the enabling steps below still run.
                    if (sectionObj == null)
                    {
                        Debug.LogError("Failed to instantiate notes section. Aborting.");

                        break;
                    }

                    sectionObj.SetHeaderText(section.Header);

                    foreach (string entry in section.LineItems)
                        sectionObj.AddLineItem(entry);
                }
            }

            // Add the support info line item
            if (!string.IsNullOrEmpty(releaseNotes.SupportInfo))
            {
                // The support line appears only when both the text and the prefab are present;
                // otherwise it is skipped without a log.
                LineItem supportLine = supportInfoPrefab != null
                    ? Instantiate(supportInfoPrefab, contentTransform)
                    : null;

                if (supportLine != null)
                    supportLine.SetText(releaseNotes.SupportInfo);
            }

            releaseNotesButton.interactable = true;
            IsInitialized = true;

            forwardIcon.SetAlpha(1f);
        }

        public void ReleaseButtonClicked()
        {
            // Clicks during a running animation are ignored; AnimateNotesPanel clears the handle
            // when it ends.
            if (notesPanelAnimationCoroutine != null)
                return;

            // The current open flag is passed as isOpening. From the initial closed state (false),
            // endX is 1 and the notes canvas fades in; when open (true), everything returns to
            // endX 0 and the canvas fades out.
            notesPanelAnimationCoroutine =
                StartCoroutine(AnimateNotesPanel(isReleasePanelOpen));
        }

        private IEnumerator AnimateNotesPanel(bool isOpening)
        {
            float startX = leftCoverRectTransform.anchorMax.x; //left cover anchormax.x == the end anchor x of the right cover
            float startCoverA = rightCoverImage.color.a;
            float startBackIconA = backIcon.color.a;
            float startBackIconX = backIconRT.anchoredPosition.x;
            float startForwardIconA = forwardIcon.color.a;
            float startForwardIconX = forwardIconRT.anchoredPosition.x;
            float startTextX = textRectTransform.anchoredPosition.x;

            float endX = isOpening ? 0f : 1f;
            float endAlpha = isOpening ? 0f : 1f;
            float endBackIconA = isOpening ? 0f : 1f;
            float endBackIconX = isOpening ? 0f : releaseIconPosOffset;
            float endForwardIconA = isOpening ? 1f : 0f;
            float endForwardIconX = isOpening ? -releaseIconPosOffset : 0f;
            float endTextX = isOpening ? -releaseTextPosOffset : releaseTextPosOffset;

            float animationProgress = 0f;

            // Stops any running canvas fade so two fades never fight over notesCanvas.alpha.
            if (notesCanvasAnimationCoroutine != null)
                StopCoroutine(notesCanvasAnimationCoroutine);

            // When hiding, the canvas fades out at once with the short fade-out duration and stops
            // catching input. When showing, the fade-in waits until the cover has moved.
            if (isOpening)
            {
                notesCanvasAnimationCoroutine =
                    StartCoroutine(AnimateNotesCanvas(notesCanvasFadeOutDuration));

                notesCanvas.blocksRaycasts = false;
            }

            // Steps by smoothed frame time, so progress runs from 0 toward 1 but never reaches it:
            // at 0.5 s and about 60 fps, roughly 30 frames pass, and the end values are set after
            // the loop. A duration of 0 skips the loop, so there is no division by zero.
            for (float t = 0f; t < notesMenuDuration; t += Time.smoothDeltaTime)
            {
                animationProgress = t / notesMenuDuration;

                // Only the cover anchors, pivot and cover alpha follow openNotesCurve; the icons
                // and text below move linearly. Anchor min, anchor max and pivot share one value,
                // with anchored x held at 0.
                leftCoverRectTransform.SetAnchorMinX(Mathf.Lerp(startX, endX, openNotesCurve.Evaluate(animationProgress)));
                leftCoverRectTransform.SetAnchorMaxX(Mathf.Lerp(startX, endX, openNotesCurve.Evaluate(animationProgress)));
                leftCoverRectTransform.SetPivotX(Mathf.Lerp(startX, endX, openNotesCurve.Evaluate(animationProgress)));
                leftCoverRectTransform.SetAnchoredPosX(0f);
                rightCoverImage.SetAlpha(Mathf.Lerp(startCoverA, endAlpha, openNotesCurve.Evaluate(animationProgress)));

                backIcon.SetAlpha(Mathf.Lerp(startBackIconA, endBackIconA, animationProgress));
                backIconRT.SetAnchoredPosX(Mathf.Lerp(startBackIconX, endBackIconX, animationProgress));

                forwardIcon.SetAlpha(Mathf.Lerp(startForwardIconA, endForwardIconA, animationProgress));
                forwardIconRT.SetAnchoredPosX(Mathf.Lerp(startForwardIconX, endForwardIconX, animationProgress));
                textRectTransform.SetAnchoredPosX(Mathf.Lerp(startTextX, endTextX, animationProgress));

                yield return null;
            }

            if (!isOpening)
            {
                // Returns the content to y 0 before it fades in, so each showing starts from the
                // same position.
                contentRectTransform.SetAnchoredPosY(0f);

                notesCanvasAnimationCoroutine =
                    StartCoroutine(AnimateNotesCanvas(notesCanvasFadeInDuration));

                notesCanvas.blocksRaycasts = true;
            }

            leftCoverRectTransform.SetAnchorMinX(endX);
            leftCoverRectTransform.SetAnchorMaxX(endX);
            leftCoverRectTransform.SetPivotX(endX);
            leftCoverRectTransform.SetAnchoredPosX(0f);
            rightCoverImage.SetAlpha(endAlpha);

            backIcon.SetAlpha(endBackIconA);
            backIconRT.SetAnchoredPosX(endBackIconX);

            forwardIcon.SetAlpha(endForwardIconA);
            forwardIconRT.SetAnchoredPosX(endForwardIconX);

            textRectTransform.SetAnchoredPosX(endTextX);

            // Flipped only after the animation, so the AnimateNotesCanvas started above read the
            // old flag.
            isReleasePanelOpen = !isReleasePanelOpen;
            notesPanelAnimationCoroutine = null;
        }

        private IEnumerator AnimateNotesCanvas(float duration)
        {
            // Both release notes and notes canvasgroups move at the same time => same order of time
            float startCanvasA = notesCanvas.alpha;
            // Read once when the fade starts, before the panel flag flips: a closed panel (false)
            // fades in to 1, and an open one fades out to 0.
            float endAlpha = isReleasePanelOpen ? 0f : 1f;

            for (float t = 0f; t < duration; t += Time.smoothDeltaTime)
            {
                notesCanvas.alpha = Mathf.Lerp(startCanvasA, endAlpha, t / duration);

                yield return null;
            }

            notesCanvas.alpha = endAlpha;
            notesCanvasAnimationCoroutine = null;
        }
    }
}
