/*
 * Posts analytics events the same way as the current provider, but always to
 * WebUtils.ANALYTICS_URL_LEGACY, whatever the build target. SendEvent logs and starts the Send
 * coroutine on WebUtils.singleton. Send serializes the properties to JSON and posts user_id,
 * event_type and meta as form fields. After the request finishes, the response goes only to Log,
 * which has an empty body.
 */
using UnityEngine;
using System.Collections;

using Newtonsoft.Json;

using System.Collections.Generic;

using IXTADOR;

namespace IXTADOR.Analytics {
    internal class IXTADORAnalyticsProvider_Legacy : IAnalyticsProvider {
        public IXTADORAnalyticsProvider_Legacy() {
        }

        public void Initialize() {
        }

        public void SendEvent(string eventId, AnalyticsProperties properties) {
            Log("SendEvent() : eventId=" + eventId + " properties=" + properties);
            // The coroutine is hosted on WebUtils.singleton, so that object must exist before this
            // is called; the method returns before the request completes.
            WebUtils.singleton.StartCoroutine(Send(eventId, properties));
        }

        private IEnumerator Send(string eventId, AnalyticsProperties properties) {
            string json = JsonConvert.SerializeObject(properties);

            WWWForm form = new WWWForm();
            form.AddField("user_id", UserInformation.id);
            form.AddField("event_type", eventId);
            form.AddField("meta", json);

            // The target is fixed here, unlike the current provider, which picks production or dev
            // through WebUtils.GetTarget.
            DownloadRequest request = new DownloadRequest(WebUtils.ANALYTICS_URL_LEGACY, form, 120f);
            yield return request.WaitForDownloadRequest();

            Log("Send() : request.Text=" + request.Text + " request.Error=" + request.Error);
        }

        private void Log(string s) {
        }

        private void LogWarning(string s) {
        }

        private void LogError(string s) {
        }
    }
}
