/*
 * Holds one game's record: variant, termination text, rated flag, both players, a time control per
 * side, and the root of its move tree.
 */
using System.Collections.Generic;

public class Game {
    public string variant;
    public string termination;
    public bool isRated;

    public Player whiteP;
    public Player blackP;

    public TimeControl whiteTC;
    public TimeControl blackTC;
    public MoveNode moves;

    /// <summary>
    /// Creates a default game, unknown winner and standard variant
    /// </summary>
    public Game() {
        variant = "standard";
        termination = "";
        isRated = false;
        whiteP = null;
        blackP = null;
        whiteTC = new TimeControl() { time = -1, perMove = 0, delay = 0, increments = new List<TimeControl.Increment>() };
        blackTC = new TimeControl() { time = -1, perMove = 0, delay = 0, increments = new List<TimeControl.Increment>() };
        // The root node holds a fresh Board, with tile and cell of -1, outside the 0 to 8 range
        // that Board uses.
        moves = new MoveNode() { board = new Board(), cell = -1, tile = -1 };
    }
}
