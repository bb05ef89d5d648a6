/*
 * The analysis settings, saved by AppManager as JSON in engine_settings.txt. Whoever changes one
 * invokes Update, which saves them and restarts EngineManager's search.
 */
[System.Serializable]
public class EngineSettings {
    public delegate void OnUpdate();
    public static OnUpdate Update;

    public IterativeDeepening iterativeDeepening = new();
    public Engine engine = new();
    public Debug debug = new();

    [System.Serializable]
    public class IterativeDeepening {
        /// <summary>
        /// Searches from depth 1 up instead of at depth 6
        /// </summary>
        public bool isIterative;
    }

    [System.Serializable]
    public class Engine {
        public enum EngineOptions { NONE, ISOHEL_Z1, ISOHEL_Z2 };
        public EngineOptions EngineOption = EngineOptions.ISOHEL_Z2;
    }

    [System.Serializable]
    public class Debug {
        /// <summary>
        /// Logs each search's depth, counters and time
        /// </summary>
        public bool isDebug;
    }
}
