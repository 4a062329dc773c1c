/*
 * A release notes line that writes its text into a TMP_Text. In Awake it falls back to a TMP_Text
 * on the same GameObject, and SetText does nothing if neither exists.
 */
using TMPro;
using UnityEngine;

namespace LANNOLIX.Updater.Components.ReleaseNotes
{
    public class LineItem : MonoBehaviour
    {
        [SerializeField] private TMP_Text lineItemText = null;

        private void Awake()
        {
            if (lineItemText == null)
            {
                lineItemText = GetComponent<TMP_Text>();
            }
        }

        public void SetText(string text)
        {
            if (lineItemText)
            {
                lineItemText.text = text;
            }
        }
    }
}
