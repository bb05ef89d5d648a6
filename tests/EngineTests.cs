/*
 * Runs the engines through EngineManager in a Scene, on the board of the fixed game that
 * Scene.Play follows. Scene.RunUntil runs frames until a report or a mate arrives. Settings are
 * passed as JSON text, and keys left out keep their defaults, so Iterative still uses engine z2.
 * One test also drives Isohelz1 directly on a game that is already over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using SytaNor;
using Xunit;

public class EngineTests {
    private const string Iterative = "{\"iterativeDeepening\":{\"isIterative\":true},\"debug\":{\"isDebug\":true}}";

    /// <summary>
    /// Plays the first moves of Scene.WinningGame and adds the EngineManager, which starts at the
    /// next frame
    /// </summary>
    private static EngineManager StartAnalysis(int moves) {
        Scene.Play(GameManager.instance.board, moves);
        return Scene.Add<EngineManager>();
    }

    /// <summary>
    /// Runs frames until the engine finds a mate, then more, to see that it stops there
    /// </summary>
    private static void RunUntilMate(EngineManager engineManager) {
        // 99919 lies 81 under 100000; the tests take any higher eval as a mate found.
        Scene.RunUntil(() => engineManager.eval > 99919);
        int frames = 0;
        // Five more frames show that no deeper search changes the result.
        Scene.RunUntil(() => ++frames > 5);
    }

    [Fact]
    public void TheDefaultEngineAnalysesTheBoardOnAThreadAtDepthSixAndReportsWhenDone() {
        using(new Scene()) {
            int reports = 0;
            EngineLinesManager.onDepthChanged += () => reports++;
            EngineManager engineManager = StartAnalysis(4);
            // Without iterative deepening, a single search at depth 6 gives the first report.
            Scene.RunUntil(() => reports > 0);

            Assert.Equal(6, engineManager.depth);
            Assert.True(GameManager.instance.board.IsValidMove(engineManager.bestMove.tile, engineManager.bestMove.cell));
            Assert.Equal(engineManager.bestMove, engineManager.bestLine[0]);
            Assert.Matches(@"^[+-]\d+\.\d\d$", engineManager.GetEvalString());
        }
    }

    [Fact]
    public void IterativeDeepeningReportsDepthAfterDepthAndLogsTheCountersAndTheTime() {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // The search logs from another thread, so the writer is synchronized.
        Console.SetOut(TextWriter.Synchronized(log));
        try {
            using(new Scene(engineSettings: Iterative)) {
                List<int> depths = new List<int>();
                EngineManager engineManager = StartAnalysis(4);
                // The handler is subscribed before any frame, so no report is missed; the first
                // depth reported is 2.
                EngineLinesManager.onDepthChanged += () => depths.Add(engineManager.depth);
                Scene.RunUntil(() => depths.Count >= 3);
                Assert.Equal(new[] { 2, 3, 4 }, depths.Take(3));
            }
        }
        finally { Console.SetOut(console); }

        Assert.Contains("Nodes: ", log.ToString());
        // The first search may end within the frame it starts in; the later ones take frames
        Match time = Regex.Matches(log.ToString(), @"Time Elapsed: (\S+)").Cast<Match>().Last();
        Assert.True(float.Parse(time.Groups[1].Value) > 0);
    }

    [Fact]
    public void WithoutAnEngineTheEvaluationIsEvenAndNothingIsSearched() {
        // EngineOption 0 is NONE, the first member of the enum.
        using(new Scene(engineSettings: "{\"engine\":{\"EngineOption\":0}}")) {
            int reports = 0;
            EngineLinesManager.onDepthChanged += () => reports++;
            int frames = 0;
            EngineManager engineManager = StartAnalysis(4);
            Scene.RunUntil(() => ++frames > 5);
            Assert.Equal(0, reports);
            Assert.Equal("+0.00", engineManager.GetEvalString());
            // No search runs, so bestMove keeps (-1, -1).
            Assert.Equal(new Engine.Move(-1, -1), engineManager.bestMove);
        }
    }

    [Theory]
    [InlineData(35, "+0.35")]
    [InlineData(-120, "-1.20")]
    [InlineData(99997, "+M3")]
    [InlineData(-99998, "-M2")]
    public void TheEvaluationReadsInHundredthsOrAsMovesToMate(int eval, string text) {
        // 35 reads as +0.35 in hundredths; 99997 lies 3 under 100000 and reads as M3.
        Assert.Equal(text, new EngineManager { eval = eval }.GetEvalString());
    }

    [Fact]
    public void EngineZ2FindsAWinInOneAndStopsDeepeningThere() {
        using(new Scene(engineSettings: Iterative)) {
            int reports = 0;
            EngineLinesManager.onDepthChanged += () => reports++;
            EngineManager engineManager = StartAnalysis(16);
            RunUntilMate(engineManager);
            // After 16 moves, White wins at once with tile 2, cell 5.
            Assert.Equal(new Engine.Move(2, 5), engineManager.bestMove);
            Assert.Equal("+M1", engineManager.GetEvalString());
            // Depth 1 ends on the win, which the next depth scores as mate
            Assert.Equal(2, engineManager.depth);
            Assert.Equal(1, reports);
        }
    }

    [Fact]
    public void EngineZ1FindsAWinInOneAndGivesNoMoveButTheResultOnceTheGameIsOver() {
        // EngineOption 1 is ISOHEL_Z1.
        using(new Scene(engineSettings: "{\"engine\":{\"EngineOption\":1}}")) {
            EngineManager engineManager = StartAnalysis(16);
            RunUntilMate(engineManager);
            Assert.Equal(new Engine.Move(2, 5), engineManager.bestMove);
            Assert.Equal("+M1", engineManager.GetEvalString());
        }

        Isohelz1 engine = new Isohelz1();
        Engine.Move best = default;
        Engine.onBestMoveChanged = move => best = move;
        engine.ReceiveBoard(Scene.Play(new Board(), 17).GetFEN());
        // The game is already won, so the root returns -100000 for Black to move, which becomes
        // +100000 from White's side, and bestMoves keeps (-1, -1).
        Assert.Equal(100000, engine.Search(3));
        Assert.Equal(new Engine.Move(-1, -1), best);
        // The delegate is static, and = replaced any handler, so it is cleared for later tests.
        Engine.onBestMoveChanged = null;
    }
}
