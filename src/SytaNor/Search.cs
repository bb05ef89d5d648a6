/*
 * Searches the game tree with negamax alpha-beta. SearchMoves makes each generated move on the
 * shared board, recurses with the window negated and then unmakes the move, so every call must
 * leave the board as it found it. Results are cached in the transposition table by Zobrist key,
 * and the table also supplies the best known move, which SortMoves tries first. GenerateMoves
 * drops moves whose resulting positions are rotations or reflections of ones already kept.
 * StartSearch resets the per-search state and maxPly, runs one fixed-depth search and copies out
 * the root's best move.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SytaNor
{
    public class Search
    {
        private static readonly int infinity = 9999999;
        private static readonly int mateScore = 100000;
        public TranspositionTable tt;

        public Move bestMoveThisIteration;
        public int bestEvalThisIteration;

        public Move bestMove;
        public int bestEval;
        public List<Engine.Move> engineLine;

        /// <summary>
        /// Deepest ply reached by the latest search; it is static so the Engine wrapper can read
        /// it.
        /// </summary>
        public static int maxPly;

        public Board board;
        public Engine.DebugEngine debug;

        public Search(Board board)
        {
            this.board = board;
            tt = new TranspositionTable(board, 64000);
        }

        public List<Move> GenerateMoves()
        {
            List<Move> moves = new List<Move>();
			
			if (board.wonGame > GameState.None)
				return moves;
			
            // For a forced tile, every empty cell is a candidate, minus those whose resulting
            // position is symmetric to an already kept move.
            if (board.currentTile != 9)
            {
                for (int cell = 0; cell < 9; cell++)
                {
                    if (board.pieces[board.currentTile, cell] == GameState.None)
                    {
                        Move move = new Move(board.currentTile, cell, false);
                        bool isDuplicate = false;

                        foreach (Move move1 in moves)
                        {
                            if (board.CompareMove(move, move1))
                            {
                                isDuplicate = true;
                                break;
                            }
                        }

                        if (!isDuplicate)
                            moves.Add(move);
                    }
                }
            }
            else
            {
                for (int tile = 0; tile < 9; tile++)
                {
                    // Only open tiles are used, whose results are None.
                    if (board.wonTile[tile] <= GameState.None)
                    {
                        for (int cell = 0; cell < 9; cell++)
                        {
                            if (board.pieces[tile, cell] == GameState.None)
                            {
                                Move move = new Move(tile, cell, true);
                                bool isDuplicate = false;

                                foreach (Move move1 in moves)
                                {
                                    // Symmetries map corner tiles to corners, edge tiles to edges
                                    // and the centre to itself, so only kept moves in the same
                                    // class are compared. A continue inside this switch skips to
                                    // the next kept move, while a break goes on to CompareMove.
                                    switch (move.GetTile())
                                    {
                                        case 0:
                                        case 2:
                                        case 6:
                                        case 8:
                                            if (move1.GetTile() == 0 || move1.GetTile() == 2 || move1.GetTile() == 6 || move1.GetTile() == 8)
                                                break;
                                            continue;
                                        case 1:
                                        case 3:
                                        case 5:
                                        case 7:
                                            if (move1.GetTile() == 1 || move1.GetTile() == 3 || move1.GetTile() == 5 || move1.GetTile() == 7)
                                                break;
                                            continue;
                                        case 4:
                                            if (move1.GetTile() == 4)
                                                break;
                                            continue;
                                    }

                                    if (board.CompareMove(move, move1))
                                    {
                                        isDuplicate = true;
                                        break;
                                    }

                                }

                                if (!isDuplicate)
                                    moves.Add(move);
                            }
                        }
                    }
                }
            }
            return SortMoves(moves);
        }
        /// <summary>
        /// Scores each move by playing it. Winning a tile adds 20 for a corner, 15 for an edge and
        /// 25 for the centre; sending the opponent to a decided tile costs 5; the table's stored
        /// move gets 10000 so it is tried first.
        /// </summary>
        public List<Move> SortMoves(List<Move> moves)
        {
            int[] moveValue = new int[moves.Count];
            Move principalVariation = tt.GetStoredMove(board.zobristKey);

            for (int i = 0; i < moves.Count; i++)
            {
                int moveVal = 0;

                board.MakeMove(moves[i]);

                // After MakeMove the side to move has flipped, so the mover is the colour opposite
                // to isPlayerWhite.
                if (board.wonTile[moves[i].GetTile()] == (board.isPlayerWhite ? GameState.Black : GameState.White))
                {
                    switch (moves[i].GetTile())
                    {
                        case 1:
                        case 3:
                        case 5:
                        case 7:
                            moveVal += 15;
                            break;
                        case 0:
                        case 2:
                        case 6:
                        case 8:
                            moveVal += 20;
                            break;
                        case 4:
                            moveVal += 25;
                            break;
                    }
                }

                if (board.wonTile[moves[i].GetCell()] > GameState.None)
                    moveVal -= 5;

                int k = 0;
                for (int j = 0; j < 3; j++)
                {
                    for (int l = 0; l < 3; l++)
                    {
                        if (board.pieces[j, l] == GameState.None)
                            k++;
                    }
                }

                moveVal += 9 - k;

                if (Move.SameMove(moves[i], principalVariation))
                    moveVal += 10000;

                board.UnmakeMove(moves[i]);

                moveValue[i] = moveVal;
            }

            // Insertion sort, highest score first, that keeps equal scores in their generated
            // order: scores 5, 20, 10 end as 20, 10, 5.
            for (int i = 0; i < moves.Count - 1; i++)
            {
                for (int j = i + 1; j > 0; j--)
                {
                    int swapIndex = j - 1;
                    if (moveValue[swapIndex] < moveValue[j])
                    {
                        (moves[j], moves[swapIndex]) = (moves[swapIndex], moves[j]);
                        (moveValue[j], moveValue[swapIndex]) = (moveValue[swapIndex], moveValue[j]);
                    }
                }
            }
            return moves;
        }

        /// <summary>
        /// Resets the best move to the invalid value and engineLine to depth empty slots, then runs
        /// one search of the given depth. SearchMoves scores for the side to move, so the result is
        /// negated when Black is to move.
        /// </summary>
        public int StartSearch(int depth)
        {
            bestEvalThisIteration = bestEval = 0;
            bestMoveThisIteration = bestMove = new Move { value = Move.InvalidMoveValue };
            engineLine = new List<Engine.Move>(new Engine.Move[depth]);

            maxPly = -1;
            int score = SearchMoves(depth, 0, -infinity, infinity) * (board.isPlayerWhite ? 1 : -1);

            bestMove = bestMoveThisIteration;
            bestEval = bestEvalThisIteration;

            return score;
        }

        /// <summary>
        /// Returns the score for the side to move, clipped to [alpha, beta]. plyFromRoot counts
        /// plies from the root, and depth is the number of plies still to search.
        /// </summary>
        public int SearchMoves(int depth, int plyFromRoot, int alpha, int beta)
        {
            // Mate-distance pruning: no score here can beat a mate found at this ply, so the
            // window is narrowed to plus or minus (mateScore - plyFromRoot). At ply 3 that is
            // -99997..99997, and an empty window returns at once.
            if (plyFromRoot > 0)
            {
                alpha = System.Math.Max(alpha, -mateScore + plyFromRoot);
                beta = System.Math.Min(beta, mateScore - plyFromRoot);
                if (alpha >= beta)
                {
                    if (plyFromRoot > maxPly) maxPly = plyFromRoot;
                    return alpha;
                }
            }

            // int.MinValue means there is no usable table entry.
            int ttVal = tt.LookupEvaluation(board.zobristKey, depth, plyFromRoot, alpha, beta);

            if (ttVal != int.MinValue)
            {
                if (plyFromRoot > maxPly) maxPly = plyFromRoot;
                debug.transpositions++;

                // At the root, a table hit still has to set the best move and score, which are
                // taken from the entry in slot key % size.
                if (plyFromRoot == 0)
                {
                    bestMoveThisIteration = tt.GetStoredMove(board.zobristKey);
                    bestEvalThisIteration = tt.entries[board.zobristKey % (ulong)tt.size].value;
                }

                return ttVal;
            }

            if (depth == 0)
            {
                if (plyFromRoot > maxPly) maxPly = plyFromRoot;
                return Isohelz2.Evaluate(board) * (board.isPlayerWhite ? 1 : -1);
            }

            List<Move> moves = GenerateMoves();

            // No moves means the game is decided or there is no empty cell where play is allowed.
            // Without a winner it scores as a draw; otherwise it scores as a loss for the side to
            // move, and adding plyFromRoot makes a loss at ply 5 score -99995, so quicker wins
            // rank higher.
            if (moves.Count == 0)
            {
                if (plyFromRoot > maxPly) maxPly = plyFromRoot;
                if (board.wonGame == GameState.None)
                    return 0; // Stalemate Draw
                return -mateScore + plyFromRoot; // Check Mate
            }

            // Stored with the result: UpperBound while no move raises alpha, Exact once one does,
            // and LowerBound together with beta on a cut-off.
            int evalType = TranspositionTable.UpperBound;
            Move bestMoveInPosition = moves[0];

            foreach (Move move in moves)
            {
                board.MakeMove(move);
                int eval = -SearchMoves(depth - 1, plyFromRoot + 1, -beta, -alpha);
                board.UnmakeMove(move);

                debug.nodes++;

                if (eval >= beta)
                {
                    tt.StoreEvaluation(board.zobristKey, depth, plyFromRoot, beta, TranspositionTable.LowerBound, move);
                    debug.cutOffs++;

                    return beta;
                }
            
                if (eval > alpha)
                {
                    evalType = TranspositionTable.Exact;
                    bestMoveInPosition = move;

                    // Records the move for this ply. plyFromRoot is below the root depth here
                    // because depth 0 returns earlier, so the index stays inside engineLine.
                    engineLine[plyFromRoot] = new Engine.Move(move.GetTile(), move.GetCell());
                    alpha = eval;

                    // New bests at the root are published through the Engine events while the
                    // search continues.
                    if (plyFromRoot == 0)
                    {
                        bestMoveThisIteration = move;
                        bestEvalThisIteration = eval;

                        Engine.onEvaluationChanged?.Invoke(eval * (board.isPlayerWhite ? 1 : -1));
                        Engine.onBestMoveChanged?.Invoke(new Engine.Move(move.GetTile(), move.GetCell()));
                        Engine.onEngineLinesChanged?.Invoke(engineLine);
                    }
                }
            }

            tt.StoreEvaluation(board.zobristKey, depth, plyFromRoot, alpha, evalType, bestMoveInPosition);

            return alpha;
        }

        /// <summary>
        /// Scores within 100 of mateScore come from a game won or lost within 100 plies.
        /// </summary>
        public static bool IsMateScore(int score)
        {
            return System.Math.Abs(score) > mateScore - 100;
        }
    }
}
