/*
 * On start, replaces the sprite on the required Image with the one listed for the current
 * language, loading it from Resources by its asset path. If no entry matches, or the matching
 * entry has an empty path, the Image keeps the sprite it already had.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Updater.Components
{
    [RequireComponent(typeof(Image))]
    public class LocalizedImage : MonoBehaviour
    {
        [Serializable]
        public class LocalizedSprite
        {
            public string languageKey;
            public string assetPath;
        }

        [SerializeField] List<LocalizedSprite> localizedSprites;

        void Start()
        {
            Image image = GetComponent<Image>();

            string currentLanguage = LocalizationManager.Instance.GetCurrentLanguage();
            // Uses the first entry whose key equals the current language exactly. FindIndex
            // returns -1 when nothing matches, and the bounds check below treats that as no match.
            int index = localizedSprites.FindIndex(entry => entry.languageKey == currentLanguage);
            if ((index >= 0) &&
                (index < localizedSprites.Count) &&
                !string.IsNullOrEmpty(localizedSprites[index].assetPath))
            {
                Debug.Log("Setting image for language: " + currentLanguage + " via resource: '" + localizedSprites[index].assetPath + "'");
                // If nothing exists at that path, Resources.Load returns null and the Image is
                // left with no sprite.
                image.sprite = Resources.Load<Sprite>(localizedSprites[index].assetPath);
            }
            else
            {
                Debug.Log("No localized sprite for language: " + currentLanguage);
            }
        }
    }
}
