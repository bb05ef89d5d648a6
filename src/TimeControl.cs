/*
 * Time-control settings: base, per-move and delay times, plus increments tied to move numbers.
 */
using System.Collections.Generic;
using UnityEngine;

public struct TimeControl
{
    public struct Increment
    {
        public int moveNumber;
        public long time;
    }

    public long time;
    public long perMove;
    public long delay;
    public List<Increment> increments;
}
