/*
 * Stores a game as a tree of moves, where each node holds the tile and cell played, the board
 * after it and check flags. nextMoves[0] is the main line and later children are variations. A
 * position list names a node by the child chosen at each branch plus a step count along the last
 * line. PrintAllMoves writes the tree as numbered text, putting one alternative in braces and
 * several on tab-indented lines. ConvertPGN reads such text back by spacing punctuation, splitting
 * tokens and letting ConvertPGNLine build nodes recursively through AddMove, checking each move on
 * a cloned board.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class MoveNode
{
    /// <summary>
    /// Children of this node: index 0 continues the main line and later entries are variations.
    /// </summary>
    List<MoveNode> nextMoves = new List<MoveNode>();
    /// <summary>
    /// Null marks the root of the tree; every upward walk stops there.
    /// </summary>
    private MoveNode previousMove;
    public int tile;
    public int cell;
    public Board board;

    public MoveProperties properties;
    /// <summary>
    /// Flags combine; a '#' move read by ConvertPGNLine gets CHECK | CHECKMATE, which is 6.
    /// </summary>
    [System.Flags]
    public enum MoveProperties
    {
        NONE = 0,
        FREE_MOVE = 1,
        CHECK = 2,
        CHECKMATE = 4
    }

    /// <summary>
    /// Static, so it is shared by all nodes; PrintAllMoves resets it to 0 before each root line.
    /// </summary>
    public static int pleaseDontFuckUp;

    // Returns the first move
    public MoveNode FirstMove()
    {
        MoveNode p = this;
        while (p.previousMove != null)
            p = p.PreviousMove();

        return p;
    }

    /// <summary>
    /// Returns this rather than null at the root, so callers can step repeatedly without null
    /// checks.
    /// </summary>
    public MoveNode PreviousMove()
    {
        if (previousMove == null)
            return this;
        return previousMove;
    }

    /// <summary>
    /// Follows only the main line (index 0) and returns this at a leaf.
    /// </summary>
    public MoveNode NextMove()
    {
        if (nextMoves.Count <= 0)
            return this;
        return nextMoves[0];
    }

    public MoveNode LastMove()
    {
        MoveNode p = this;
        while (p.nextMoves.Count > 0)
            p = p.NextMove();

        return p;
    }

    /// <summary>
    /// Entries before the last choose a child index at a branch, after skipping forward through
    /// single-child nodes; the last entry is a count of main-line steps. Example: [3] goes three
    /// moves down the main line, and [1, 2] walks to the first branch, takes child 1, then two more
    /// steps. Returns null if the steps run past a leaf.
    /// </summary>
    public MoveNode GetMove(List<int> position)
    {
        MoveNode p = FirstMove();

        if (position.Count > 0)
        {
            for (int i = 0; i < position.Count - 1; i++)
            {
                while (p.nextMoves.Count == 1)
                    p = p.NextMove();

                p = p.nextMoves[position[i]];
            }

            for (int i = 0; i < position[position.Count - 1]; i++)
            {
                if (p.nextMoves.Count == 0)
                    return null;

                p = p.NextMove();
            }
        }

        return p;
    }

    /// <summary>
    /// Inverse of GetMove, built walking up to the root. A branching parent puts this child's index
    /// at the front. A single-child parent adds a step, but only until the first branch is found.
    /// Example: two moves below child 1 of the only branch gives [1, 2].
    /// </summary>
    public List<int> GetPosition()
    {
        List<int> position = new List<int> { 0 };

        MoveNode move = this;
        while (move.previousMove != null)
        {
            MoveNode previousMove = move;
            move = move.PreviousMove();
            if (move.nextMoves.Count > 1)
            {
                for (int i = 0; i < move.nextMoves.Count; i++)
                {
                    if (move.nextMoves[i] == previousMove)
                    {
                        position.Insert(0, i);
                        break;
                    }
                }
            }
            else if (position.Count == 1)
                position[0]++;
        }

        return position;
    }

    /// <summary>
    /// If a child with the same tile, cell and equal board exists, it is returned, so re-entering a
    /// move adds no duplicate. A new child is appended and becomes the main line only when it is
    /// the first.
    /// </summary>
    public MoveNode AddMove(int tile, int cell, Board board, MoveProperties properties)
    {
        for (int i = 0; i < nextMoves.Count; i++)
        {
            if (nextMoves[i].cell == cell && nextMoves[i].tile == tile && nextMoves[i].board.Equals(board))
                return nextMoves[i];
        }

        MoveNode nextMove = new MoveNode() {tile = tile, cell = cell, board = board, properties = properties, previousMove = this};
        nextMoves.Add(nextMove);
        return nextMove;
    }

    /// <summary>
    /// Like the other overload, but it also edits the caller's position list in place so the list
    /// names the returned node. A match on a single child adds one step; a match among several
    /// children stores its index and appends 0. A new node adds a step under a leaf; otherwise it
    /// stores the new index and appends 0. Example: at [2], where the node already has one
    /// different child, the list becomes [1, 0].
    /// </summary>
    public MoveNode AddMove(int tile, int cell, Board board, MoveProperties properties, List<int> position)
    {
        MoveNode move = GetMove(position);
        if (move.nextMoves.Count == 1)
        {
            if (move.nextMoves[0].cell == cell && move.nextMoves[0].tile == tile && move.nextMoves[0].board.Equals(board))
            {
                position[position.Count - 1]++;
                return move.NextMove();
            }
        }
        else
        {
            for (int i = 0; i < move.nextMoves.Count; i++)
            {
                if (move.nextMoves[i].cell == cell && move.nextMoves[i].tile == tile && move.nextMoves[i].board.Equals(board))
                {
                    position[position.Count - 1] = i;
                    position.Add(0);
                    return move.nextMoves[i];
                }
            }
        }

        MoveNode nextMove = new MoveNode() { tile = tile, cell = cell, board = board, properties = properties, previousMove = move };

        if (position.Count > 0)
        {
            if (move.nextMoves.Count == 0)
                position[position.Count - 1]++;
            else
            {
                position[position.Count - 1] = move.nextMoves.Count;
                position.Add(0);
            }
        }
        else
            position.Add(1);

        move.nextMoves.Add(nextMove);
        return nextMove;
    }

    /// <summary>
    /// Walking up to the root, each branching parent swaps this path's child with its former index
    /// 0. The whole path from the root then becomes the main line; other children keep their slots.
    /// </summary>
    public void MakeMoveMainLine()
    {
        MoveNode currentNode = this;
        while (currentNode.previousMove != null)
        {
            if (currentNode.previousMove.nextMoves.Count > 1)
            {
                int nextMoveIndex = currentNode.previousMove.nextMoves.FindIndex((MoveNode p) => p == currentNode);
                currentNode.previousMove.nextMoves[nextMoveIndex] = currentNode.previousMove.nextMoves[0];
                currentNode.previousMove.nextMoves[0] = currentNode;
            }

            currentNode = currentNode.PreviousMove();
        }
    }

    /// <summary>
    /// Maps indices 0 to 8 to names in the notation chosen in settings; 4 is "c" in both.
    /// Out-of-range numbers or an unknown option give an empty string.
    /// </summary>
    public static string NumToNotation(int num)
    {
        switch (AppManager.instance.settings.notation.NotationOption)
        {
            case Settings.Notation.NotationOptions.RELATIVE:
                switch (num)
                {
                    case 0:
                        return "tl";
                    case 1:
                        return "te";
                    case 2:
                        return "tr";
                    case 3:
                        return "le";
                    case 4:
                        return "c";
                    case 5:
                        return "re";
                    case 6:
                        return "bl";
                    case 7:
                        return "be";
                    case 8:
                        return "br";
                    default:
                        return "";
                }

        case Settings.Notation.NotationOptions.CARDINAL:
        switch (num)
            {
                case 0:
                    return "nw";
                case 1:
                    return "n";
                case 2:
                    return "ne";
                case 3:
                    return "w";
                case 4:
                    return "c";
                case 5:
                    return "e";
                case 6:
                    return "sw";
                case 7:
                    return "s";
                case 8:
                    return "se";
                default:
                    return "";
            }

        default:
            return "";
        }
    }

    public string PrintMove()
    {
        string s = "";

        // The tile prefix is written only for free moves; ConvertPGNLine takes the tile from
        // board.currentTile when it is missing.
        if (properties.HasFlag(MoveProperties.FREE_MOVE))
            s += NumToNotation(tile) + ":";
        
        s += NumToNotation(cell);

        // CHECKMATE takes precedence, so a node flagged with both prints only "#".
        if (properties.HasFlag(MoveProperties.CHECK) && !properties.HasFlag(MoveProperties.CHECKMATE))
            s += "+";
        else if (properties.HasFlag(MoveProperties.CHECKMATE))
            s += "#";

        return s;
    }

    public string PrintAllMoves()
    {
        string s = "";
        // Each root child starts its own line at ply 2, so numbering begins at "1. ".
        for (int i = 0; i < FirstMove().nextMoves.Count; i++)
        {
            if (i != 0)
                s += "\n";
            pleaseDontFuckUp = 0;
            s += PrintAllMoves(FirstMove().nextMoves[i], 0, 2);
        }

        return s;
    }

    /// <summary>
    /// ply / 2 is the move number: even plies print "n. " before the move, and a line starting on
    /// an odd ply prints "n... ". One child continues the loop. Two children put the alternative in
    /// braces inline before the main line. Three or more put each alternative on a new line
    /// indented one tab deeper, then the main line at the current indent.
    /// </summary>
    public static string PrintAllMoves(MoveNode currentNode, int indent, int ply)
    {
        string s = "";

        for (int i = 0; i < indent; i++)
            s += '\t';

        if (ply % 2 == 1)
            s += ply / 2 + "... ";

        while (true)
        {
            if (ply % 2 == 0)
                s += ply / 2 + ". ";

            switch (currentNode.nextMoves.Count)
            {
                case 0:
                    s += currentNode.PrintMove();
                    return s;
                case 1:
                    s += currentNode.PrintMove() + " ";
                    currentNode = currentNode.NextMove();
                    ply++;
                    continue;
                case 2:
                    s += currentNode.PrintMove() + " ";
                    s += "{ " + PrintAllMoves(currentNode.nextMoves[1], 0, ply + 1) + " } ";
                    s += PrintAllMoves(currentNode.nextMoves[0], 0, ply + 1);
                    return s;
                default:
                    s += currentNode.PrintMove() + " ";
                    for (int i = 1; i < currentNode.nextMoves.Count; i++)
                        s += "\n" + PrintAllMoves(currentNode.nextMoves[i], indent + 1, ply + 1);

                    s += "\n" + PrintAllMoves(currentNode.nextMoves[0], indent, ply + 1);
                    return s;
            }
        }
    }

    public static MoveNode ConvertPGN(string pgn)
    {
        // Ensures a space before '{', line breaks and '*', and after '#', '+', '.' and '}', so
        // Split separates them. An inserted space shifts the current character to i + 1, and the
        // next pass sees the space and adds nothing. A newline stays attached to the text after
        // it, keeping its tabs for ConvertPGNLine.
        for (int i = 1; i < pgn.Length - 1; i++)
        {
            switch(pgn[i])
            {
                case '{':
                case '\n':
                case '\r':
                case '*':
                    if (pgn[i - 1] != ' ')
                        pgn = pgn.Insert(i, " ");
                    continue;

                case '#':
                case '+':
                case '.':
                case '}':
                    break;
                
                default:
                    continue;
            }

            switch (pgn[i])
            {
                case '#':
                case '+':
                case '.':
                case '}':
                    if (pgn[i + 1] != ' ')
                        pgn = pgn.Insert(i + 1, " ");
                    break;
                default:
                    break;
            }

            
        }

        string[] moveArray = pgn.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        // The root has tile and cell -1 and a new Board as the starting position. A PGNInputError
        // is logged and gives null.
        MoveNode initialMove = new MoveNode() { tile = -1, cell = -1, board = new Board() , previousMove = null};

        try
        {
            ConvertPGNLine(moveArray, initialMove);
        }
        catch(PGNInputError e)
        {
            UnityEngine.Debug.Log(e.Message);
            return null;
        }

        return initialMove;
    }

    /// <summary>
    /// Adds each recognised token as a move below currentMove; tokens whose square matches no name,
    /// such as move numbers, '}' or '*', fall through unused. Null slots left by the array copies
    /// below are skipped.
    /// </summary>
    public static void ConvertPGNLine(string[] moves, MoveNode initialMove)
    {
        MoveNode currentMove = initialMove;
        for (int i = 0; i < moves.Length; i++)
        {
            if (moves[i] == null)
                continue;

            if (moves[i].Substring(0, 1) == "{")
            {
                // Nested braces are counted until the matching '}'. Afterwards i points at that
                // closing token.
                int bracketCounter = 1;
                List<string> variant = new List<string>();
                int iPlus = i + 1;
                while(bracketCounter > 0)
                {
                    if (iPlus >= moves.Length)
                    {
                        try
                        {
                            throw new PGNInputError(i + " Expecting '}' after " + moves[i] + moves[i + 1]);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            throw new PGNInputError(i + " Expected a move after " + moves[i]);
                        }
                    }

                    if (moves[iPlus].Substring(0, 1) == "{")
                    {
                        bracketCounter++;
                    }
                    else if (moves[iPlus].Substring(moves[iPlus].Length - 1) == "}")
                    {
                        bracketCounter--;
                    }
                    variant.Add(moves[iPlus]);

                    i++;
                    iPlus++;
                }

                try
                {
                    // The rest after the block is parsed first, so the main continuation becomes
                    // nextMoves[0] before the braced variation is added from the same node. The
                    // break then ends this call, because both recursions consumed everything.
                    string[] mainLine = new string[moves.Length - i];
                    Array.Copy(moves, i + 1, mainLine, 0, moves.Length - i - 1);
                    ConvertPGNLine(mainLine, currentMove);

                    mainLine = variant.ToArray();

                    ConvertPGNLine(mainLine, currentMove);
                }
                catch(PGNInputError e)
                {
                    UnityEngine.Debug.Log(e);
                    throw e;
                }
                break;
            }

            else if (moves[i].Substring(0, 1) == "\n")
            {
                // A newline token followed by tabs starts an indented variation. That block ends
                // only by returning or throwing.
                int tabs = 0;

                List<string> variant = new List<string>();
                bool foundVariantEnd;
                foreach (char c in moves[i].Substring(1))
                {
                    if (c == '\t')
                        tabs++;
                    else
                    {
                        variant.Add(moves[i].Substring(tabs + 1));
                        break;
                    }
                }

                if (tabs != 0)
                {
                    foundVariantEnd = false;
                    int iPlus = i + 1;
                    while (!foundVariantEnd)
                    {
                        if (iPlus >= moves.Length)
                        {
                            try
                            {
                                throw new PGNInputError(i + " Expecting a new line with " + tabs + " tabs after " + moves[i + 1]);
                            }
                            catch (IndexOutOfRangeException)
                            {
                                throw new PGNInputError(i + " Expected a move after " + moves[i]);
                            }
                        }
                        int foundTabs = 0;

                        if (moves[iPlus].Substring(0, 1) == "\n")
                        {
                            foreach (char c in moves[iPlus].Substring(1))
                            {
                                if (c != '\t')
                                    break;
                                foundTabs++;
                            }
                            // A line with the same tab count is a sibling variation: the collected
                            // tokens are parsed from currentMove and a new collection starts.
                            if (foundTabs == tabs)
                            {
                                try
                                {
                                    ConvertPGNLine(variant.ToArray(), currentMove);
                                    variant.Clear();
                                    variant.Add(moves[iPlus].Substring(tabs + 1));
                                    i = iPlus;
                                }
                                catch (PGNInputError e)
                                {
                                    UnityEngine.Debug.Log(e);
                                    throw e;
                                }
                            }
                            else if (foundTabs == tabs - 1)
                            {
                                try
                                {
                                    string[] mainLine = variant.ToArray();
                                    ConvertPGNLine(mainLine, currentMove);
                                    i = iPlus;

                                    mainLine = new string[moves.Length - 1];

                                    Array.Copy(moves, i, mainLine, 0, moves.Length - i);

                                    mainLine[0] = mainLine[0].Substring(tabs + 1);
                                    ConvertPGNLine(mainLine, currentMove);

                                    // check to see if mainline is selected as mainline
                                    MoveNode holder = currentMove.nextMoves[0];
                                    currentMove.nextMoves[0] = currentMove.nextMoves[currentMove.nextMoves.Count - 1];
                                    currentMove.nextMoves[currentMove.nextMoves.Count - 1] = holder;

                                }
                                catch(PGNInputError e)
                                {
                                    throw e;
                                }
                                return;
                            }
                            else
                            {
                                if (foundTabs < tabs - 1)
                                    throw new PGNInputError(i + " Negative difference of tabs between variant and main line.  Expecting at least " + (tabs + 1) + " tabs on new lines");
                                else
                                    UnityEngine.Debug.Log(moves[iPlus]);
                                // Deeper lines stay inside the variation and are handled when it
                                // is parsed recursively.
                                variant.Add(moves[iPlus].Substring(foundTabs + 1));
                            }
                        }
                        else
                            variant.Add(moves[iPlus]);

                        iPlus++;
                    }
                }
            }

            // A move is "tile:cell" or "cell", optionally ending in '+' or '#'.
            string[] moveSplit = moves[i].Split(':');
            string endSquare = moveSplit[moveSplit.Length - 1];

            if (endSquare.Substring(endSquare.Length - 1) == "#" || endSquare.Substring(endSquare.Length - 1) == "+")
                endSquare = endSquare.Substring(0, endSquare.Length - 1);

            if (NotationToNum(endSquare) != -1)
            {
                if (moveSplit.Length == 2)
                {
                    MoveProperties moveProperties = MoveProperties.NONE;

                    // Get tile of piece
                    int tile = NotationToNum(moveSplit[0]);

                    // currentTile 9 means the tile is free and is flagged FREE_MOVE. Otherwise the
                    // written tile must equal currentTile.
                    if (currentMove.board.currentTile == 9)
                        moveProperties |= MoveProperties.FREE_MOVE;
                    else if (currentMove.board.currentTile != NotationToNum(moveSplit[0]))
                        throw new PGNInputError(i + " Tile specified does not match the current tile on the position after the previous move " + moves[i]);

                    int cell;
                    if (moveSplit[1].Substring(moveSplit[1].Length - 1) == "#" || moveSplit[1].Substring(moveSplit[1].Length - 1) == "+")
                        cell = NotationToNum(moveSplit[1].Substring(0, moveSplit[1].Length - 1));
                    else
                        cell = NotationToNum(moveSplit[1]);

                    
                    // Played on a clone so the parent node's board stays unchanged.
                    Board b = currentMove.board.Clone();
                    if (!b.PlacePiece(tile, cell))
                        throw new PGNInputError(i + " Invalid Move: Either tile is won or cell is occupied " + moves[i]);

                    // '#' must appear exactly when b.GetBit(9, 9) equals b.GetPlayer(true), and
                    // '+' exactly when b.GetBit(tile, 9) does; any mismatch is an error. Example:
                    // "tl:c+" with currentTile 9 gives tile 0, cell 4 and FREE_MOVE | CHECK.
                    if (moveSplit[1].Substring(moveSplit[1].Length - 1) == "#" && b.GetBit(9, 9) == b.GetPlayer(true))
                    {
                        moveProperties |= MoveProperties.CHECK | MoveProperties.CHECKMATE;
                        moveSplit[1] = moveSplit[1].Substring(0, moveSplit[1].Length - 1);
                    }
                    else if(moveSplit[1].Substring(moveSplit[1].Length - 1) == "#" || b.GetBit(9, 9) == b.GetPlayer(true))
                        throw new PGNInputError(i + " Invalid Move: Contradictory Checkmate information " + moves[i]);
                    else if (moveSplit[1].Substring(moveSplit[1].Length - 1) == "+" && b.GetBit(tile, 9) == b.GetPlayer(true))
                    {
                        moveProperties |= MoveProperties.CHECK;
                        moveSplit[1] = moveSplit[1].Substring(0, moveSplit[1].Length - 1);
                    }
                    else if (moveSplit[1].Substring(moveSplit[1].Length - 1) == "+" || b.GetBit(tile, 9) == b.GetPlayer(true))
                        throw new PGNInputError(i + " Invalid Move: Contradictory Check information " + moves[i]);


                    if (cell == -1)
                        throw new PGNInputError(i + " Incorrectly formatted " + moves[i]);

                    currentMove = currentMove.AddMove(tile, cell, b, moveProperties);
                }
                else
                {
                    MoveProperties moveProperties = MoveProperties.NONE;

                    // Get tile of piece
                    int tile = currentMove.board.currentTile;
                    if (tile == 9)
                        throw new PGNInputError(i + " Invalid Move: tile of piece is ambiguous " + moves[i]);
                        


                    int cell;
                    if (moveSplit[0].Substring(moveSplit[0].Length - 1) == "#" || moveSplit[0].Substring(moveSplit[0].Length - 1) == "+")
                        cell = NotationToNum(moveSplit[0].Substring(0, moveSplit[0].Length - 1));
                    else
                        cell = NotationToNum(moveSplit[0]);

                    Board b = currentMove.board.Clone();
                    if (!b.PlacePiece(tile, cell))
                        throw new PGNInputError(i + " Invalid Move: Either tile is won or cell is occupied " + moves[i]);

                    if (moveSplit[0].Substring(moveSplit[0].Length - 1) == "#" && b.GetBit(9, 9) == b.GetPlayer(true))
                    {
                        moveProperties |= MoveProperties.CHECK | MoveProperties.CHECKMATE;
                        moveSplit[0] = moveSplit[0].Substring(0, moveSplit[0].Length - 1);
                    }
                    else if (moveSplit[0].Substring(moveSplit[0].Length - 1) == "#" || b.GetBit(9, 9) == b.GetPlayer(true))
                        throw new PGNInputError(i + " Invalid Move: Contradictory Checkmate information " + moves[i]);
                    else if (moveSplit[0].Substring(moveSplit[0].Length - 1) == "+" && b.GetBit(tile, 9) == b.GetPlayer(true))
                    {
                        moveProperties |= MoveProperties.CHECK;
                        moveSplit[0] = moveSplit[0].Substring(0, moveSplit[0].Length - 1);
                    }
                    else if (moveSplit[0].Substring(moveSplit[0].Length - 1) == "+" || b.GetBit(tile, 9) == b.GetPlayer(true))
                        throw new PGNInputError(i + " Invalid Move: Contradictory Check information " + moves[i]);

                    currentMove = currentMove.AddMove(tile, cell, b, moveProperties);
                }
            }
        }
    }

    /// <summary>
    /// Accepts both naming sets whatever the setting, so text written under either option parses.
    /// -1 lets ConvertPGNLine skip non-move tokens.
    /// </summary>
    public static int NotationToNum(string notation)
    {
        switch (notation)
        {
            case "nw":
            case "tl":
                return 0;
            case "n":
            case "te":
                return 1;
            case "ne":
            case "tr":
                return 2;
            case "w":
            case "le":
                return 3;
            case "c":
                return 4;
            case "e":
            case "re":
                return 5;
            case "sw":
            case "bl":
                return 6;
            case "s":
            case "be":
                return 7;
            case "se":
            case "br":
                return 8;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Logs the entries separated by spaces, e.g. [1, 2] prints "1 2 ".
    /// </summary>
    public void DebugPosition(List<int> position)
    {
        string s = "";
        foreach (int i in position)
            s += i + " ";

        UnityEngine.Debug.Log(s);
    }
}

/// <summary>
/// Thrown by ConvertPGNLine with the token index at the start of the message; ConvertPGN catches
/// it, logs it and returns null.
/// </summary>
public class PGNInputError : System.Exception
{
    public PGNInputError() { }
    public PGNInputError(string message) : base(message) { }
    public PGNInputError(string message, System.Exception inner) : base(message, inner) { }
}
