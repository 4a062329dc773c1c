/*
 * Displays a rotating set of marketing textures in a RawImage and fades its CanvasGroup in when
 * shown. The view hides itself in Awake. ShowArt activates it, picks the first texture if none has
 * been chosen yet and starts the fade. AdvanceMarketingArt cycles through the list and wraps
 * around.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Updater.Components
{
    public class MarketingArtView : MonoBehaviour
    {
        [SerializeField] private RawImage rawImage;
        [SerializeField] private CanvasGroup canvas;
        [SerializeField] private List<Texture> textures;

        /// <summary>
        /// -1 means no texture has been shown yet; ShowArt relies on this to pick the first one.
        /// </summary>
        private int currentArtIdx = -1;

        public bool IsShowingArt => gameObject.activeSelf;

        private void Awake()
        {
            gameObject.SetActive(false);
        }

        public void AddMarketingArt(Texture texture)
        {
            textures.Add(texture);
        }

        public void ShowArt()
        {
            gameObject.SetActive(true);
            if (currentArtIdx == -1)
            {
                AdvanceMarketingArt();
            }
            StartCoroutine(CanvasFadeIn());
        }

        /// <summary>
        /// Example: with 3 textures, index 2 advances to 0. With one texture the index stays 0 and
        /// the image is not reassigned. An empty list returns -1 and leaves everything unchanged.
        /// </summary>
        public int AdvanceMarketingArt()
        {
            if (textures.Count == 0)
            {
                return -1;
            }

            int nextArtIdx = currentArtIdx + 1;
            if (nextArtIdx >= textures.Count)
            {
                nextArtIdx = 0;
            }

            if (nextArtIdx != currentArtIdx)
            {
                currentArtIdx = nextArtIdx;
                rawImage.texture = textures[currentArtIdx];
            }

            return currentArtIdx;
        }

        private IEnumerator CanvasFadeIn()
        {
            float animDuration = 0.50f;
            // Time.smoothDeltaTime steps t, so the loop ends after about half a second; the alpha
            // is then forced to exactly 1.
            for (float t = 0f; t < animDuration; t += Time.smoothDeltaTime)
            {
                canvas.alpha = Mathf.Lerp(0f, 1f, t / animDuration);
                yield return null;
            }

            canvas.alpha = 1f;
        }
    }
}
