/*
 * Polls internet connectivity through NetworkHandler on a repeating countdown and shows a warning
 * object while the connection is down. Update counts the timer down, and when it drops below zero
 * it starts one check coroutine. The timer stays negative while that check runs, so no second
 * check starts until the coroutine resets it.
 */
using System.Collections;
using LANNOLIX.NetworkSystem;
using UnityEngine;

namespace LANNOLIX.Updater.Components
{
    public class ConnectivityCheck : MonoBehaviour
    {
        [SerializeField][Min(1.0f)] private float connectivityCheckFrequency = 5.0f;
        [SerializeField] private GameObject connectivityWarning;

        /// <summary>
        /// Starts at zero, so the very first Update already triggers a check.
        /// </summary>
        private float timeUntilNextConnectivityCheck;

        private void Update()
        {
            if (timeUntilNextConnectivityCheck >= 0.0f)
            {
                timeUntilNextConnectivityCheck -= Time.deltaTime;
                if (timeUntilNextConnectivityCheck < 0.0f)
                {
                    StartCoroutine(CheckInternetConnection());
                }
            }
        }

        private IEnumerator CheckInternetConnection()
        {
            yield return NetworkHandler.instance.CheckInternetConnection(null);
            connectivityWarning.SetActive(!NetworkHandler.instance.IsConnectedToInternet());

            timeUntilNextConnectivityCheck = connectivityCheckFrequency;
        }
    }
}
