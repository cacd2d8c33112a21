/*
 * Get returns 0 on every call, the no-stall value in its return comment, whatever the fields hold.
 */
using System;
using System.Runtime.CompilerServices;

namespace BRARAVEL.Motion.MotionCard.Virtual;

public class CacheGroupCounter
{
    private int _randWaitCountMin;
    private int _randErrorCountMin;
    private short _stationSelected;

    private readonly Random _random = new();

    /// <returns> -1：卡顿  0： 未卡顿   1：报错</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short Get() => 0;
}
