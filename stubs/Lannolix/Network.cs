// Replacement for the maker's network and command libraries: a connectivity check against an address that is a setting.
using System.Collections;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.Networking;

namespace LANNOLIX.Commands
{
    public interface IParamCommand<T>
    {
        void Execute(T param);
    }
}

namespace LANNOLIX.NetworkSystem
{
    public class NetworkHandler : MonoBehaviour
    {
        [SerializeField] private string connectivityCheckUrl;

        private bool isConnected;

        public static NetworkHandler instance { get; private set; }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Any answer from the address counts as connected; only a failed connection does not.
        /// </summary>
        public IEnumerator CheckInternetConnection(IParamCommand<bool> onChecked)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(connectivityCheckUrl))
            {
                UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                while (!operation.isDone)
                {
                    yield return null;
                }
                isConnected = !request.isNetworkError;
            }
            onChecked?.Execute(isConnected);
        }

        public bool IsConnectedToInternet() => isConnected;
    }
}
