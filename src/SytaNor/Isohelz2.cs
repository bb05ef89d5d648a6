/*
 * Adapts this engine to the tournament Engine base. ReceiveBoard parses the position text into a
 * Board and hashes it; Search hands that Board to the Search object and reports its results
 * through the Engine events; Evaluate scores the search's leaf positions.
 * ZobristHashing.Initialize must run before the Search is built, since its transposition table and
 * every key use those tables. Evaluate scores each tile, then the big board's lines, then adds a
 * term for the tile the mover is sent to.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace SytaNor
{
    public class Isohelz2 : Engine
    {
        private Search search;
        private Board board;

        public Isohelz2() : base("Bramelor z2")
        {
            ZobristHashing.Initialize();
            search = new Search(new Board());
        }
        /// <summary>
        /// Positive values favour White. Decided tiles score 1000 or -1000 (Drawn scores 0), open
        /// tiles get a line-based score, each big-board line adds a third of its tiles' sum, and
        /// the sent-to tile adds a final adjustment.
        /// </summary>
        public static int Evaluate(Board board)
        {
            int evaluation = 0;
            int[] tileEval = new int[9];
            bool[] tileMated = new bool[9];
            bool[] tileNoEval = new bool[9];

            for (int i = 0; i < 9; i++)
            {
                switch (board.wonTile[i])
                {
                    case GameState.None:
                        break;
                    case GameState.White:
                        tileEval[i] = 1000;
                        tileMated[i] = true;
                        break;
                    case GameState.Black:
                        tileEval[i] = -1000;
                        tileMated[i] = true;
                        break;
                    case GameState.Drawn:
                        tileMated[i] = true;
                        break;
                }
            }

            {

                for (int tile = 0; tile < 9; tile++)
                {
                    if (tileMated[tile]) continue;

                    // A two-piece line flags its open cell with its colour, and adds to w2 or b2
                    // only if the last flagged cell of the line, if any, lacks that colour's flag;
                    // a single-piece line adds only if no cell of the line is flagged.
                    GameState[] claims = new GameState[9];
                    // nonBlocked counts empty lines. w2 or b2 gain 100 per two-in-a-row, or 75
                    // when its open cell sends play to a decided tile or back to this one; w1 or
                    // b1 gain 100 per single-piece line.
                    int nonBlocked = 0, w2, w1, b2, b1;
                    w2 = w1 = b2 = b1 = 0;

                    // Single-piece lines are scored in a second pass, after all claims are set.
                    List<int[]> oneInRow = new List<int[]>();

                    for (int i = 0; i < Board.WinningConfigurations.GetLength(0); i++)
                    {
                        GameState localEval = GameState.None;
                        int countWhite = 0, countBlack = 0;
                        int blank = -1;

                        for (int j = 0; j < Board.WinningConfigurations.GetLength(1); j++)
                        {
                            if (claims[Board.WinningConfigurations[i, j]] > GameState.None)
                                localEval = claims[Board.WinningConfigurations[i, j]];

                            switch (board.pieces[tile, Board.WinningConfigurations[i, j]])
                            {
                                case GameState.None:
                                    blank = Board.WinningConfigurations[i, j];
                                    break;
                                case GameState.White:
                                    countWhite++;
                                    break;
                                case GameState.Black:
                                    countBlack++;
                                    break;
                            }
                        }

                        //no one has claimed line
                        if (countWhite == 0 && countBlack == 0)
                            nonBlocked++;

                        //there is not a blocked line, add sub-evalutation based on line strength
                        else if (countWhite <= 0 || countBlack <= 0)
                        {
                            if (countWhite == 1)
                                oneInRow.Add(new int[] { Board.WinningConfigurations[i, 0], Board.WinningConfigurations[i, 1], Board.WinningConfigurations[i, 2] });
                            else if (countWhite == 2)
                            {
                                if (!localEval.HasFlag(GameState.White))
                                {
                                    if (tileMated[blank] || tile == blank) w2 += 75;
                                    else w2 += 100;
                                    claims[blank] |= GameState.White;
                                }
                            }
                            else if (countBlack == 1)
                                oneInRow.Add(new int[] { Board.WinningConfigurations[i, 0], Board.WinningConfigurations[i, 1], Board.WinningConfigurations[i, 2] });
                            else if (countBlack == 2)
                            {
                                if (!localEval.HasFlag(GameState.Black))
                                {
                                    if (tileMated[blank] || tile == blank) b2 += 75;
                                    else b2 += 100;
                                    claims[blank] |= GameState.Black;
                                }
                            }
                        }
                    }

                    for (int i = 0; i < oneInRow.Count; i++)
                    {
                        GameState localEval = GameState.None;
                        int countWhite = 0, countBlack = 0;

                        for (int j = 0; j < 3; j++)
                        {
                            if (claims[oneInRow[i][j]] > GameState.None)
                            {
                                localEval = claims[oneInRow[i][j]];
                                break;
                            }

                            switch (board.pieces[tile, oneInRow[i][j]])
                            {
                                case GameState.White:
                                    countWhite++;
                                    break;
                                case GameState.Black:
                                    countBlack++;
                                    break;
                            }
                        }

                        if (localEval == GameState.None)
                        {
                            if (countWhite == 1)
                                w1 += 100;
                            else if (countBlack == 1)
                                b1 += 100;
                        }
                    }

                    // A tile where both sides have two in a line keeps a score of 0.
                    if (w2 > 0 && b2 > 0)
                        continue;

                    if (w1 == 0 && w2 == 0 && b1 == 0 && b2 == 0 && nonBlocked == 0)
                        tileNoEval[tile] = true;
                    else
                    {
                        // Each empty line scales the score down by a third, truncating. For
                        // example, w2 = 100, w1 = 200 and one empty line give 300 + 200 = 500,
                        // then 500 - 500 / 3 = 334; three empty lines give 0.
                        tileEval[tile] = 3 * w2 + w1 - 3 * b2 - b1;
                        tileEval[tile] -= tileEval[tile] * nonBlocked / 3;
                    }
                }
            }

            // Adds a third of each big-board line's tile sum. A Drawn tile makes its line worth 0.
            // A line holding both a tile at 600 or more and a tile at -600 or less adds nothing.
            for (int i = 0; i < 8; i++)
            {
                int eval = 0;
                bool hasWhiteWon = false, hasBlackWon = false;
                for (int j = 0; j < 3; j++)
                {
                    if (board.wonTile[Board.WinningConfigurations[i, j]] == GameState.Drawn)
                    {
                        eval = 0;
                        break;
                    }

                    if (tileEval[Board.WinningConfigurations[i, j]] >= 600)
                        hasWhiteWon = true;
                    else if (tileEval[Board.WinningConfigurations[i, j]] <= -600)
                        hasBlackWon = true;
                    eval += tileEval[Board.WinningConfigurations[i, j]];
                }

                if (hasWhiteWon && hasBlackWon)
                    continue;

                eval /= 3;

                evaluation += eval;
            }

            // On a free move the score grows by half with White to move and shrinks by half with
            // Black: 200 becomes 300 or 100.
            if (board.currentTile == 9)
                evaluation += evaluation * (board.isPlayerWhite ? 1 : -1) / 2;
            else
            {
                // A decided target tile whose score has the mover's sign adds a tenth of that
                // score (100 or -100). A Drawn tile has sign 0 and falls through to the blank
                // count.
                if (tileMated[board.currentTile] && Math.Sign(tileEval[board.currentTile]) == (board.isPlayerWhite ? 1 : -1))
                {
                    evaluation += tileEval[board.currentTile] / 10;
                }
                else
                {
                    // Otherwise adds 50 per empty cell of the target tile, signed for the mover: 4
                    // blanks with Black to move give -200.
                    int blanks = 0;
                    for (int i = 0; i < 9; i++)
                    {
                        if (board.pieces[board.currentTile, i] == GameState.None)
                            blanks++;
                    }
                    evaluation += (board.isPlayerWhite ? 1 : -1) * 50 * blanks;
                }
            }
            return evaluation;
        }

        /// <summary>
        /// Returns the search counters as text only when debugLog is set; otherwise returns an
        /// empty string.
        /// </summary>
        public override string PrintDebugInformation()
        {
            string debugString = "";
            search.debug.time = debug.time;
            debug = search.debug;

            if (debugLog)
            {
                debugString += "Nodes: " + debug.nodes + "\nBranches Cut: " + debug.cutOffs + "\nTranspositions: " + debug.transpositions + "\nTime Elapsed: " + debug.time;
            }
            return debugString;
        }

        /// <summary>
        /// Expects three space-separated fields. The first holds 81 digits, each a GameState value
        /// (0 empty, 1 White, 2 Black), read row by row across the full 9x9 grid. The second field
        /// means White to move when its first character is 'w'. The third is one digit for the
        /// sent-to tile, with 9 meaning a free choice. A first field shorter than 81 characters
        /// throws IndexOutOfRangeException.
        /// </summary>
        public override void ReceiveBoard(string fen)
        {
            board = new Board
            {
                pieces = new GameState[9, 9],
                wonTile = new GameState[9],
                wonGame = GameState.None,
                isPlayerWhite = true,
                zobristKey = 0
            };

            string[] boardInformation = fen.Split(' ');
            int fenCounter = 0;

            for (int rank = 0; rank < 9; rank++)
            {
                for (int file = 0; file < 9; file++)
                {
                    // rank / 3 * 3 + file / 3 picks the tile and rank % 3 * 3 + file % 3 picks the
                    // cell, so rank 4, file 7 is tile 5 cell 4.
                    board.pieces[rank / 3 * 3 + file / 3, rank % 3 * 3 + file % 3] = (GameState)(boardInformation[0][fenCounter] - '0');
                    fenCounter++;
                }
            }

            // Fills wonTile from the pieces; the key changes these calls make are discarded when
            // the key is recomputed below.
            for (int i = 0; i < 9; i++)
            {
                board.IsTileFull(i);
            }
            board.UpdateWonGame();

            board.isPlayerWhite = (boardInformation[1][0] == 'w');
            board.currentTile = (boardInformation[2][0] - '0');

            board.zobristKey = ZobristHashing.CalculateZobristKey(board);
        }

        public override int Search(int depth)
        {
            // Board is a struct, so this copies its fields, but the search shares the same piece
            // and result arrays, and its make and unmake pairs work on them directly.
            search.board = board;
            evaluation = search.StartSearch(depth);
            maxPly = SytaNor.Search.maxPly;

            onEvaluationChanged?.Invoke(evaluation);
            onBestMoveChanged?.Invoke(new Engine.Move(search.bestMove.GetTile(), search.bestMove.GetCell()));
            onEngineLinesChanged?.Invoke(search.engineLine);

            onFinishedSearch?.Invoke();
            return evaluation;
        }
    }
}
