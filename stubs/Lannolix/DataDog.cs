// Replacement for the maker's logging-service client: posts each event as JSON with the API key to the intake address.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Lannolix.Analytics;
using Newtonsoft.Json;
using UnityEngine;

namespace Lannolix.DataDog
{
    public class DataDogPayloadBuilder
    {
        /// <summary>
        /// One JSON object: the event's message, then its fields, a field of the same name winning.
        /// </summary>
        public string Build(AnalyticsEvent analyticsEvent)
        {
            var payload = new Dictionary<string, object> { ["message"] = analyticsEvent.Message };
            foreach (KeyValuePair<string, object> field in analyticsEvent.Fields)
            {
                payload[field.Key] = field.Value;
            }
            return JsonConvert.SerializeObject(payload);
        }
    }

    public class DataDogAPI : IAnalyticsAPI
    {
        private readonly DataDogPayloadBuilder payloadBuilder;
        private readonly HttpClient httpClient;
        private readonly string uri;
        private readonly string apiKey;

        public DataDogAPI(DataDogPayloadBuilder payloadBuilder, HttpClient httpClient, string uri, string apiKey)
        {
            this.payloadBuilder = payloadBuilder;
            this.httpClient = httpClient;
            this.uri = uri;
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Finishes the post before returning, so that an event sent on quit is not lost; a failure is
        /// logged, never thrown.
        /// </summary>
        public void SendAnalyticsEvent(AnalyticsEvent analyticsEvent)
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, uri))
                {
                    request.Headers.Add("DD-API-KEY", apiKey);
                    request.Content = new StringContent(payloadBuilder.Build(analyticsEvent), Encoding.UTF8, "application/json");
                    using (HttpResponseMessage response = httpClient.Send(request))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            Debug.LogError($"Failed to send analytics event {analyticsEvent.EventName}: {(int)response.StatusCode} {response.ReasonPhrase}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to send analytics event {analyticsEvent.EventName}: {e.Message}");
            }
        }
    }
}
