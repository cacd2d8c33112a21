using System;
using System.Text;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Util;
using BRARAVEL.Api.Machine;
using BRARAVEL.Api.Machine.Station;
using BRARAVEL.Api.Motion.Config;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Api.Motion.StateMachine.Transition;
using BRARAVEL.Api.Motion.StateMachine;
using static BRARAVEL.Api.Motion.StateMachine.MotionStateMachine;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace BRARAVEL.Motion.MotionCard.Virtual;

/// <summary>
/// Simulated control card. Commands return 0 and change no state. Reads return 0, enable and health
/// checks report true, and array and string queries return null. Callers that index into results
/// must handle null.
/// </summary>
public class VirtualCard : IMotionDriver
{
    private static readonly ILogger log = LogFactory.Get(typeof(VirtualCard).FullName);

    private Random _random = new();

    private int _randHome = 0;
    private int _randError = 0;
    private int _randWait = 0;

    private readonly List<CacheGroupCounter> _manualCounters = new();
    private readonly List<CacheGroupCounter> _autoCounters = new();

    private readonly MachineCacher _machineCacher;

    /// <summary>
    /// NoInlining keeps each stub a distinct call. Every member below follows the same pattern.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearCounter(short axisNo)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearError(short axisNo)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseBoard()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetBoard()
    {
    }

    /// <summary>
    /// Always true, so health monitoring never trips while this card is in use.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckHealth() => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short EmgStop(short axisNo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AxisEnable(short axisNo)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AxisEnabled(short axisNo, bool enabled)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AxisDisable(short axisNo)
    {
    }

    /// <summary>
    /// Axis and I/O counts are all 0. Code that sizes buffers from these sees an empty card.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetAxisNum() => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetDiNum() => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetDoNum() => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetAdNum() => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetDaNum() => 0;

    /// <summary>
    /// The ref status is left as the caller passed it in.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAxisStatus(short axisNo, ref int status) { }

    /// <summary>
    /// statusArr is neither resized nor filled, and count is ignored.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetMultiAxisStatus(short count, ref int[] statusArr) { }

    /// <summary>
    /// Positions always read 0. SetEncPos does not affect later reads.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public double GetPrfPos(short axisNo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public double GetEncPos(short axisNo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short SetEncPos(short axisNo, double offsetPos) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short Home(short axisNo, AxisHomeParam homeParam) => 0;

    /// <summary>
    /// Reports 0 whether or not Home was called.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short GetHomeStatus(short axisNo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitBoard()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ulong GetHandler() => 0;

    /// <summary>
    /// Reports true even after AxisDisable, because enable state is not tracked.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsAxisEnable(short axisNo) => true;

    /// <summary>
    /// Moves return at once and positions stay at 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveAbs(short axisNo, ushort direction, double dist) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveAbsUpdate(short axisNo, ushort direction, double dist) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveKeep(short axisNo, double vel, ushort direction) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveRel(short axisNo, ushort direction, double dist) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveStop(short axisNo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MovePause(short axisNo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveResume(short axisNo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MapIO(MotionIO motionIO) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public byte GetDnoDi(short dno) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short GetGrpDi(short grpno) => 0;

    /// <summary>
    /// SetDnoDo is not reflected here. Output reads are always 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public byte GetDnoDo(short dno) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short SetDnoDo(short dno, short value) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short GetGrpDo(short grpno) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short ClearCTSMoveData(short axisNo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short StartCTSMove(short axisNo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short SetStationSdo(short stationId, ushort index, ushort subIndex, uint size, byte[] data) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMoveProfile(short axisNo, AxisMoveParma moveParam) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMoveTargetProfile(short axisNo, AxisMoveParma moveParam) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short AddCTSMoveData(short axisNo, AxisMoveParma axisMoveParma) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetEcatStatus() => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetEcatErrorCode() => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public uint WriteUserCode(string data) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public uint CheckUserCode(string data) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public uint WriteUserData(string data) => 0;

    /// <summary>
    /// dataBuilder is not written and len is ignored.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public uint ReadUserData(ref StringBuilder dataBuilder, short len) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMoveKeepProfile(short axisNo, AxisMoveParma moveParam) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short GetDnoAd(short dno) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short ReadSdoData(MotionSdo motionSdo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short WriteSdoData(MotionSdo motionSdo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short GetPdoConfig() => 0;

    /// <summary>
    /// PDO and SDO writes are discarded. Reads leave the passed entry untouched and return 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short WritePdoData(MotionPdo motionPdo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short ReadPdoData(MotionPdo motionPdo) => 0;

    /// <summary>
    /// Returns null rather than an empty string.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetModelCode() => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short EndHome(short axisNo) => 0;

    /// <summary>
    /// Pack and group reads return null rather than empty arrays.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ushort[] GetPackDi(short packIndex, short packCnt) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ushort[] GetPackDo(short packIndex, short packCnt) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short[] GetGrpAd(short adIndex, short adCnt) => null;
}
