/*
 * Implements the motion driver interface in memory, with no background thread. Each axis number
 * maps to a SimAxis created on first use, and its position is worked out from a Stopwatch
 * timestamp and a velocity whenever it is read. Digital outputs live in one map by bit number, and
 * every input, group and pack read derives from it. SDO and PDO values share one map keyed by
 * station, index and subindex. One open flag, set by InitBoard and cleared by CloseBoard, drives
 * the health, handle and EtherCAT status reads.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using BRARAVEL.Api;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Util;
using BRARAVEL.Api.Machine;
using BRARAVEL.Api.Motion.Config;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Motion.Model;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace BRARAVEL.Motion.MotionCard.Virtual;

/// <summary>
/// Simulated control card kept in memory. A move runs at its profile's velocity: the position read
/// is where the axis is after the time elapsed. Outputs hold what is written, an input reads the
/// output of the same number (wired back), and analog channels read 0, with nothing wired to them.
/// The drives raise no alarm, so there is none to clear, and there is no I/O to map.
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

    private readonly MachineCacher _machineCacher = MachineCacher.Instance;

    private bool _open;
    /// <summary>
    /// Null until WriteUserCode runs, so CheckUserCode returns 1 for every input before the first
    /// write.
    /// </summary>
    private string _userCode;
    private string _userData = "";
    private readonly ConcurrentDictionary<short, SimAxis> _axes = new();
    private readonly ConcurrentDictionary<short, short> _outputs = new();
    private readonly ConcurrentDictionary<(short, short, short), long> _objects = new();

    /// <summary>
    /// NoInlining keeps each member a distinct call. Every member below follows the same pattern.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearCounter(short axisNo) => SetEncPos(axisNo, 0);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClearError(short axisNo)
    {
    }

    /// <summary>
    /// Only clears the flag: axes, outputs and stored objects survive and are seen again after
    /// InitBoard.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseBoard() => _open = false;

    /// <summary>
    /// Dropped axes come back through Axis as new ones at position 0, disabled, with MoveVel 0 and
    /// not homed. Stored SDO and PDO values and the open flag are kept.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetBoard()
    {
        _axes.Clear();
        _outputs.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckHealth() => _open;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short EmgStop(short axisNo) => MoveStop(axisNo);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AxisEnable(short axisNo) => AxisEnabled(axisNo, true);

    /// <summary>
    /// Only a flag, which Status reports as 16; moves do not check it, so a disabled axis still
    /// moves.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AxisEnabled(short axisNo, bool enabled) => Axis(axisNo).Enabled = enabled;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AxisDisable(short axisNo) => AxisEnabled(axisNo, false);

    /// <summary>
    /// Axis and I/O counts come from the configuration.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetAxisNum() => _machineCacher.TuningAxises.Count;

    /// <summary>
    /// Bidirectional channels count as both inputs and outputs, summed over all controllers. A
    /// controller with 4 DI and 2 DIO adds 6 here, and one with 3 DO and 2 DIO adds 5 to GetDoNum.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetDiNum() => CountIos(c => c.DiConfigurations.Count + c.DioConfigurations.Count);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetDoNum() => CountIos(c => c.DoConfigurations.Count + c.DioConfigurations.Count);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetAdNum() => _machineCacher.TuningADValues.Count;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetDaNum() => CountIos(c => c.AoConfigurations.Count);

    /// <summary>
    /// Status holds 8 while the axis is moving and 16 while it is enabled, so an enabled, moving
    /// axis reads 24.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAxisStatus(short axisNo, ref int status) => status = Axis(axisNo).Status();

    /// <summary>
    /// Covers axes 0 to count-1 and creates any that are not yet in use. A count of 0 gives an
    /// empty array, and a negative count makes Enumerable.Range throw.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetMultiAxisStatus(short count, ref int[] statusArr) =>
        statusArr = Enumerable.Range(0, count).Select(i => Axis((short)i).Status()).ToArray();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public double GetPrfPos(short axisNo) => Axis(axisNo).Position();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public double GetEncPos(short axisNo) => Axis(axisNo).Position();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short SetEncPos(short axisNo, double offsetPos) => Axis(axisNo).Set(offsetPos);

    /// <summary>
    /// An absolute move to 0 at the current MoveVel that marks the axis homed. Nothing clears that
    /// flag on the axis, so once any later move or hold settles, GetHomeStatus reads 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short Home(short axisNo, AxisHomeParam homeParam) => Axis(axisNo).Go(0, false, true);

    /// <summary>
    /// 1 once a home has arrived at 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short GetHomeStatus(short axisNo) => Axis(axisNo).HomeStatus();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitBoard() => _open = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ulong GetHandler() => _open ? 1UL : 0UL;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsAxisEnable(short axisNo) => Axis(axisNo).Enabled;

    /// <summary>
    /// Moves run at the move profile's velocity, arriving at once with none set; a keep move runs
    /// until MoveStop. Stop and pause hold the position, and resume goes on to the target.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveAbs(short axisNo, ushort direction, double dist) => Axis(axisNo).Go(direction == 0 ? dist : -dist, false, false);

    /// <summary>
    /// Like MoveAbs, direction 0 keeps dist as the target and any other direction negates it:
    /// direction 1 with dist 5 targets -5. The move restarts from the current position.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveAbsUpdate(short axisNo, ushort direction, double dist) => MoveAbs(axisNo, direction, dist);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveKeep(short axisNo, double vel, ushort direction) => Axis(axisNo).Keep(direction == 0 ? vel : -vel);

    /// <summary>
    /// The target is the current position plus the signed distance: at 10, direction 1 with dist 3
    /// targets 7.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveRel(short axisNo, ushort direction, double dist) => Axis(axisNo).Go(direction == 0 ? dist : -dist, true, false);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveStop(short axisNo) => Axis(axisNo).Hold();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MovePause(short axisNo) => Axis(axisNo).Hold();

    /// <summary>
    /// A held point move goes on to its kept target. A held keep move had its target set to the
    /// held position, so resuming it leaves the axis still.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short MoveResume(short axisNo) => Axis(axisNo).Resume();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MapIO(MotionIO motionIO) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public byte GetDnoDi(short dno) => GetDnoDo(dno);

    /// <summary>
    /// Reads one pack, and the ushort result is cast to short, so with all 16 bits set it reads -1.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short GetGrpDi(short grpno) => (short)GetPackDi(grpno, 1)[0];

    /// <summary>
    /// Output reads give what SetDnoDo wrote.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public byte GetDnoDo(short dno) => (byte)_outputs.GetValueOrDefault(dno);

    /// <summary>
    /// The value is stored as given but read back through a byte cast: 256 reads as 0, and so also
    /// as a clear bit in packs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short SetDnoDo(short dno, short value)
    {
        _outputs[dno] = value;
        return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short GetGrpDo(short grpno) => (short)GetPackDo(grpno, 1)[0];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short ClearCTSMoveData(short axisNo) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short StartCTSMove(short axisNo) => 0;

    /// <summary>
    /// Nothing is stored, so ReadSdoData does not see data written here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short SetStationSdo(short stationId, ushort index, ushort subIndex, uint size, byte[] data) => 0;

    /// <summary>
    /// Only Vel is kept, and Go copies it when a move starts, so a running move keeps its speed. A
    /// Vel of 0 or less makes the next move arrive at once.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMoveProfile(short axisNo, AxisMoveParma moveParam) => Axis(axisNo).MoveVel = moveParam.Vel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMoveTargetProfile(short axisNo, AxisMoveParma moveParam) => SetMoveProfile(axisNo, moveParam);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short AddCTSMoveData(short axisNo, AxisMoveParma axisMoveParma) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetEcatStatus() => _open ? 8 : 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetEcatErrorCode() => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public uint WriteUserCode(string data)
    {
        _userCode = data;
        return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public uint CheckUserCode(string data) => _userCode != null && _userCode == data ? 0u : 1u;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public uint WriteUserData(string data)
    {
        _userData = data ?? "";
        return 0;
    }

    /// <summary>
    /// Copies at most len characters, so stored ABCDE with len 3 gives ABC. A negative len makes
    /// Append throw.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public uint ReadUserData(ref StringBuilder dataBuilder, short len)
    {
        dataBuilder.Clear().Append(_userData, 0, Math.Min(len, _userData.Length));
        return 0;
    }

    /// <summary>
    /// Only a keep move changes: it keeps its direction and takes the new Vel's magnitude from
    /// where it is now. A keep at -20 given Vel 5 goes on at -5.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMoveKeepProfile(short axisNo, AxisMoveParma moveParam) => Axis(axisNo).UpdateKeep(moveParam.Vel);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short GetDnoAd(short dno) => 0;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short ReadSdoData(MotionSdo motionSdo)
    {
        motionSdo.SDO.DataVal = _objects.GetValueOrDefault(Address(motionSdo));
        return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short WriteSdoData(MotionSdo motionSdo)
    {
        _objects[Address(motionSdo)] = motionSdo.SDO.DataVal;
        return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short GetPdoConfig() => 0;

    /// <summary>
    /// PDO and SDO values are kept by address.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short WritePdoData(MotionPdo motionPdo) => WriteSdoData(motionPdo);

    /// <summary>
    /// A PDO and an SDO at the same station, index and subindex read and write one value.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public short ReadPdoData(MotionPdo motionPdo) => ReadSdoData(motionPdo);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetModelCode() => nameof(VirtualCard);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short EndHome(short axisNo) => MoveStop(axisNo);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ushort[] GetPackDi(short packIndex, short packCnt) => GetPackDo(packIndex, packCnt);

    /// <summary>
    /// Pack k holds outputs 16k to 16k+15, with bit b set when output 16k+b reads non-zero. With
    /// outputs 16 and 18 set, GetPackDo(1, 1) gives [5].
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ushort[] GetPackDo(short packIndex, short packCnt) =>
        Enumerable.Range(packIndex, packCnt).Select(k => (ushort)Enumerable.Range(0, 16)
            .Where(bit => GetDnoDo((short)(16 * k + bit)) != 0).Sum(bit => 1 << bit)).ToArray();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public short[] GetGrpAd(short adIndex, short adCnt) => Enumerable.Range(adIndex, adCnt).Select(i => GetDnoAd((short)i)).ToArray();

    /// <summary>
    /// Any axis number gets an axis, configured or not. If two threads add the same number at once,
    /// GetOrAdd may build two but stores only one.
    /// </summary>
    private SimAxis Axis(short axisNo) => _axes.GetOrAdd(axisNo, _ => new SimAxis());

    private static (short, short, short) Address(MotionSdo motionSdo) =>
        (motionSdo.SDO.StationNo, motionSdo.SDO.Index, motionSdo.SDO.SubIndex);

    private static int CountIos(Func<MotionIOController, int> count) =>
        SpringApplicationContext.getBean<MotionConfigStore>().GetMotionIOControllers().Sum(count);

    /// <summary>
    /// One simulated axis: it runs from where it was held to its target at its velocity, or on
    /// without end in a keep move, until it is held again.
    /// </summary>
    private class SimAxis
    {
        public bool Enabled;
        public double MoveVel;
        /// <summary>
        /// _from is the position at the last rebase, and travel is measured from it. _vel is the
        /// running speed, signed only in keep moves.
        /// </summary>
        private double _from, _target, _vel;
        private bool _running, _keep, _homed;
        private long _start;

        public double Position()
        {
            // Every public member locks the instance, so a read never sees _from rebased while
            // _start is not yet reset.
            lock (this) return PositionNow();
        }

        public int Status()
        {
            lock (this) return (Moving() ? 8 : 0) | (Enabled ? 16 : 0);
        }

        public short HomeStatus()
        {
            lock (this) return (short)(_homed && !Moving() ? 1 : 0);
        }

        public short Go(double target, bool relative, bool home)
        {
            lock (this)
            {
                // Rebasing from the current position lets a new move start mid-move. At 0 heading
                // to 100 at 10 per second, a Go to 50 after 3 s starts from 30 and arrives 2 s
                // later.
                _from = PositionNow();
                _target = relative ? _from + target : target;
                _vel = MoveVel;
                _keep = false;
                _homed |= home;
                Run();
            }
            return 0;
        }

        /// <summary>
        /// vel is signed by the direction.
        /// </summary>
        public short Keep(double vel)
        {
            lock (this)
            {
                _from = PositionNow();
                _vel = vel;
                _keep = true;
                Run();
            }
            return 0;
        }

        public void UpdateKeep(double vel)
        {
            lock (this)
            {
                if (!_keep) return;
                _from = PositionNow();
                _vel = _vel < 0 ? -Math.Abs(vel) : Math.Abs(vel);
                Run();
            }
        }

        public short Hold()
        {
            lock (this)
            {
                _from = PositionNow();
                _running = false;
                if (_keep) _target = _from;
                _keep = false;
            }
            return 0;
        }

        public short Resume()
        {
            lock (this)
            {
                // Does nothing while running, and _running stays true after a point move arrives,
                // so only a held axis restarts.
                if (!_running) Run();
            }
            return 0;
        }

        public short Set(double position)
        {
            lock (this)
            {
                _from = _target = position;
                _running = _keep = false;
            }
            return 0;
        }

        private void Run()
        {
            _start = Stopwatch.GetTimestamp();
            _running = true;
        }

        /// <summary>
        /// A point move counts as moving until the computed position equals the target, which
        /// PositionNow returns exactly once travel covers the distance.
        /// </summary>
        private bool Moving() => _running && (_keep || PositionNow() != _target);

        private double PositionNow()
        {
            if (!_running) return _from;
            var travelled = _vel * Stopwatch.GetElapsedTime(_start).TotalSeconds;
            if (_keep) return _from + travelled;
            // From 0 to -30 at 10 per second, travel after 2 s is 20, giving 0 - 20 = -20; from 3
            // s on it returns -30.
            if (_vel <= 0 || travelled >= Math.Abs(_target - _from)) return _target;
            return _from + Math.Sign(_target - _from) * travelled;
        }
    }
}
