/*
 * Cell, tile and game states; Drawn's value equals White | Black.
 */
using System;

namespace SytaNor
{
    [Flags]
    public enum GameState
    {
        None,
        White,
        Black,
        Drawn
    }
}
