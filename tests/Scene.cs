/*
 * Builds the scene as the example does, in a data folder of its own, runs its frames and ends it
 * through OnDestroy. The scripts share statics, so the tests run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Scene : IDisposable {
    /// <summary>
    /// White wins tiles 0, 1 and 2 and with them the game on the last move; Black wins tiles 3 and 4
    /// on its last two moves.
    /// </summary>
    public static readonly int[] WinningGame = { 0, 3, 3, 0, 0, 4, 4, 0, 0, 5, 5, 1, 1, 3, 3, 1, 1, 4, 4, 1, 1, 5, 5, 2, 2, 3, 3, 2, 2, 4, 4, 2, 2, 5 };

    public readonly string dataPath;

    public Scene(string dataPath = null, string engineSettings = null) {
        this.dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(this.dataPath);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", this.dataPath);
        if(engineSettings != null) { File.WriteAllText(Path.Combine(this.dataPath, "engine_settings.txt"), engineSettings); }

        new GameObject().AddComponent<AppManager>().options = new AvailableOptions();
        new GameObject().AddComponent<GameManager>();
    }

    public static T Add<T>() where T : Component, new() { return new GameObject().AddComponent<T>(); }

    /// <summary>
    /// Plays the first moves of WinningGame on the board and returns it
    /// </summary>
    public static Board Play(Board board, int moves) {
        for(int i = 0; i < moves; i++) {
            Assert.True(board.PlacePiece(WinningGame[2 * i], WinningGame[2 * i + 1]));
        }
        return board;
    }

    /// <summary>
    /// Runs frames of 20 ms until done says so, failing after a minute
    /// </summary>
    public static void RunUntil(Func<bool> done) {
        Stopwatch clock = Stopwatch.StartNew();
        while(!done()) {
            Assert.True(clock.Elapsed < TimeSpan.FromMinutes(1), "timed out");
            Thread.Sleep(20);
            Host.Frame(0.02f);
        }
    }

    public void Dispose() {
        Host.Quit();
        EngineLinesManager.onDepthChanged = null;
        Engine.onEvaluationChanged = null;
        Engine.onBestMoveChanged = null;
        Engine.onEngineLinesChanged = null;
        Engine.onFinishedSearch = null;
    }
}
