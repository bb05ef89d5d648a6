using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// One background the player can pick: a colour, an image or a video
/// </summary>
public class BackgroundOption {
    public enum BackgroundType { COLOR, IMAGE, VIDEO };

    public BackgroundType bgType;
    public Color bgColor;
    public Sprite bgSprite;
    public VideoClip bgVideo;
}
