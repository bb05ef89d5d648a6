using UnityEngine;

public class EngineLinesManager : MonoBehaviour {
    public delegate void OnDepthChanged();
    /// <summary>
    /// Invoked by EngineManager when a search depth is done
    /// </summary>
    public static OnDepthChanged onDepthChanged;
}
