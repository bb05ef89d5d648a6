/*
 * The player's settings, saved by AppManager as JSON in settings.txt. Whoever changes a setting
 * invokes Update, which saves them and lets the managers apply them.
 */
[System.Serializable]
public class Settings {
    public delegate void OnUpdate();
    public static OnUpdate Update;

    public ValidMoveFlashing validMoveFlashing = new();
    public FlashingSpeed flashingSpeed = new();
    public Background background = new();
    public Notation notation = new();

    [System.Serializable]
    public class ValidMoveFlashing {
        public bool isFlashing = true;
    }

    [System.Serializable]
    public class FlashingSpeed {
        /// <summary>
        /// Milliseconds of one flash, up and down
        /// </summary>
        public float Value = 1000;
    }

    [System.Serializable]
    public class Background {
        /// <summary>
        /// Index into AvailableOptions.backgroundOptions
        /// </summary>
        public int ID;
    }

    [System.Serializable]
    public class Notation {
        public enum NotationOptions { RELATIVE, CARDINAL };
        public NotationOptions NotationOption;
    }
}
