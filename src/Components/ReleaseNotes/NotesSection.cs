/*
 * UI block for one release notes section: a header plus line items spawned from a prefab under
 * this transform, tracked so Clear can remove them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace LANNOLIX.Updater.Components.ReleaseNotes
{
    public class NotesSection : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text headerText;

        [SerializeField]
        private LineItem lineItemPrefab;

        private List<LineItem> lineItems = new List<LineItem>();

        public void SetHeaderText(string text)
        {
            headerText.text = text;
        }

        public void AddLineItem(string lineItemText)
        {
            LineItem lineItem = Instantiate(lineItemPrefab, transform);

            lineItem.SetText(lineItemText);
            lineItems.Add(lineItem);
        }

        /// <summary>
        /// Removes spawned items but keeps the header text. The truthiness test skips items Unity
        /// already destroyed, and Destroy takes effect at the end of the frame.
        /// </summary>
        public void Clear()
        {
            if (lineItems != null)
            {
                foreach (LineItem entry in lineItems)
                {
                    if (entry)
                        Destroy(entry.gameObject);
                }

                lineItems.Clear();
            }
        }
    }
}
