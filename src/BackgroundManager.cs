/*
 * Applies the background option chosen in the settings to an Image and a VideoPlayer, once at
 * Start and again on every Settings.Update event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class BackgroundManager : MonoBehaviour {
    public Color bgColor;
    public Image bgImage;
    public VideoPlayer bgVideo;
    public BackgroundOption.BackgroundType bgType;

    private void Start() {
        Settings.Update += UpdateSettings;
        UpdateSettings();
    }

    private void OnDestroy() {
        Settings.Update -= UpdateSettings;
    }

    public void UpdateSettings() {
        // background.ID indexes options.backgroundOptions directly, so it must be within that
        // array's range.
        bgColor = AppManager.instance.options.backgroundOptions[AppManager.instance.settings.background.ID].bgColor;
        bgImage.sprite = AppManager.instance.options.backgroundOptions[AppManager.instance.settings.background.ID].bgSprite;
        bgVideo.clip = AppManager.instance.options.backgroundOptions[AppManager.instance.settings.background.ID].bgVideo;
        bgType = AppManager.instance.options.backgroundOptions[AppManager.instance.settings.background.ID].bgType;

        // An odd way to differenciate between images and colors since I can't just set the sprite to none without errors
        if(bgImage.sprite == null) {
            // With no sprite, the Image draws a plain block of bgColor; with a sprite, a white
            // tint shows the sprite unchanged.
            bgImage.color = bgColor;
        } else {
            bgImage.color = new Color(1, 1, 1, 1);
        }
    }
}
