/*
 * Remembers searched positions by Zobrist key, one entry a slot, the slot of a key being key % size;
 * a new entry replaces the old one. An entry keeps the score, how deep it was searched, what kind of
 * bound the score is and the best move found. Mate scores count plies from the root, so they are
 * stored counted from the entry's own position and counted from the root again when read.
 */
namespace SytaNor
{
    public class TranspositionTable
    {
        public const int Exact = 0;
        public const int LowerBound = 1;
        public const int UpperBound = 2;

        public readonly int size;
        public readonly Entry[] entries;

        public struct Entry
        {
            public ulong key;
            public int value;
            public int depth;
            public int evalType;
            public Move move;
        }

        /// <summary>
        /// The keys come with each call; board is the position the table serves.
        /// </summary>
        public TranspositionTable(Board board, int size)
        {
            this.size = size;
            entries = new Entry[size];
        }

        /// <summary>
        /// evalType: Exact, LowerBound (eval is the beta of a cut-off) or UpperBound (no move raised
        /// alpha).
        /// </summary>
        public void StoreEvaluation(ulong key, int depth, int plyFromRoot, int eval, int evalType, Move move)
        {
            entries[key % (ulong)size] = new Entry
            {
                key = key,
                value = MateFromPosition(eval, plyFromRoot),
                depth = depth,
                evalType = evalType,
                move = move
            };
        }

        /// <summary>
        /// Returns the stored score when the slot holds this key, searched at least as deep, and the
        /// score decides the window; otherwise int.MinValue.
        /// </summary>
        public int LookupEvaluation(ulong key, int depth, int plyFromRoot, int alpha, int beta)
        {
            Entry entry = entries[key % (ulong)size];
            if (entry.key != key || entry.depth < depth)
                return int.MinValue;

            int eval = MateFromRoot(entry.value, plyFromRoot);
            if (entry.evalType == Exact
                || (entry.evalType == LowerBound && eval >= beta)
                || (entry.evalType == UpperBound && eval <= alpha))
                return eval;

            return int.MinValue;
        }

        public Move GetStoredMove(ulong key)
        {
            Entry entry = entries[key % (ulong)size];
            return entry.key == key ? entry.move : new Move { value = Move.InvalidMoveValue };
        }

        private static int MateFromPosition(int eval, int plyFromRoot)
        {
            if (!Search.IsMateScore(eval))
                return eval;
            return eval > 0 ? eval + plyFromRoot : eval - plyFromRoot;
        }

        private static int MateFromRoot(int eval, int plyFromRoot)
        {
            if (!Search.IsMateScore(eval))
                return eval;
            return eval > 0 ? eval - plyFromRoot : eval + plyFromRoot;
        }
    }
}
