/*
 * Tests the game's move tree: how nodes are added, walked, found again by position, promoted to
 * the main line, printed in two notations, and read back from that text. Add builds each node the
 * way ConvertPGN is expected to, so trees built in code can be compared with trees parsed from
 * text. GameWithVariations builds a shared tree that the print and parse tests both check against
 * the Relative and Cardinal strings.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using Xunit;
using static MoveNode.MoveProperties;

public class MoveTreeTests {
    /// <summary>
    /// Adds a move with the properties that ConvertPGN gives it
    /// </summary>
    private static MoveNode Add(MoveNode node, int tile, int cell) {
        Board board = node.board.Clone();
        Assert.True(board.PlacePiece(tile, cell));
        // The move is marked free when the board before it has currentTile 9; CHECK and CHECKMATE
        // are then added from cell 9 of the played tile and of tile 9 on the board after the move.
        MoveNode.MoveProperties properties = node.board.currentTile == 9 ? FREE_MOVE : NONE;
        if(board.GetBit(tile, 9) == board.GetPlayer(true)) { properties |= CHECK; }
        if(board.GetBit(9, 9) == board.GetPlayer(true)) { properties |= CHECKMATE; }
        return node.AddMove(tile, cell, board, properties);
    }

    /// <summary>
    /// Scene.WinningGame, with Black's first move varied once and White's last move twice
    /// </summary>
    private static MoveNode GameWithVariations() {
        MoveNode root = new Game().moves;
        MoveNode node = root;
        // WinningGame holds 34 numbers, which are 17 tile and cell pairs, so i runs from 0 to 32.
        for(int i = 0; i < Scene.WinningGame.Length; i += 2) {
            // Each sibling is added before the main move, so the played move is added last and
            // only becomes the main line at the end.
            if(i == 2) { Add(node, 3, 8); }
            if(i == 32) {
                Add(node, 2, 0);
                Add(node, 2, 1);
            }
            node = Add(node, Scene.WinningGame[i], Scene.WinningGame[i + 1]);
        }
        // Run from the last node, this puts the whole played line ahead of the sibling variations
        // added at i 2 and 32.
        node.MakeMoveMainLine();
        return root;
    }

    /// <summary>
    /// Both strings are the expected PrintAllMoves output of GameWithVariations: one in each
    /// notation, with brace and tab-indented variations.
    /// </summary>
    private const string Relative = "1. tl:le { 1... br } 1... tl 2. c tl 3. re+ te 4. le te 5. c te 6. re+ tr 7. le tr+ 8. c tr+ \n\t9. te\n\t9. tl\n9. re#";
    private const string Cardinal = "1. nw:w { 1... se } 1... nw 2. c nw 3. e+ n 4. w n 5. c n 6. e+ ne 7. w ne+ 8. c ne+ \n\t9. n\n\t9. nw\n9. e#";

    [Fact]
    public void ANewGameGrowsAMoveTreeThatIsWalkedFoundAgainByPositionAndReordered() {
        Game game = new Game();
        Assert.Equal("standard", game.variant);
        Assert.False(game.isRated);
        Assert.Equal(-1, game.whiteTC.time);
        Assert.Equal(-1, game.blackTC.time);
        MoveNode root = game.moves;
        Assert.True(root.board.Equals(new Board()));

        MoveNode first = Add(root, 4, 4), second = Add(first, 4, 0), third = Add(second, 0, 4);
        MoveNode variation = Add(second, 0, 8);
        // On a node with several children, NextMove gives the first one added, so third, not
        // variation, follows second.
        Assert.Same(first, root.NextMove());
        Assert.Same(third, second.NextMove());
        Assert.Same(second, third.PreviousMove());
        // At either end of the tree the walk stays put instead of failing.
        Assert.Same(root, root.PreviousMove());
        Assert.Same(third, third.NextMove());
        Assert.Same(root, variation.FirstMove());
        Assert.Same(third, first.LastMove());
        foreach(MoveNode node in new[] { root, first, second, third, variation }) {
            // GetPosition and GetMove are inverses for every node, variations included.
            Assert.Same(node, root.GetMove(node.GetPosition()));
        }
        // The same move again is the node already there
        Assert.Same(third, Add(second, 0, 4));

        // Added from the root at the variation's position
        List<int> position = variation.GetPosition();
        Board board = variation.board.Clone();
        board.PlacePiece(8, 4);
        // Given a position, AddMove attaches the move under the node found there, not under root.
        MoveNode reply = root.AddMove(8, 4, board, NONE, position);
        Assert.Same(variation, reply.PreviousMove());
        Assert.Same(reply, root.GetMove(position));
        Assert.Same(reply, root.AddMove(8, 4, board.Clone(), NONE, variation.GetPosition()));

        reply.MakeMoveMainLine();
        // Promoting reply also promotes its parent, so second now leads to variation.
        Assert.Same(variation, second.NextMove());
        Assert.Same(reply, root.LastMove());
    }

    [Fact]
    public void MovesPrintNumberedWithTheirMarksAndVariationsInEitherNotation() {
        using(new Scene()) {
            Host.Frame(0);
            MoveNode root = GameWithVariations();
            Assert.Equal(Relative, root.PrintAllMoves());
            // The printout is built from the setting in force at the time PrintAllMoves is called.
            AppManager.instance.settings.notation.NotationOption = Settings.Notation.NotationOptions.CARDINAL;
            Assert.Equal(Cardinal, root.PrintAllMoves());
        }
    }

    [Theory]
    [InlineData(Relative)]
    [InlineData(Cardinal)]
    [InlineData(Relative + " ")]
    public void PrintedMovesReadBackWithTheMainLineFirst(string text) {
        using(new Scene()) {
            Host.Frame(0);
            MoveNode root = MoveNode.ConvertPGN(text);
            Assert.True(root.LastMove().board.Equals(GameWithVariations().LastMove().board));
            string[] lines = Relative.Split('\n');
            string[] readBack = root.PrintAllMoves().Split('\n');
            // Only the first line, the main line, has to match in place; the variation lines may
            // come back in any order.
            Assert.Equal(lines[0], readBack[0]);
            Assert.Equal(lines.OrderBy(line => line), readBack.OrderBy(line => line));
        }
    }

    [Theory]
    [InlineData("1. c:c c")]
    [InlineData("1. c:c tl:tl")]
    [InlineData("1. c:c+")]
    [InlineData("1. tl:le tl 2. c tl 3. re te")]
    [InlineData("1. tl:le tl 2. c tl 3. re# te")]
    public void AMoveAgainstTheRulesOrTheBoardGivesNoTree(string text) {
        using(new Scene()) {
            Host.Frame(0);
            Assert.Null(MoveNode.ConvertPGN(text));
        }
    }
}
