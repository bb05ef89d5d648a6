/*
 * Checks AppManager through a Scene whose frames the test runs by hand. A second instance destroys
 * itself, and the settings load with their defaults. Changed settings are found again in the same
 * data folder by the next scene. The valid-move flash moves up and down with frame time, and
 * BackgroundManager follows the chosen background. A settings change takes effect as soon as the
 * test invokes the static Update delegate, with no frame in between.
 */
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class AppTests {
    [Fact]
    public void OneAppManagerLoadsDefaultSettingsAndSavesBothFilesOnEveryUpdate() {
        string dataPath;
        using(Scene scene = new Scene()) {
            dataPath = scene.dataPath;
            AppManager app = AppManager.instance;
            AppManager second = Scene.Add<AppManager>();
            // The second component is destroyed but its reference is not null; the overloaded ==
            // counts a destroyed object as null, which Assert.Null would not.
            Assert.True(second == null);
            Assert.Same(app, AppManager.instance);

            // The first frame runs Start, after which the defaults are expected.
            Host.Frame(0);
            Assert.Equal(EngineSettings.Engine.EngineOptions.ISOHEL_Z2, app.engineSettings.engine.EngineOption);
            Assert.False(app.engineSettings.iterativeDeepening.isIterative);
            Assert.Equal(Settings.Notation.NotationOptions.RELATIVE, app.settings.notation.NotationOption);

            app.settings.notation.NotationOption = Settings.Notation.NotationOptions.CARDINAL;
            Settings.Update();
            app.engineSettings.iterativeDeepening.isIterative = true;
            EngineSettings.Update();
        }

        // A new Scene given the first one's folder reads back both files that the Update calls
        // saved.
        using(new Scene(dataPath)) {
            Host.Frame(0);
            Assert.Equal(Settings.Notation.NotationOptions.CARDINAL, AppManager.instance.settings.notation.NotationOption);
            Assert.True(AppManager.instance.engineSettings.iterativeDeepening.isIterative);
        }
    }

    [Fact]
    public void ValidMovesFlashUpToHalfTheFlashingSpeedAndBackToZero() {
        using(new Scene()) {
            AppManager app = AppManager.instance;
            Host.Frame(0);
            Assert.True(app.goingUp);
            app.settings.flashingSpeed.Value = 1000;

            // At a speed of 1000, each 0.125 s frame moves the flash by 125: up to 500, half the
            // speed, then down to 0 and up again.
            float[] expected = { 125, 250, 375, 500, 375, 250, 125, 0, 125 };
            foreach(float progression in expected) {
                Host.Frame(0.125f);
                Assert.Equal(progression, app.flashProgression);
            }

            app.settings.validMoveFlashing.isFlashing = false;
            // With flashing off, the progression keeps its last value, 125.
            Host.Frame(0.125f);
            Assert.Equal(125, app.flashProgression);
        }
    }

    [Fact]
    public void TheBackgroundShowsTheChosenColourImageOrVideo() {
        using(new Scene()) {
            BackgroundManager background = Scene.Add<BackgroundManager>();
            background.bgImage = Scene.Add<Image>();
            background.bgVideo = Scene.Add<VideoPlayer>();
            BackgroundOption[] options = AppManager.instance.options.backgroundOptions;

            // The first frame applies option 0, a plain colour: no sprite and no clip.
            Host.Frame(0);
            Assert.Null(background.bgImage.sprite);
            Assert.Equal(options[0].bgColor, background.bgImage.color);
            Assert.Null(background.bgVideo.clip);

            AppManager.instance.settings.background.ID = 1;
            Settings.Update();
            Assert.Same(options[1].bgSprite, background.bgImage.sprite);
            Assert.Equal(new Color(1, 1, 1, 1), background.bgImage.color);

            AppManager.instance.settings.background.ID = 2;
            Settings.Update();
            Assert.Same(options[2].bgVideo, background.bgVideo.clip);
            Assert.Equal(BackgroundOption.BackgroundType.VIDEO, background.bgType);
        }
    }
}
