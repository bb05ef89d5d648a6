/*
 * Plays and edits a Board directly, with no frames. It covers turns, the tile that the last cell
 * sends to, tile and game wins and refused moves. It also covers edits that put, swap and clear
 * pieces or pick the tile, and the FEN text and clones. Scene.Play plays the first moves of one
 * fixed game: after 5 moves White holds tile 0, and after 17 White has won.
 */
using StandIn;
using UnityEngine;
using Xunit;
using static Board.Player;

public class BoardTests {
    [Fact]
    public void PlayingAlternatesTurnsSendsToTheCellsTileAndWinsTilesAndTheGame() {
        Board board = new Board();
        Assert.True(board.isPlayerWhite);
        // 9 means no tile is required; the move then sends Black to the tile its cell number
        // names, here 3.
        Assert.Equal(9, board.currentTile);
        Assert.True(board.PlacePiece(0, 3));
        Assert.Equal(WHITE, board.GetBit(0, 3));
        Assert.False(board.isPlayerWhite);
        Assert.Equal(3, board.currentTile);

        board = Scene.Play(new Board(), 5);
        // The winner of tile 0 reads both as GetBit(0, 9) and as GetBit(9, 0); GetBit(9, 9) is the
        // winner of the game.
        Assert.Equal(WHITE, board.GetBit(0, 9));
        Assert.Equal(WHITE, board.GetBit(9, 0));
        Assert.Equal(NONE, board.GetBit(9, 9));

        board = Scene.Play(new Board(), 17);
        Assert.Equal(BLACK, board.GetBit(9, 4));
        Assert.Equal(WHITE, board.GetBit(9, 9));
        Assert.False(board.PlacePiece(5, 0));
    }

    [Fact]
    public void AWrongMoveIsRefusedAndChangesNothingWhileAWonOrFullTileFreesTheNextMove() {
        // Black must play in tile 3, where cell 0 is taken
        Board board = Scene.Play(new Board(), 7);
        string fen = board.GetFEN();
        // Both the taken cell and a move outside tile 3 are refused, and the FEN shows that
        // nothing changed.
        Assert.False(board.PlacePiece(3, 0));
        Assert.False(board.PlacePiece(4, 4));
        Assert.Equal(fen, board.GetFEN());
        Assert.False(board.isPlayerWhite);

        // Black sends White to tile 0, which White has won
        board = Scene.Play(new Board(), 5);
        // Cell 0 sends White to tile 0, which is already won, so currentTile becomes 9 and any
        // tile that is not won takes the move.
        Assert.True(board.PlacePiece(5, 0));
        Assert.Equal(9, board.currentTile);
        Assert.False(board.PlacePiece(0, 6));
        Assert.True(board.PlacePiece(6, 6));

        // Tile 0 full without a line
        board = new Board();
        // In this order the edits fill tile 0 with no three in a row, so no one wins it, and
        // sending a player there frees the next move as well.
        int[] drawn = { 1, 2, 1, 1, 2, 2, 2, 1, 1 };
        for(int cell = 0; cell < 9; cell++) {
            board.editValue = (Board.BoardEdit)drawn[cell];
            board.SetPiece(0, cell);
        }
        Assert.Equal(NONE, board.GetBit(9, 0));
        Assert.True(board.PlacePiece(4, 0));
        Assert.Equal(9, board.currentTile);
    }

    [Fact]
    public void EditingPutsSwapsAndRemovesPiecesAndPicksTheTileWithTheWinsFollowing() {
        Board board = new Board();
        board.editValue = Board.BoardEdit.WHITE;
        for(int tile = 0; tile < 3; tile++) {
            for(int cell = 0; cell < 3; cell++) { board.SetPiece(tile, cell); }
        }
        // Tiles 0, 1 and 2, all white, make a row of won tiles, so White also wins the game.
        Assert.Equal(WHITE, board.GetBit(9, 1));
        Assert.Equal(WHITE, board.GetBit(9, 9));

        board.editValue = Board.BoardEdit.BLACK;
        // Putting Black on a white piece swaps it and undoes the tile win and the game win that
        // the piece made.
        board.SetPiece(2, 1);
        Assert.Equal(BLACK, board.GetBit(2, 1));
        Assert.Equal(NONE, board.GetBit(9, 2));
        Assert.Equal(NONE, board.GetBit(9, 9));

        board.editValue = Board.BoardEdit.DELETE;
        board.SetPiece(2, 1);
        Assert.Equal(NONE, board.GetBit(2, 1));
        board.editValue = Board.BoardEdit.WHITE;
        board.SetPiece(2, 1);
        Assert.Equal(WHITE, board.GetBit(9, 9));

        // An edit in a tile off the winning line leaves the game won
        board.SetPiece(4, 4);
        board.editValue = Board.BoardEdit.DELETE;
        board.SetPiece(4, 4);
        Assert.Equal(WHITE, board.GetBit(9, 9));

        // With LeftShift held, a delete clears the whole tile; heldKeys is static, so finally
        // empties it for the other tests.
        Host.heldKeys.Add(KeyCode.LeftShift);
        try { board.SetPiece(1, 0); }
        finally { Host.heldKeys.Clear(); }
        for(int cell = 0; cell < 9; cell++) { Assert.Equal(NONE, board.GetBit(1, cell)); }
        Assert.Equal(NONE, board.GetBit(9, 1));
        Assert.Equal(NONE, board.GetBit(9, 9));

        board.editValue = Board.BoardEdit.TILE;
        board.SetPiece(4, 0);
        Assert.Equal(4, board.currentTile);
        // Picking the current tile again sets it back to 9, and tile 0, which White has won, is
        // not picked.
        board.SetPiece(4, 0);
        Assert.Equal(9, board.currentTile);
        board.SetPiece(0, 0);
        Assert.Equal(9, board.currentTile);
    }

    [Fact]
    public void ThePositionTextListsTheGridRowByRowThenTheSideToMoveAndTheSentToTile() {
        Board board = Scene.Play(new Board(), 2);
        string empty = "000000000";
        // After White plays 0,3 and Black plays 3,0, rows 1 and 3 of the grid start with 1 and 2;
        // White is to move and is sent to tile 0.
        Assert.Equal(empty + "100000000" + empty + "200000000" + empty + empty + empty + empty + empty + " w 0", board.GetFEN());
        Assert.Equal(4, board.GetPly());

        Board copy = board.Clone();
        Assert.True(copy.Equals(board));
        // The clone plays on its own: it stops equalling the board, and the board's FEN stays as
        // it was.
        Assert.True(copy.PlacePiece(0, 0));
        Assert.False(copy.Equals(board));
        Assert.EndsWith(" w 0", board.GetFEN());
    }
}
