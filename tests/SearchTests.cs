/*
 * Tests the engine: transposition table lookups and their mate-score shift by ply, the Zobrist
 * number file, keys kept up by MakeMove and UnmakeMove, drawn tiles, mirror symmetry of
 * evaluation, and what a search announces. Every test that needs statics or files builds a Scene
 * first and runs one frame of it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using Xunit;

namespace SytaNor {
    public class SearchTests {
        [Fact]
        public void TheTableAnswersOnlyForItsKeyAtEnoughDepthWithAValueThatDecidesTheWindow() {
            // Key 107 below is 7 plus the size of 100 given here, yet its lookup and stored move
            // both miss.
            TranspositionTable table = new TranspositionTable(default, 100);
            Move move = new Move(4, 4, true);
            table.StoreEvaluation(7, 3, 0, 50, TranspositionTable.Exact, move);
            Assert.Equal(50, table.LookupEvaluation(7, 3, 0, -100, 100));
            // The entry was stored at depth 3, so a request for depth 4 misses and gives
            // int.MinValue.
            Assert.Equal(int.MinValue, table.LookupEvaluation(7, 4, 0, -100, 100));
            Assert.Equal(int.MinValue, table.LookupEvaluation(107, 3, 0, -100, 100));
            Assert.True(Move.SameMove(move, table.GetStoredMove(7)));
            Assert.True(table.GetStoredMove(107).IsInvalidMove());

            table.StoreEvaluation(8, 3, 0, 60, TranspositionTable.LowerBound, move);
            // A lower bound of 60 is only returned when it reaches beta: with beta 60 it is
            // returned, with beta 70 the lookup misses.
            Assert.Equal(60, table.LookupEvaluation(8, 2, 0, -100, 60));
            Assert.Equal(int.MinValue, table.LookupEvaluation(8, 2, 0, -100, 70));
            table.StoreEvaluation(9, 3, 0, -20, TranspositionTable.UpperBound, move);
            // An upper bound of -20 is only returned when it is at or below alpha: with alpha -20
            // it is returned, with alpha -30 it misses.
            Assert.Equal(-20, table.LookupEvaluation(9, 3, 0, -20, 100));
            Assert.Equal(int.MinValue, table.LookupEvaluation(9, 3, 0, -30, 100));

            // A mate 5 plies from the root, stored at ply 2, is a mate 7 plies from a root 2 plies earlier
            table.StoreEvaluation(10, 3, 2, 99995, TranspositionTable.Exact, move);
            // 99995 stored at ply 2 comes back at ply 4 as 99993, two lower. Exact entries are
            // returned even outside the -100 to 100 window.
            Assert.Equal(99993, table.LookupEvaluation(10, 3, 4, -100, 100));
            table.StoreEvaluation(11, 3, 2, -99995, TranspositionTable.Exact, move);
            // A losing mate moves the other way: -99995 at ply 2 is -99997 at ply 0.
            Assert.Equal(-99997, table.LookupEvaluation(11, 3, 0, -100, 100));
        }

        [Fact]
        public void TheZobristNumbersAreWrittenOnceAndReadBackAfter() {
            using(Scene scene = new Scene()) {
                string path = Path.Combine(scene.dataPath, "Zobrist", "Isohelz2.txt");
                // Constructing the engine writes the file when it is absent. The 200 numbers end
                // with the white-to-move number.
                new Isohelz2();
                string[] numbers = File.ReadAllText(path).Split(',');
                Assert.Equal(200, numbers.Length);
                Assert.Equal(ulong.Parse(numbers[199]), ZobristHashing.whiteToMove);

                numbers[199] = "12345";
                File.WriteAllText(path, string.Join(",", numbers));
                // A second engine takes the edited number, so an existing file is read and not
                // generated again.
                new Isohelz2();
                Assert.Equal(12345UL, ZobristHashing.whiteToMove);
            }
        }

        [Fact]
        public void TheKeyFollowsEveryMoveAndMovesToSymmetricPositionsAreSearchedOnce() {
            using(new Scene()) {
                Host.Frame(0);
                new Isohelz2();
                Board board = new Board().ResetBoard();
                Assert.Equal(ZobristHashing.CalculateZobristKey(board), board.zobristKey);
                // From the empty board, 15 moves are generated.
                Assert.Equal(15, new Search(board).GenerateMoves().Count);

                ulong start = board.zobristKey;
                Stack<Move> played = new Stack<Move>();
                for(int i = 0; i < Scene.WinningGame.Length; i += 2) {
                    // The third argument is true when currentTile is 9, as FREE_MOVE is in
                    // MoveTreeTests.
                    played.Push(new Move(Scene.WinningGame[i], Scene.WinningGame[i + 1], board.currentTile == 9));
                    board.MakeMove(played.Peek());
                    Assert.Equal(ZobristHashing.CalculateZobristKey(board), board.zobristKey);
                }
                Assert.Equal(GameState.White, board.wonGame);
                // Popping the stack undoes the moves newest first, which brings the key back to
                // its starting value.
                while(played.Count > 0) { board.UnmakeMove(played.Pop()); }
                Assert.Equal(start, board.zobristKey);

                // Tile 6 filled without a line
                board = new Board().ResetBoard();
                GameState[] drawn = { GameState.White, GameState.Black, GameState.White, GameState.White, GameState.Black, GameState.Black, GameState.Black, GameState.White };
                // Writing pieces directly leaves zobristKey unchanged, so the key is computed
                // again on the next line.
                for(int cell = 0; cell < drawn.Length; cell++) { board.pieces[6, cell] = drawn[cell]; }
                board.zobristKey = start = ZobristHashing.CalculateZobristKey(board);
                // Filling cell 8 leaves tile 6 full with no line, which makes it drawn.
                board.MakeMove(new Move(6, 8, true));
                Assert.Equal(GameState.Drawn, board.wonTile[6]);
                Assert.Equal(ZobristHashing.CalculateZobristKey(board), board.zobristKey);
                board.UnmakeMove(new Move(6, 8, true));
                Assert.Equal(start, board.zobristKey);

                // Tiles 6, 7 and 8 drawn in a line leave the game open
                for(int tile = 6; tile < 9; tile++) {
                    // Cells 0 to 7 repeat the drawn pattern and cell 8 is White, so each of tiles
                    // 6 to 8 is full.
                    for(int cell = 0; cell < 9; cell++) { board.pieces[tile, cell] = cell < 8 ? drawn[cell] : GameState.White; }
                    board.IsTileFull(tile);
                }
                Assert.Equal(GameState.None, board.UpdateWonGame());
                Search search = new Search(board);
                Assert.NotEmpty(search.GenerateMoves());
                // At depth 1 the open game gives no mate score.
                Assert.False(Search.IsMateScore(search.StartSearch(1)));
                // and a game that ends with them and no line is a draw
                board.wonTile = new[] { GameState.White, GameState.Black, GameState.White, GameState.Black, GameState.White, GameState.Black, GameState.Drawn, GameState.Drawn, GameState.Drawn };
                board.UpdateWonGame();
                // With every tile decided and no line of three, a depth 1 search scores 0.
                Assert.Equal(0, new Search(board).StartSearch(1));
            }
        }

        [Fact]
        public void MirroredPositionsEvaluateAlike() {
            const string grid = "020200100100000110000100100002002000010020000020112000002012000020010000020000000";
            // Each 81-character grid is read as 9 rows of 9, and every row is reversed.
            string mirrored = string.Concat(Enumerable.Range(0, 9).Select(row => new string(grid.Substring(row * 9, 9).Reverse().ToArray())));
            using(new Scene()) {
                Isohelz2 engine = new Isohelz2();
                engine.ReceiveBoard(grid + " w 8");
                int evaluation = engine.Search(0);
                engine.ReceiveBoard(mirrored + " w 6");
                // Only the mirroring and the tile number, 8 and then 6, differ between the two
                // depth 0 searches.
                Assert.Equal(evaluation, engine.Search(0));
            }
        }

        [Fact]
        public void AnOddDepthSearchTakesTheTileOnOfferAndAnnouncesItsScoreAsItGoes() {
            using(new Scene()) {
                Host.Frame(0);
                Isohelz2 engine = new Isohelz2();
                List<int> evaluations = new List<int>();
                Engine.onEvaluationChanged = evaluations.Add;
                Engine.Move best = default;
                Engine.onBestMoveChanged = move => best = move;

                // White plays in tile 0, holding cells 3 and 4
                engine.ReceiveBoard(Scene.Play(new global::Board(), 4).GetFEN());
                int evaluation = engine.Search(1);
                Assert.Equal(new Engine.Move(0, 5), best);
                // The returned score matches the second-to-last score announced, not the last one.
                Assert.Equal(evaluation, evaluations[evaluations.Count - 2]);
            }
        }
    }
}
