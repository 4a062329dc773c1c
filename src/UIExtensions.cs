/*
 * Extension methods that change one component of a RectTransform's anchors, pivot, position or
 * size, or an Image's alpha. Each one reads the current value, replaces a single component and
 * assigns the whole vector back, because these properties return struct copies and changing a
 * component of the returned copy would not reach the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Updater
{
    /// <summary>
    /// Sets one axis of a RectTransform's vectors, or an Image's alpha, keeping the other values.
    /// </summary>
    public static class UIExtensions
    {
        public static void SetAnchorMinX(this RectTransform rectTransform, float x)
        {
            rectTransform.anchorMin = new Vector2(x, rectTransform.anchorMin.y);
        }

        public static void SetAnchorMaxX(this RectTransform rectTransform, float x)
        {
            rectTransform.anchorMax = new Vector2(x, rectTransform.anchorMax.y);
        }

        public static void SetPivotX(this RectTransform rectTransform, float x)
        {
            rectTransform.pivot = new Vector2(x, rectTransform.pivot.y);
        }

        public static void SetAnchoredPosX(this RectTransform rectTransform, float x)
        {
            rectTransform.anchoredPosition = new Vector2(x, rectTransform.anchoredPosition.y);
        }

        public static void SetAnchoredPosY(this RectTransform rectTransform, float y)
        {
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
        }

        public static void SetSizeDeltaX(this RectTransform rectTransform, float x)
        {
            rectTransform.sizeDelta = new Vector2(x, rectTransform.sizeDelta.y);
        }

        public static void SetAlpha(this Image image, float alpha)
        {
            // Color is a struct too, so the copy is changed and then written back; an alpha of 0.5
            // keeps r, g and b as they were.
            Color color = image.color;
            color.a = alpha;
            image.color = color;
        }
    }
}
