/*
 * Shows the app's display version from GameVersionInfo in a TMP text when the object starts; if no
 * text component is assigned, it falls back to a TMP_Text on this same GameObject.
 */
using TMPro;
using UnityEngine;

namespace LANNOLIX.Updater.Components
{
    public class AppVersionText : MonoBehaviour
    {
        [Tooltip("Optional: GetComponent will be called on the assigned GameObject if not specified.")]
        [SerializeField] TMP_Text versionText;

        void Start()
        {
            if (!versionText)
            {
                versionText = GetComponent<TMP_Text>();
            }

            SetText(LANNOLIX.Build.GameVersionInfo.instance.appDisplayVersion);
        }

        /// <summary>
        /// Returns false and changes nothing when neither an assigned nor a found TMP_Text exists.
        /// </summary>
        private bool SetText(string text)
        {
            if (versionText)
            {
                versionText.text = text;
                return true;
            }
            return false;
        }
    }
}
