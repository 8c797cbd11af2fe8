using System.Collections.Generic;

namespace IXTADOR.Analytics {
    /// <summary>
    /// The properties of an analytics event, sent as JSON.
    /// </summary>
    public class AnalyticsProperties : Dictionary<string, object> {
        public override string ToString() {
            string s = string.Empty;
            foreach (KeyValuePair<string, object> kvp in this) {
                s += " " + kvp.Key + "=" + kvp.Value;
            }
            return s.Trim();
        }
    }
}
