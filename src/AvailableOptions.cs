using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// The choices the settings index into. The sprite and the clip are blank placeholders for the art.
/// </summary>
public class AvailableOptions {
    public BackgroundOption[] backgroundOptions = {
        new BackgroundOption() { bgType = BackgroundOption.BackgroundType.COLOR, bgColor = new Color(0.2f, 0.2f, 0.2f, 1) },
        new BackgroundOption() { bgType = BackgroundOption.BackgroundType.IMAGE, bgColor = new Color(1, 1, 1, 1), bgSprite = new Sprite() },
        new BackgroundOption() { bgType = BackgroundOption.BackgroundType.VIDEO, bgColor = new Color(0, 0, 0, 1), bgVideo = new VideoClip() },
    };
}
