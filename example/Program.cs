/*
 * The start, playing Unity's part: makes the scene's objects through the stand-in, plays the moves
 * on its command line (pairs of tile and cell, 0-8) on the board as clicks would, then runs frames
 * and prints each report that EngineLinesManager.onDepthChanged announces. It quits through
 * OnDestroy after the number of reports asked for (--reports N, 1 by default), when the engine
 * stops without one (a mate or the end of the tree), or at once with engine NONE.
 *   dotnet run --project example -- [--reports N] [tile cell]...
 */
using System;
using System.Linq;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Program {
    public static void Main(string[] args) {
        int reportsWanted = 1;
        if(args.Length > 1 && args[0] == "--reports") {
            reportsWanted = int.Parse(args[1]);
            args = args.Skip(2).ToArray();
        }

        new GameObject().AddComponent<AppManager>().options = new AvailableOptions();
        new GameObject().AddComponent<GameManager>();
        EngineManager engineManager = new GameObject().AddComponent<EngineManager>();
        BackgroundManager backgroundManager = new GameObject().AddComponent<BackgroundManager>();
        backgroundManager.bgImage = new GameObject().AddComponent<Image>();
        backgroundManager.bgVideo = new GameObject().AddComponent<VideoPlayer>();

        for(int i = 0; i + 1 < args.Length; i += 2) {
            if(!GameManager.instance.board.PlacePiece(int.Parse(args[i]), int.Parse(args[i + 1]))) {
                Console.WriteLine("Refused: tile " + args[i] + " cell " + args[i + 1]);
            }
        }
        Console.WriteLine("Position: " + GameManager.instance.board.GetFEN());

        int reports = 0;
        DateTime? finishedAt = null;
        EngineLinesManager.onDepthChanged += () => {
            reports++;
            finishedAt = null;
            Report(engineManager);
        };
        Engine.onFinishedSearch += () => finishedAt = DateTime.Now;

        Host.Frame();
        if(AppManager.instance.engineSettings.engine.EngineOption == EngineSettings.Engine.EngineOptions.NONE) {
            Report(engineManager);
        }
        else {
            while(reports < reportsWanted && (finishedAt == null || DateTime.Now - finishedAt < TimeSpan.FromSeconds(1))) {
                Thread.Sleep(10);
                Host.Frame();
            }
            if(reports < reportsWanted) {
                Console.Write("Engine stopped: ");
                Report(engineManager);
            }
        }

        Host.Quit();
    }

    private static void Report(EngineManager engineManager) {
        Console.WriteLine("depth " + engineManager.depth + " eval " + engineManager.GetEvalString()
            + " best " + engineManager.bestMove.tile + " " + engineManager.bestMove.cell
            + " line" + string.Concat((engineManager.bestLine ?? new()).Select(move => " " + move.tile + ":" + move.cell)));
    }
}
