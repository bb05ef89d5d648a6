/*
 * Packs a move into one ushort: the cell in bits 0-3, the tile in bits 4-7 and the free-choice
 * flag in bit 8. Tile 4 cell 7 with a free choice is 256 + 64 + 7 = 327.
 */
namespace SytaNor
{
    public struct Move
    {
        /// <summary>
        /// All nine bits are set, giving a tile and cell of 15, which no real move has.
        /// </summary>
        public const ushort InvalidMoveValue = 0b111111111;

        private const ushort cellMask = 0b1111;
        private const ushort tileMask = 0b11110000;
        private const ushort freeMoveMask = 0b100000000;

        public ushort value;

        public Move(int tile, int cell, bool freeMove)
        {
            value = (ushort)((freeMove ? 1 : 0) << 8 | tile << 4 | cell);
        }

        public bool IsInvalidMove() => value == InvalidMoveValue;

        public int GetCell() => value & cellMask;

        public int GetTile() => (value & tileMask) >> 4;

        public bool GetFreeMove() => ((value & freeMoveMask) >> 8) == 1;

        public static bool SameMove(Move a, Move b) => a.value == b.value;
    }
}
