/*
 * Unity component that owns the analytics pipeline as a scene singleton. Initialize creates the
 * data provider and a DataDog API from the serialized key and URI, then sends a startup event.
 * SendAnalyticsData adds standard fields to any event before handing it to the API, so Initialize
 * must have run first.
 */
using System.Collections;
using System.Net.Http;
using Lannolix.Analytics;
using Lannolix.DataDog;
using UnityEngine;

namespace LANNOLIX.Updater.Analytics
{
    public class AnalyticsManager : MonoBehaviour
    {
        private AnalyticsDataProvider _analyticsDataProvider;
        private IAnalyticsAPI _analyticsAPI;

        [SerializeField]
        private string _dataDogKey;
        [SerializeField]
        private string _dataDogUri;

        public static AnalyticsManager Instance { get; private set; }
        public bool IsInitialized { get; private set; }

        public AnalyticsManager(AnalyticsDataProvider dataProvider)
        {
            _analyticsDataProvider = dataProvider;
        }

        private void Awake()
        {
            // A second instance removes only its own component with DestroyImmediate; the
            // GameObject stays, and the first instance remains Instance.
            if (Instance != null)
            {
                DestroyImmediate(this);
                return;
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            // Keeps the destruction of a duplicate from clearing the live singleton.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void OnApplicationQuit()
        {
            // Before Initialize the provider and API are unset, so no quit event is sent.
            if (!IsInitialized)
            {
                return;
            }

            SendAnalyticsData(new AnalyticsEventBuilder(AnalyticsEventTypes.PatcherQuit, "").Build());
        }

        public IEnumerator Initialize()
        {
            if (IsInitialized)
            {
                yield break;
            }

            _analyticsDataProvider = new AnalyticsDataProvider();

            BuildAnalyticsAPIs(_dataDogKey, _dataDogUri);

            SendAnalyticsData(new AnalyticsEventBuilder(AnalyticsEventTypes.PatcherStartup, "").Build());

            // Set after the startup event, so if sending throws, the manager stays uninitialized
            // and a later call tries again.
            IsInitialized = true;

            yield break;
        }

        private void BuildAnalyticsAPIs(string dataDogKey, string dataDogUri)
        {
            HttpClient httpClient = new HttpClient();
            DataDogPayloadBuilder builder = new DataDogPayloadBuilder();
            _analyticsAPI = new DataDogAPI(builder, httpClient, dataDogUri, dataDogKey);
        }

        public void SendAnalyticsData(AnalyticsEvent newEvent)
        {
            newEvent = _analyticsDataProvider.AddEventStandardData(newEvent);
            _analyticsAPI.SendAnalyticsEvent(newEvent);
        }
    }
}
