using UnityEngine;

public class GameManager : MonoBehaviour {
    public static GameManager instance;
    /// <summary>
    /// The board on screen
    /// </summary>
    public Board board;

    public void Awake() {
        // If there are multiple instances, destroy this one
        if (instance != null && instance != this) {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
        board = new Board();
    }
}
