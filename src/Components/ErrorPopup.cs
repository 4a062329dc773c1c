/*
 * An error popup that is shown or hidden by toggling its own GameObject. Its title and message go
 * straight to LocText.SetTextDirect, so callers pass final strings; UpdaterComponent passes
 * already localized ones.
 */
using LANNOLIX.Localization;
using UnityEngine;

namespace LANNOLIX.Updater.Components
{
    public class ErrorPopup : MonoBehaviour
    {
        [SerializeField] private LocText title = null;
        [SerializeField] private LocText message = null;

        public void SetTitle(string title)
        {
            this.title.SetTextDirect(title);
        }

        public void SetMessage(string message)
        {
            this.message.SetTextDirect(message);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
