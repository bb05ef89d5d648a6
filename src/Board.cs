using UnityEngine;

public class Board {
    // Holds the board information
    // Bits 1-9 hold small tile info and bits 10+ are overall tile
    // Tiles go in the order: Middle Tile, Top Left, Top Tile, TR, L, R, BL, B, BR
    // The cells also follow the same ordering
    // Each tile takes up 2 bits with them being ordered right to left by order above:
    // Bit 0: No one has taken tile
    // Bit 1: White has taken tile
    // Bit 2: Black has taken tile
    // Is an int due to it being faster than a uint (sort of)
    private int[] board;
    public bool isPlayerWhite;
    public int currentTile;
    public BoardEdit editValue;

    // The order assigned to each position holds meaning by allowing me to quickly check who holds the game
    // Tuple of Position and Position According to Rank
    public readonly PosValue[] POS = (PosValue[])System.Enum.GetValues(typeof(PosValue));
    // Order doesn't matter for positions, just need to add to the required combination
    public readonly PosValue[,] WINNING_CONFIGURATIONS = new PosValue[8, 3] {
        { PosValue.TOP_LEFT, PosValue.TOP_EDGE, PosValue.TOP_RIGHT },
        { PosValue.TOP_LEFT, PosValue.LEFT_EDGE, PosValue.BOTTOM_LEFT },
        { PosValue.TOP_LEFT, PosValue.CENTER, PosValue.BOTTOM_RIGHT },
        { PosValue.TOP_EDGE, PosValue.CENTER, PosValue.BOTTOM_EDGE },
        { PosValue.TOP_RIGHT, PosValue.CENTER, PosValue.BOTTOM_LEFT },
        { PosValue.TOP_RIGHT, PosValue.RIGHT_EDGE, PosValue.BOTTOM_RIGHT },
        { PosValue.LEFT_EDGE, PosValue.CENTER, PosValue.RIGHT_EDGE },
        { PosValue.BOTTOM_LEFT, PosValue.BOTTOM_EDGE, PosValue.BOTTOM_RIGHT },
    };

    public enum BoardEdit { DELETE, WHITE, BLACK, TILE };

    /// <summary>
    /// Possible values of a player in a tile
    /// </summary>
    public enum Player { NONE, WHITE, BLACK }

    public enum PosValue {
        TOP_LEFT = 1, TOP_EDGE = 3, TOP_RIGHT = 9,
        LEFT_EDGE = 27, CENTER = 81, RIGHT_EDGE = 243,
        BOTTOM_LEFT = 729, BOTTOM_EDGE = 2187, BOTTOM_RIGHT = 6561,
        WON_TILE = 19683,
    }



    /// <summary>
    /// Creates a new board with white's turn and all tiles open
    /// </summary>
    public Board() {
        board = new int[10];
        isPlayerWhite = true;
        currentTile = 9;
        editValue = BoardEdit.DELETE;
    }

    /// <summary>
    /// Creates the inputted board
    /// </summary>
    /// <param name="board"><int[]: size 10></param>
    /// <param name="isPlayerWhite"></param>
    /// <param name="currentTile"></param>
    public Board(int[] board, bool isPlayerWhite, int currentTile, BoardEdit editValue) {
        this.board = (int[])board.Clone();
        this.isPlayerWhite = isPlayerWhite;
        this.currentTile = currentTile;
        this.editValue = editValue;
    }

    /// <summary>
    /// Returns if the given move is possible, does not take into account checkmate
    /// </summary>
    /// <returns></returns>
    public bool IsValidMove(int tile, int cell) {
        // If tile is full, return false
        if (IsTileFull(tile)) {
            return false;
        }

        // If piece is not empty, return false
        if (GetBit(tile, cell) != Player.NONE) {
            return false;
        }

        // If there is a current tile and the tile the piece is in is not equal to current tile, return false
        if (tile != currentTile && currentTile != 9) {
            return false;
        }

        // If game over, return false
        if (GetBit(9, 9) != Player.NONE) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Places a piece and returns if the place is valid
    /// </summary>
    /// <param name="tile"></param>
    /// <param name="cell"></param>
    /// <returns></returns>
    public bool PlacePiece(int tile, int cell) {
        // If not valid, return
        if (!IsValidMove(tile, cell)) {
            return false;
        }

        board[tile] += (isPlayerWhite ? 1 : 2) * (int)POS[cell];

        WhoWonTile(tile);

        isPlayerWhite = !isPlayerWhite;
        currentTile = IsTileFull(cell) ? 9 : cell;
        return true;
    }

    /// <summary>
    /// Sets the piece to whatever the edit value is in the selected spot. 
    /// </summary>
    /// <param name="tile"></param>
    /// <param name="cell"></param>
    public void SetPiece(int tile, int cell) {
        // Clears the tile's and the game's wins, which are worked out again after the edit
        board[tile] -= (int)GetBit(tile, 9) * (int)POS[9];
        board[9] -= (int)GetBit(9, tile) * (int)POS[tile];
        board[9] -= (int)GetBit(9, 9) * (int)POS[9];

        switch(editValue) {
            case BoardEdit.DELETE:
                // Delete board if shift key is held
                if(Input.GetKey(KeyCode.LeftShift)) {
                    board[tile] = 0;
                    // Delete tile
                } else {
                    board[tile] -= (int)GetBit(tile, cell) * (int)POS[cell];
                }
                break;
            case BoardEdit.WHITE:
                board[tile] -= (int)GetBit(tile, cell) * (int)POS[cell];
                board[tile] += (int)POS[cell];
                break;
            case BoardEdit.BLACK:
                board[tile] -= (int)GetBit(tile, cell) * (int)POS[cell];
                board[tile] += 2 * (int)POS[cell];
                break;
            case BoardEdit.TILE:
                if(IsTileFull(tile)) { currentTile = 9; }
                else if(currentTile == tile) { currentTile = 9; }
                else { currentTile = tile; }
                break;
        }

        WhoWonTile(tile);
        WhoWonTile(9);
    }

    public int WhoWonTile(int tile) {
        // The register has already calculated that the tile has been won
        if(board[tile] / (int)PosValue.WON_TILE > 0) { return board[tile] / (int)PosValue.WON_TILE; }

        // Generates lines of 0, 1 or 2 and sees if all three match
        for(int i = 0; i < WINNING_CONFIGURATIONS.GetLength(0); i++) {
            int[] bits = new int[WINNING_CONFIGURATIONS.GetLength(1)];
            for(int j = 0; j < WINNING_CONFIGURATIONS.GetLength(1); j++) {
                // Move the relavent bit to position 0
                // Deletes all bits larger than this one
                bits[j] = board[tile] % ((int)WINNING_CONFIGURATIONS[i, j] * 3);
                // Deletes all bits smaller than this one
                bits[j] /= (int)WINNING_CONFIGURATIONS[i, j];

                // If the bits are not equal, return that there is no winn for this pattern
                if(bits[j] == 0 || (j > 0 && bits[j] != bits[j - 1])) { break; }
                if(j == 2 && bits[j] == bits[0]) {
                    // If middle tile, add to winning tile
                    board[tile] += (int)PosValue.WON_TILE * bits[0];
                    if(tile != 9) {
                        board[9] += (int)POS[tile] * bits[0];
                        WhoWonTile(9);
                    }
                    return bits[0];
                }
            }
        }

        return 0;
    }

    /// <summary>
    ///  Returns true if tile has been won or is full
    /// </summary>
    /// <param name="tile"></param>
    /// <returns></returns>
    public bool IsTileFull(int tile) {
        if(WhoWonTile(tile) == 0) {
            for(int i = 0; i < POS.Length - 1; i++) {
                if(GetBit(tile, i) == Player.NONE) { return false; }
            }
        }
        return true;
    }

    public Player GetBit(int tile, int cell) { return (Player)((board[tile] % ((int)POS[cell] * 3)) / (int)POS[cell]); }

    public Player GetPlayer(bool hasPlayerDoneTurn) { return (isPlayerWhite ^ hasPlayerDoneTurn) ? Player.WHITE : Player.BLACK; }

    public int GetPly() {
        int ply = 2;

        for(int i = 0; i < 9; i++) {
            for(int cell = 0; cell < 9; cell++) {
                int tile = i / 3 * 3 + cell / 3;
                int pos = i % 3 * 3 + cell % 3;
                ply += GetBit(tile, pos) == Player.NONE ? 0 : 1;
            }
        }

        return ply;
    }

    public string GetFEN() {
        string boardString = "";
        // Outputs this format for the FEN: 000000000 000000000 000000000 000000000 000000000 000000000 000000000 000000000 021201200 w 9
        // Squares are represented as number then they are unfortunately correctly formated backwards with tile 8 square 8 and tile 0 being square 0
        for(int j = 0; j < 9; j++) {
            for(int i = 0; i < 9; i++) {
                int tile = j / 3 * 3 + i / 3;
                int pos = j % 3 * 3 + i % 3;
                boardString += GetBit(tile, pos) switch { Player.NONE => "0", Player.WHITE => "1", Player.BLACK => "2", _ => "0" };
            }
        }
        boardString += " " + (isPlayerWhite ? "w" : "b") + " " + currentTile;

        return boardString;
    }

    public bool Equals(Board compare) {
        for(int i = 0; i < board.Length; i++) {
            if(board[i] != compare.board[i]) { return false; }
        }

        if(currentTile != compare.currentTile) { return false; }
        if(isPlayerWhite != compare.isPlayerWhite) { return false; }
        return true;
    }

    public Board Clone() { return new Board(board, isPlayerWhite, currentTile, editValue); }
}
