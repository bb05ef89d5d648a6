/*
 * Engine z1: negamax with alpha-beta over the app's own Board, each move tried on a clone. A won
 * game scores as a loss for the side to move, at mate score less the plies from the root; a
 * position with no move and no winner scores 0; a leaf scores 100 for each tile White has won less
 * 100 for each tile Black has won.
 */
using System.Collections.Generic;

public class Isohelz1 : Engine {
    private const int infinity = 9999999;
    private const int mateScore = 100000;
    private Board board;

    public Isohelz1() : base("Bramelor z1") { }

    /// <summary>
    /// Reads the text of Board.GetFEN: 81 digits row by row across the 9x9 grid, the side to move
    /// and the sent-to tile. The pieces are set with Board's own edits, which work out the wins.
    /// </summary>
    public override void ReceiveBoard(string fen) {
        string[] boardInformation = fen.Split(' ');
        board = new Board();

        for(int rank = 0; rank < 9; rank++) {
            for(int file = 0; file < 9; file++) {
                char piece = boardInformation[0][rank * 9 + file];
                if(piece == '0') { continue; }

                board.editValue = piece == '1' ? Board.BoardEdit.WHITE : Board.BoardEdit.BLACK;
                board.SetPiece(rank / 3 * 3 + file / 3, rank % 3 * 3 + file % 3);
            }
        }

        board.isPlayerWhite = boardInformation[1][0] == 'w';
        board.currentTile = boardInformation[2][0] - '0';
    }

    public override int Search(int depth) {
        bestMoves = new List<Move> { new Move(-1, -1) };
        engineLines = new List<List<Move>> { new List<Move>(new Move[depth]) };
        maxPly = -1;

        evaluation = SearchMoves(board, depth, 0, -infinity, infinity) * (board.isPlayerWhite ? 1 : -1);

        onEvaluationChanged?.Invoke(evaluation);
        onBestMoveChanged?.Invoke(bestMoves[0]);
        onEngineLinesChanged?.Invoke(engineLines[0]);
        onFinishedSearch?.Invoke();
        return evaluation;
    }

    /// <summary>
    /// Returns the score for the side to move, clipped to [alpha, beta]
    /// </summary>
    private int SearchMoves(Board position, int depth, int plyFromRoot, int alpha, int beta) {
        if(plyFromRoot > maxPly) { maxPly = plyFromRoot; }

        if(position.GetBit(9, 9) != Board.Player.NONE) { return -mateScore + plyFromRoot; }

        if(depth == 0) {
            int score = 0;
            for(int tile = 0; tile < 9; tile++) {
                score += position.GetBit(9, tile) switch { Board.Player.WHITE => 100, Board.Player.BLACK => -100, _ => 0 };
            }
            return score * (position.isPlayerWhite ? 1 : -1);
        }

        bool hasMove = false;
        for(int tile = 0; tile < 9; tile++) {
            for(int cell = 0; cell < 9; cell++) {
                if(!position.IsValidMove(tile, cell)) { continue; }

                hasMove = true;
                Board next = position.Clone();
                next.PlacePiece(tile, cell);
                int eval = -SearchMoves(next, depth - 1, plyFromRoot + 1, -beta, -alpha);
                debug.nodes++;

                if(eval >= beta) {
                    debug.cutOffs++;
                    return beta;
                }

                if(eval > alpha) {
                    alpha = eval;
                    engineLines[0][plyFromRoot] = new Move(tile, cell);
                    if(plyFromRoot == 0) { bestMoves[0] = new Move(tile, cell); }
                }
            }
        }

        return hasMove ? alpha : 0;
    }

    public override string PrintDebugInformation() {
        return debugLog ? "Nodes: " + debug.nodes + "\nBranches Cut: " + debug.cutOffs + "\nTranspositions: " + debug.transpositions + "\nTime Elapsed: " + debug.time : "";
    }
}
