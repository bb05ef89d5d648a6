/*
 * Keeps a single AppManager alive across scene loads, holding option lists, saved user and engine
 * settings, and a flashing timer. Start loads both settings objects from JSON files in the
 * persistent data folder, then hooks SaveSettings to the static Update events of Settings and
 * EngineSettings, so either event rewrites both files.
 */
using UnityEngine;
using System.IO;

public class AppManager : MonoBehaviour {
    public static AppManager instance;
    public AvailableOptions options;
    public Settings settings;
    public EngineSettings engineSettings;
    // Settings that don't get saved and are used based on play
    public float flashProgression;
    public bool goingUp;


    public void Awake() {
        // If there are multiple instances, destroy this one
        if (instance != null && instance != this) {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this);
    }

    public void Start() {
        LoadSettings();
        Settings.Update += SaveSettings;
        EngineSettings.Update += SaveSettings;
    }

    public void OnDestroy() {
        // Static events outlive this object, so unsubscribing stops them from calling a destroyed
        // instance.
        Settings.Update -= SaveSettings;
        EngineSettings.Update -= SaveSettings;
    }

    public void Update() {
        if(instance.settings.validMoveFlashing.isFlashing) {
            if(goingUp) {
                // Counts in milliseconds up to half of flashingSpeed and back down to 0; with
                // flashingSpeed 1000 the peak of 500 comes after about 0.5 s, and a full cycle
                // takes about 1 s.
                flashProgression += Time.deltaTime * 1000;
                if(flashProgression >= instance.settings.flashingSpeed.Value / 2) { goingUp = false; }
            } else {
                flashProgression -= Time.deltaTime * 1000;
                if(flashProgression <= 0) { goingUp = true; }
            }
        }
    }

    public void SaveSettings() {
        StreamWriter sw = new StreamWriter(Application.persistentDataPath + "/settings.txt", false);
        sw.WriteLine(JsonUtility.ToJson(settings));
        sw.Close();

        sw = new StreamWriter(Application.persistentDataPath + "/engine_settings.txt", false);
        sw.WriteLine(JsonUtility.ToJson(engineSettings));
        sw.Close();
    }

    public void LoadSettings() {
        // OpenOrCreate makes an empty file on first run, and a null result is replaced by defaults
        // below.
        StreamReader sr = new StreamReader(new FileStream(Application.persistentDataPath + "/settings.txt", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
        settings = JsonUtility.FromJson<Settings>(sr.ReadToEnd());
        sr.Close();

        sr = new StreamReader(new FileStream(Application.persistentDataPath + "/engine_settings.txt", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
        engineSettings = JsonUtility.FromJson<EngineSettings>(sr.ReadToEnd());
        sr.Close();

        if(settings == null) { settings = new(); }
        if(engineSettings == null) { engineSettings = new(); }
    }
}
