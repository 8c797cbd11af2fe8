namespace IXTADOR.Analytics {
    /// <summary>
    /// A place analytics events are sent to; AnalyticsManager sends each event through every provider.
    /// </summary>
    public interface IAnalyticsProvider {
        void Initialize();
        void SendEvent(string eventId, AnalyticsProperties properties);
    }
}
