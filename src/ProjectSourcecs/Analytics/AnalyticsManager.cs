/*
 * Sends part and bundle events to every registered analytics provider. InitializeProviders clears
 * the provider list, fills it with two providers and initializes each; until it runs, the list is
 * empty and events reach no one. Each public event method picks one of the four event ids. The
 * Send helpers build properties holding gun_type and the part or bundle id, then SendEvent hands
 * the same properties object to each provider in list order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace IXTADOR.Analytics {
    /// <summary>
    /// Sends the app's analytics events (parts and bundles selected and attached) through every provider.
    /// </summary>
    public class AnalyticsManager : Singleton<AnalyticsManager> {
        public const string EVENT_PART_SELECTED = "part_selected";
        public const string EVENT_PART_ATTACHED = "part_attached";
        public const string EVENT_BUNDLE_SELECTED = "bundle_selected";
        public const string EVENT_BUNDLE_ATTACHED = "bundle_attached";

        private List<IAnalyticsProvider> _providers = new List<IAnalyticsProvider>();

        /// <summary>
        /// Clearing first means a repeat call resets the list to the same two providers instead of
        /// doubling them, though each is newly created and initialized again.
        /// </summary>
        public void InitializeProviders() {
            _providers.Clear();
            _providers.Add(new IXTADORAnalyticsProvider());
            _providers.Add(new IXTADORAnalyticsProvider_Legacy());
            foreach (IAnalyticsProvider provider in _providers) {
                provider.Initialize();
            }
            Debug.Log("[AnalyticsManager] InitializeProviders() : providers=" + _providers.Count);
        }

        public void PartSelected(string gunType, PartInformation part) {
            SendPartEvent(EVENT_PART_SELECTED, gunType, part);
        }

        public void PartAttached(string gunType, PartInformation part) {
            SendPartEvent(EVENT_PART_ATTACHED, gunType, part);
        }

        public void BundleSelected(string gunType, BundleInformation bundle) {
            SendBundleEvent(EVENT_BUNDLE_SELECTED, gunType, bundle);
        }

        public void BundleAttached(string gunType, BundleInformation bundle) {
            SendBundleEvent(EVENT_BUNDLE_ATTACHED, gunType, bundle);
        }

        /// <summary>
        /// A null part drops the event without logging anything; the bundle path does the same.
        /// </summary>
        private void SendPartEvent(string eventId, string gunType, PartInformation part) {
            if (part == null) {
                return;
            }
            AnalyticsProperties properties = new AnalyticsProperties();
            properties["gun_type"] = gunType;
            properties["part_id"] = part.id;
            SendEvent(eventId, properties);
        }

        private void SendBundleEvent(string eventId, string gunType, BundleInformation bundle) {
            if (bundle == null) {
                return;
            }
            AnalyticsProperties properties = new AnalyticsProperties();
            properties["gun_type"] = gunType;
            properties["bundle_id"] = bundle.id;
            SendEvent(eventId, properties);
        }

        /// <summary>
        /// Providers get the event one after another, so an exception thrown by one keeps the
        /// providers after it from receiving this event.
        /// </summary>
        private void SendEvent(string eventId, AnalyticsProperties properties) {
            foreach (IAnalyticsProvider provider in _providers) {
                provider.SendEvent(eventId, properties);
            }
        }
    }
}
