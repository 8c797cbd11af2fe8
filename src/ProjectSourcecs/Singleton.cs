namespace IXTADOR {
    /// <summary>
    /// The one instance of T, made when it is first asked for.
    /// </summary>
    public class Singleton<T> where T : class, new() {
        private static T _instance;

        public static T Instance {
            get {
                if (_instance == null) {
                    _instance = new T();
                }
                return _instance;
            }
        }
    }
}
