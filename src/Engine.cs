using System.Collections.Generic;

/// <summary>
/// Engine not the same as an AI
/// </summary>
 public abstract class Engine {
    /// <summary>
    /// Name of the engine
    /// </summary>
    public readonly string name;

    // Info
    /// <summary>
    /// Evaluations for the game, if player is black, eval is -eval
    /// </summary>
    public int evaluation;
    /// <summary>
    /// Best Possible Bet, in tuple form of tile, cell
    /// </summary>
    public List<Move> bestMoves;
    /// <summary>
    /// Max depth the engine has looked at, including the current depth. If this is a qsearch depth, it will be negative and calculation is super volatile
    /// </summary>
    public int maxPly;
    /// <summary>
    /// Best lines or "Principal Variation" in depth order 
    /// </summary>
    public List<List<Move>> engineLines;
    /// <summary>
    /// If the engine logs debug information to the console
    /// </summary>
    public bool debugLog;
    public DebugEngine debug;

    // Callback Events and Delegates
    public delegate void OnEvaluationChanged(int eval);
    public delegate void OnBestMoveChanged(Move move);
    public delegate void OnEngineLinesChanged(List<Move> move);
    public delegate void OnFinishedSearch();

    public static OnEvaluationChanged onEvaluationChanged;
    public static OnBestMoveChanged onBestMoveChanged;
    public static OnEngineLinesChanged onEngineLinesChanged;
    public static OnFinishedSearch onFinishedSearch;


    /// <summary>
    /// Creates a new Engine
    /// </summary>
    /// <param name="name"></param>
    public Engine(string name) { 
        this.name = name;
        // I know these lists could be encorporated into each other, but its easier to separate them for comparison
        bestMoves = new List<Move>();
        engineLines = new List<List<Move>>();
    }

    /// <summary>
    /// Tells the engine what fen has been sent
    /// </summary>
    /// <param name="fen"></param>
    public abstract void ReceiveBoard(string fen);

    /// <summary>
    /// Searches a given <paramref name="depth"/> and returns the evaluation
    /// </summary>
    /// <param name="depth"></param>
    /// <returns></returns>
    public abstract int Search(int depth);

    public struct DebugEngine {
        public float time;
        public int nodes;
        public int cutOffs;
        public int transpositions;
    }

    public struct Move {
        public int tile;
        public int cell;

        public Move(int tile, int cell) {
            this.tile = tile;
            this.cell = cell;
        }
    }

    public abstract string PrintDebugInformation();
}
