/*
 * Holds one position: pieces[tile, cell] for all 81 cells, each tile's result, the game result,
 * the tile the mover is sent to (9 means any open tile) and a Zobrist key updated with every
 * change. MakeMove and UnmakeMove must be paired last-in first-out, since UnmakeMove rebuilds the
 * sent-to tile from the move's flag and clears results instead of saving them. Rotated and
 * reflected copies carry no key, so CompareBoard recomputes keys when testing the square's eight
 * symmetries.
 */
using System;

namespace SytaNor
{
    public struct Board
    {
        public GameState[,] pieces;

        public GameState[] wonTile;

        public GameState wonGame;

        /// <summary>
        /// 0..8 is the tile the mover must play in and 9 is a free choice; the value also indexes
        /// ZobristHashing.currentTile.
        /// </summary>
        public int currentTile;

        public bool isPlayerWhite;

        public ulong zobristKey;

        public static readonly byte[,] WinningConfigurations = new byte[,]
        {
            { 0, 1, 2 },
            { 0, 3, 6 },
            { 0, 4, 8 },
            { 1, 4, 7 },
            { 2, 4, 6 },
            { 2, 5, 8 },
            { 3, 4, 5 },
            { 6, 7, 8 }
        };

        public Board ResetBoard()
        {
            return new Board
            {
                pieces = new GameState[9, 9],
                wonTile = new GameState[9],
                wonGame = GameState.None,
                currentTile = 9,
                isPlayerWhite = true,
                zobristKey = ZobristHashing.whiteToMove ^ ZobristHashing.currentTile[9],
            };
        }

        /// <summary>
        /// The inner loop stops on the first empty or mismatched cell, so reaching j == 2 means
        /// three equal pieces. A win XORs the tile's pieces out of the key and its winner in,
        /// because CalculateZobristKey hashes a decided tile by its result alone.
        /// </summary>
        public GameState UpdateWonTile(int tile)
        {
            for (int i = 0; i < WinningConfigurations.GetLength(0); i++)
            {
                GameState[] line = new GameState[3];
                for (int j = 0; j < WinningConfigurations.GetLength(1); j++)
                {
                    line[j] = pieces[tile, WinningConfigurations[i, j]];
                    if (line[j] == GameState.None || (j > 0 && line[j] != line[j - 1]))
                        break;
                    if (j == 2 && line[j] == line[0])
                    {
                        wonTile[tile] = line[0];
                        HashPieces(tile);
                        // Row 1 is used for White and row 2 for Black, the same rows that value %
                        // 3 gives elsewhere.
                        zobristKey ^= ZobristHashing.tileArray[(int)wonTile[tile], tile];
                        return line[0];
                    }
                }
            }
            return GameState.None;
        }

        /// <summary>
        /// XORs each piece of the tile into the key, or out of it again.
        /// </summary>
        private void HashPieces(int tile)
        {
            for (int index = 0; index < 9; index++)
            {
                if (pieces[tile, index] != GameState.None)
                    zobristKey ^= ZobristHashing.pieceArray[(int)pieces[tile, index] - 1, tile * 9 + index];
            }
        }

        /// <summary>
        /// Returns true when the tile is won or has no empty cell. A full tile with no line becomes
        /// Drawn and is hashed in row 0, which Drawn (3) reaches by % 3.
        /// </summary>
        public bool IsTileFull(int tile)
        {
            if (UpdateWonTile(tile) == GameState.None)
            {
                for (int i = 0; i < 9; i++)
                {
                    if (pieces[tile, i] == GameState.None)
                        return false;
                }
                wonTile[tile] = GameState.Drawn;
                HashPieces(tile);
                zobristKey ^= ZobristHashing.tileArray[0, tile];
            }
            return true;
        }

        /// <summary>
        /// A result that is already set is returned unchanged; wonGame is not part of the key. Drawn
        /// tiles win no line for either side.
        /// </summary>
        public GameState UpdateWonGame()
        {
            if (wonGame != GameState.None)
                return wonGame;

            for (int i = 0; i < WinningConfigurations.GetLength(0); i++)
            {
                GameState[] line = new GameState[3];
                for (int j = 0; j < WinningConfigurations.GetLength(1); j++)
                {
                    line[j] = wonTile[WinningConfigurations[i, j]];
                    if (line[j] == GameState.None || line[j] == GameState.Drawn || (j > 0 && line[j] != line[j - 1]))
                        break;
                    if (j == 2 && line[j] == line[0])
                    {
                        wonGame = line[0];
                        return line[0];
                    }
                }
            }
            return GameState.None;
        }

        /// <summary>
        /// The old sent-to tile is XORed out before results are updated and the new one is XORed in
        /// after, since the new tile depends on whether the target tile is now decided.
        /// </summary>
        public void MakeMove(Move move)
        {
            pieces[move.GetTile(), move.GetCell()] = isPlayerWhite ? GameState.White : GameState.Black;
            zobristKey ^= ZobristHashing.pieceArray[isPlayerWhite ? 0 : 1, move.GetTile() * 9 + move.GetCell()];
            zobristKey ^= ZobristHashing.whiteToMove;
            zobristKey ^= ZobristHashing.currentTile[currentTile];

            IsTileFull(move.GetTile());
            UpdateWonGame();

            // Any result above None frees the opponent: playing cell 3 when tile 3 is Drawn sets
            // currentTile to 9.
            if (wonTile[move.GetCell()] > GameState.None)
                currentTile = 9;
            else
                currentTile = move.GetCell();

            zobristKey ^= ZobristHashing.currentTile[currentTile];

            isPlayerWhite = !isPlayerWhite;
        }

        public void UnmakeMove(Move move)
        {
            zobristKey ^= ZobristHashing.whiteToMove;
            zobristKey ^= ZobristHashing.currentTile[currentTile];

            if (wonTile[move.GetTile()] != GameState.None)
            {
                // % 3 maps Drawn (3) to row 0 and leaves White at 1 and Black at 2.
                zobristKey ^= ZobristHashing.tileArray[(int)wonTile[move.GetTile()] % 3, move.GetTile()];
                wonTile[move.GetTile()] = GameState.None;
                HashPieces(move.GetTile());
            }

            zobristKey ^= ZobristHashing.pieceArray[(int)pieces[move.GetTile(), move.GetCell()] - 1, move.GetTile() * 9 + move.GetCell()];
            pieces[move.GetTile(), move.GetCell()] = GameState.None;

            // No moves are generated once the game is decided, so no game result existed before
            // this move.
            wonGame = GameState.None;
            // A move made without a free choice was played in the tile it was sent to, so that
            // tile was the previous currentTile.
            currentTile = move.GetFreeMove() ? 9 : move.GetTile();

            zobristKey ^= ZobristHashing.currentTile[currentTile];
            isPlayerWhite = !isPlayerWhite;
        }

        /// <summary>
        /// Mirrors left to right on the full 9x9 grid: column c becomes 8 - c before splitting back
        /// into tile and cell, so tile 0 cell 0 goes to tile 2 cell 2. zobristKey stays 0.
        /// </summary>
        public Board ReflectBoard()
        {
            GameState[,] newPieces = new GameState[9, 9];
            GameState[] newWonTile = new GameState[9];

            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 9; j++)
                {
                    int outsideIndexCol = i % 3 * 3 + j % 3;
                    int outsideIndexRow = i / 3 * 3 + j / 3;

                    int reflectedIndexCol = -outsideIndexCol + 8;

                    newPieces[outsideIndexRow / 3 * 3 + reflectedIndexCol / 3,
                              outsideIndexRow % 3 * 3 + reflectedIndexCol % 3] = pieces[i, j];
                }
                newWonTile[ReflectPos(i)] = wonTile[i];
            }

            int newCurrentTile = ReflectPos(currentTile);

            return new Board
            {
                pieces = newPieces,
                wonTile = newWonTile,
                currentTile = newCurrentTile,
                wonGame = wonGame,
                isPlayerWhite = isPlayerWhite
            };
        }

        /// <summary>
        /// Quarter-turns about cell (4, 4) by col' = col*c - row*s, row' = col*s + row*c. With
        /// turns = 1, s = 1 and c = 0, so the new column is 8 - row and the new row is col: tile 0
        /// cell 0 goes to tile 2 cell 2, matching RotatePos(0, 1). turns must not be negative.
        /// zobristKey stays 0.
        /// </summary>
        public Board RotateBoard(int turns)
        {
            GameState[,] newPieces = new GameState[9, 9];
            GameState[] newWonTile = new GameState[9];
            int s = Sin(turns);
            int c = Sin(turns + 1);

            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 9; j++)
                {
                    int outsideIndexCol = i % 3 * 3 + j % 3;
                    int outsideIndexRow = i / 3 * 3 + j / 3;

                    int rotatedIndexColEdge = (outsideIndexCol - 4) * c - (outsideIndexRow - 4) * s + 4;
                    int rotatedIndexRowEdge = (outsideIndexCol - 4) * s + (outsideIndexRow - 4) * c + 4;

                    newPieces[rotatedIndexRowEdge / 3 * 3 + rotatedIndexColEdge / 3,
                        rotatedIndexRowEdge % 3 * 3 + rotatedIndexColEdge % 3] = pieces[i, j];
                }

                newWonTile[RotatePos(i, turns)] = wonTile[i];
            }

            int newCurrentTile = RotatePos(currentTile, turns);

            return new Board
            {
                pieces = newPieces,
                wonTile = newWonTile,
                currentTile = newCurrentTile,
                wonGame = wonGame,
                isPlayerWhite = isPlayerWhite
            };
        }

        /// <summary>
        /// Mirrors 0..8 within a 3x3 grid (0 and 2 swap, 4 stays); 9 passes through.
        /// </summary>
        public static int ReflectPos(int pos)
        {
            if (pos == 9)
                return 9;

            int col = pos % 3;
            int row = pos / 3;

            col = -col + 2;

            return row * 3 + col;
        }

        /// <summary>
        /// Applies the same rotation on a 3x3 grid centred at -1..1. For example, pos 0 with turns
        /// 1 is col -1, row -1, which rotates to col 1, row -1, giving 0 * 3 + 2 = 2. 9 passes
        /// through.
        /// </summary>
        public static int RotatePos(int pos, int turns)
        {
            if (pos == 9)
                return 9;

            int col = pos % 3;
            int row = pos / 3;

            col--;
            row--;

            int s = Sin(turns);
            int c = Sin(turns + 1);

            int colRotated = col * c - row * s;
            int rowRotated = col * s + row * c;

            colRotated++;

            return (rowRotated + 1) * 3 + colRotated;
        }

        /// <summary>
        /// Each of the four rotations is tested plain and then mirrored, covering all eight
        /// symmetries; outside debug mode Equals compares keys only.
        /// </summary>
        public static bool CompareBoard(Board a, Board b)
        {
            for (int i = 0; i < 4; i++)
            {
                Board rotated = a.RotateBoard(i);
                rotated.zobristKey = ZobristHashing.CalculateZobristKey(rotated);

                if (rotated.Equals(b))
                    return true;

                rotated = rotated.ReflectBoard();
                rotated.zobristKey = ZobristHashing.CalculateZobristKey(rotated);
                if (rotated.Equals(b))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Plays move1 on a clone and move2 on this board, tests for a symmetric match and then
        /// unmakes move2. The clone's key starts at 0, which does not matter because CompareBoard
        /// recomputes the key of its first argument.
        /// </summary>
        public bool CompareMove(Move move1, Move move2)
        {
            Board boardClone = Clone();
            boardClone.MakeMove(move1);
            MakeMove(move2);

            if (CompareBoard(boardClone, this))
            {
                UnmakeMove(move2);
                return true;
            }

            UnmakeMove(move2);
            return false;
        }

        /// <summary>
        /// Debug mode compares every field and logs a hash collision when keys match but positions
        /// differ; otherwise equality is key equality.
        /// </summary>
        public bool Equals(Board board)
        {
            if (AppManager.instance.engineSettings.debug.isDebug)
            {
                bool isCollision = zobristKey == board.zobristKey;
                if (isPlayerWhite != board.isPlayerWhite)
                {
                    if (isCollision) UnityEngine.Debug.Log("collision");
                    return false;
                }

                if (wonGame != board.wonGame)
                {
                    if (isCollision) UnityEngine.Debug.Log("collision");
                    return false;
                }

                if (currentTile != board.currentTile)
                {
                    if (isCollision) UnityEngine.Debug.Log("collision");
                    return false;
                }

                for (int i = 0; i < 9; i++)
                {
                    if (wonTile[i] != board.wonTile[i])
                    {
                        if (isCollision) UnityEngine.Debug.Log("collision");
                        return false;
                    }
                }

                for (int i = 0; i < 9; i++)
                {
                    for (int j = 0; j < 9; j++)
                    {
                        if (pieces[i, j] != board.pieces[i, j])
                        {
                            if (isCollision) UnityEngine.Debug.Log("collision");
                            return false;
                        }
                    }
                }
                return true;
            }

            return zobristKey == board.zobristKey;
        }

        /// <summary>
        /// Integer sine of a quarter-turn count: 0, 1, 0, -1 for 0..3 mod 4; Sin(turns + 1) gives
        /// the cosine.
        /// </summary>
        public static int Sin(int input)
        {
            input %= 4;

            if (input % 2 != 1)
                return 0;
            return 2 - input;
        }

        /// <summary>
        /// Copies the arrays; zobristKey is not copied and stays 0.
        /// </summary>
        public Board Clone()
        {
            return new Board
            {
                pieces = (GameState[,])pieces.Clone(),
                wonTile = (GameState[])wonTile.Clone(),
                wonGame = wonGame,
                currentTile = currentTile,
                isPlayerWhite = isPlayerWhite
            };
        }

        /// <summary>
        /// Logs the 9x9 grid in the same rank and file order that ReceiveBoard reads, followed by
        /// currentTile and the side to move.
        /// </summary>
        public void Print()
        {
            string board = "";
            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 9; j++)
                {
                    board += pieces[i / 3 * 3 + j / 3, i % 3 * 3 + j % 3] switch
                    {
                        GameState.None => "-",
                        GameState.White => "X",
                        GameState.Black => "O",
                        _ => "",
                    };
                    if (j % 3 == 2)
                        board += "|";
                }
                board += "\n";

                if (i % 3 == 2)
                    board += "---+---+---+\n";
            }

            board += "\n" + currentTile.ToString() + " " + isPlayerWhite.ToString();

            UnityEngine.Debug.Log(board);
        }
    }
}
