/*
 * Sends analytics events to a web endpoint that depends on the build target. SendEvent logs the
 * call and starts the Send coroutine on WebUtils.singleton. Send serializes the properties to JSON
 * with Newtonsoft and posts three form fields: the user id, the event type and that JSON. Once the
 * request finishes, the response text and error go only to Log, which has an empty body.
 * Initialize does nothing.
 */
using UnityEngine;
using System.Collections;

using Newtonsoft.Json;

using System.Collections.Generic;

using IXTADOR;

namespace IXTADOR.Analytics {
    internal class IXTADORAnalyticsProvider : IAnalyticsProvider {
        private string _url = "https://analytics.example/app//8_0//scripts/analytics.html";
        private string _url_dev = WebUtils.ANALYTICS_URL_DEV;
        /// <summary>
        /// Only the Production target uses _url. Every other WebLocation value falls through to the
        /// default branch and uses _url_dev.
        /// </summary>
        private string URL {
            get {
                switch(WebUtils.GetTarget()) {
                    case WebUtils.WebLocation.Production:
                        return this._url;
                    default:
                        return this._url_dev;
                }
            }
        }

        public IXTADORAnalyticsProvider() {
        }

        public void Initialize() {
        }

        public void SendEvent(string eventId, AnalyticsProperties properties) {
            Log("SendEvent() : eventId=" + eventId + " properties=" + properties);
            // StartCoroutine needs a MonoBehaviour host, so WebUtils.singleton must exist before
            // SendEvent is called. The call returns at once and the post finishes later.
            WebUtils.singleton.StartCoroutine(Send(eventId, properties));
        }

        private IEnumerator Send(string eventId, AnalyticsProperties properties) {
            // The properties are serialized before the form is built, so the JSON holds their
            // values at the time the coroutine first runs.
            string json = JsonConvert.SerializeObject(properties);

            WWWForm form = new WWWForm();
            form.AddField("user_id", UserInformation.id);
            form.AddField("event_type", eventId);
            form.AddField("meta", json);

            DownloadRequest request = new DownloadRequest(this.URL, form, 120f);
            yield return request.WaitForDownloadRequest();

            Log("Send() Response : request.Text=" + request.Text + " request.Error=" + request.Error);
        }

        private void Log(string s) {
        }

        private void LogWarning(string s) {
        }

        private void LogError(string s) {
        }
    }
}
