/*
 * Drives a progress meter made of three parts: a RectTransform whose anchorMax.x is the fill
 * fraction, a percentage label, and an Animator integer that reflects the outcome state.
 * SetFillAmount only sets a target. Update then grows the fill toward it at one full bar per
 * fillTime seconds, while a lower target snaps the fill down at once. IsAnimating tells callers
 * whether the fill is still catching up.
 */
using LANNOLIX.Localization;
using UnityEngine;

namespace LANNOLIX.Updater.Components
{
    public class MeterController : MonoBehaviour
    {
        public enum MeterState
        {
            Unknown, InProgress, Success, Fail
        };

        [Header("Animator")]
        [SerializeField] private Animator animator;
        [SerializeField] private string stateParameterName = "State";

        [Header("Progress")]
        [SerializeField] private RectTransform sliderTransform = null;
        [SerializeField] private LocText progressLocText = null;
        [SerializeField][Min(0)] private float fillTime = 0.25f;

        /// <summary>
        /// Target fill in the range 0 to 1 that Update moves toward; only increases are animated.
        /// </summary>
        private float targetMeterFill;
        public MeterState State { get; private set; }
        public bool IsAnimating { get; private set; }

        private void Awake()
        {
            SetMeterFill(0f);
        }

        private void Update()
        {
            bool isAnimating = false;
            if(sliderTransform.anchorMax.x < targetMeterFill)
            {
                // Example: with fillTime 0.25 and deltaTime 0.05, each frame adds 0.2, so going
                // from 0 to 1 takes five frames. A fillTime of 0 jumps straight to the target.
                float currentMeterFill = fillTime == 0f ? targetMeterFill : sliderTransform.anchorMax.x + (Time.deltaTime / fillTime);
                if(currentMeterFill >= targetMeterFill)
                {
                    currentMeterFill = targetMeterFill;
                }
                else
                {
                    isAnimating = true;
                }

                SetMeterFill(currentMeterFill);
            }

            // Recomputed every frame, so this overrides the true set by SetFillAmount once the
            // fill has reached its target.
            IsAnimating = isAnimating;
        }

        public void SetState(MeterState state)
        {
            // Repeated states are skipped, so the animator parameter is written only on a change;
            // State starts as Unknown.
            if(state == State)
            {
                return;
            }

            // InProgress and Unknown both map to 0, Success to 1 and Fail to -1.
            int stateEnumIntValue = 0;
            switch(state)
            {
            case MeterState.Success:
                stateEnumIntValue = 1;
                break;
            case MeterState.Fail:
                stateEnumIntValue = -1;
                break;
            }

            animator.SetInteger(stateParameterName, stateEnumIntValue);
            State = state;
        }

        public void SetFillAmount(float percentFull)
        {
            float clampedPercentage = Mathf.Clamp01(percentFull);
            // A lower value is applied instantly and stops the animation; an equal value changes
            // nothing.
            if(targetMeterFill > clampedPercentage)
            {
                targetMeterFill = clampedPercentage;
                SetMeterFill(clampedPercentage);
                IsAnimating = false;
            }
            else if(targetMeterFill < clampedPercentage)
            {
                targetMeterFill = clampedPercentage;
                IsAnimating = true;
            }
        }

        private void SetMeterFill(float t)
        {
            // Clamping here also covers the direct call from Awake. The label shows t times 100
            // with one decimal, so 0.4567 becomes 45.7.
            t = Mathf.Clamp01(t);

            // Update progress bar
            sliderTransform.SetAnchorMaxX(t);
            // With a zero size delta the rect spans exactly its anchors, so the visible width
            // follows anchorMax.x.
            sliderTransform.SetSizeDeltaX(0);

            // Update progress text
            progressLocText.SetTextByIDFormat("status_percentage", (t * 100f).ToString("F1"));
        }
    }
}
