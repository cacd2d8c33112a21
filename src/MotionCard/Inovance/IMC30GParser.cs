/*
 * Copies card state into the configuration objects held by the shared MotionCacher. Digital
 * points, analog points and axes get their Value, status flags or position from whatever driver is
 * set in MotionDriver. The Cache methods walk every configured point or cached axis and make
 * driver calls for each one. The Get methods answer from those cached values, while the Read
 * methods go to the card every time. Axis status words go through ParseAxisSts before CacheAxis
 * stores the flags.
 */
using BRARAVEL.Api.Motion;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Motion.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BRARAVEL.Motion.MotionCard.Inovance
{
    /// <summary>
    /// Parser for IMC30G data, and the base of every parser: it reads whichever card MotionDriver
    /// is. Every cache and parse method is virtual, so a subclass overrides only what it needs.
    /// </summary>
    public class IMC30GParser : IMotionDriverParser
    {
        /// <summary>
        /// Must be set before any cache, capture, read or write call, because each of them calls
        /// through it.
        /// </summary>
        public IMotionDriver MotionDriver { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The same singleton instance for every parser, so values cached here are what the Get
        /// methods and subclasses read.
        /// </summary>
        protected readonly MotionCacher motionCacher = MotionCacher.Instance;

        /// <summary>
        /// 缓存数字量
        /// </summary>
        /// <param name="motionIO"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CacheDio(MotionIO motionIO)
        {
            // A DO reads the output, any other point the input.
            motionIO.Value = motionIO.Type == "DO" ? MotionDriver.GetDnoDo(motionIO.IO.SiteNo) : MotionDriver.GetDnoDi(motionIO.IO.SiteNo);
        }

        /// <summary>
        /// 缓存全部数字量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CacheDioAll()
        {
            // Points from all controllers are read one driver call each, inputs and outputs alike.
            // The Type check in CacheDio is an exact, case-sensitive match on "DO".
            motionCacher.MotionConfigStore.GetMotionIOControllers()
                .SelectMany(c => c.DiConfigurations.Concat(c.DoConfigurations).Concat(c.DioConfigurations))
                .ToList().ForEach(CacheDio);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CacheDioDev(MotionIODev dev, short index, short count) { }

        /// <summary>
        /// 缓存模拟量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CacheADAll()
        {
            // Each AoConfigurations point is filled from GetDnoAd by its SiteNo.
            motionCacher.MotionConfigStore.GetMotionIOControllers().SelectMany(c => c.AoConfigurations)
                .ToList().ForEach(ao => ao.Value = MotionDriver.GetDnoAd(ao.IO.SiteNo));
        }

        /// <summary>
        /// 解析Axis状态
        /// </summary>
        /// <param name="motionAxisStatus"></param>
        /// <param name="axisSts"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ParseAxisSts(MotionAxisStatus motionAxisStatus, int axisSts)
        {
            // Bit 0 (value 1) is the alarm flag. Bits above bit 4 are ignored.
            motionAxisStatus.Alarm = (axisSts & 1) != 0;
            motionAxisStatus.PositiveLimit = (axisSts & 2) != 0;
            motionAxisStatus.NegativeLimit = (axisSts & 4) != 0;
            motionAxisStatus.Moving = (axisSts & 8) != 0;
            // For example, a status of 25 (16+8+1) sets Alarm, Moving and Enabled, and leaves both
            // limits false.
            motionAxisStatus.Enabled = (axisSts & 16) != 0;
        }

        /// <summary>
        /// 缓存Axis
        /// </summary>
        /// <param name="motionAxis"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CacheAxis(MotionAxis motionAxis)
        {
            var axisSts = 0;
            MotionDriver.GetAxisStatus(motionAxis.AxisNo, ref axisSts);
            // The status is read before it is parsed, so the flags always come from this call's
            // word.
            ParseAxisSts(motionAxis.Status, axisSts);
            // The axis-level Alarm mirrors the parsed flag, so both stay equal after each cache.
            motionAxis.Alarm = motionAxis.Status.Alarm;
            // The position is read after the status, so it can differ slightly in time from the
            // flags.
            motionAxis.CoordinatePos = MotionDriver.GetEncPos(motionAxis.AxisNo);
        }

        /// <summary>
        /// 缓存全部Axis
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CacheAxisAll()
        {
            // One CacheAxis per cached axis, each making two driver calls.
            motionCacher.LoadCachedAxes().ForEach(CacheAxis);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CapturePosition(MotionAxis motionAxis) => motionAxis.CoordinatePos = MotionDriver.GetEncPos(motionAxis.AxisNo);

        /// <summary>
        /// Reads the output state whatever the point's Type is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CaptureState(MotionIO motionIO) => motionIO.Value = MotionDriver.GetDnoDo(motionIO.IO.SiteNo);

        /// <summary>
        /// A copy of the point holding its cached value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MotionIO CaptureStateByCached(MotionIO motionIO) => motionIO.Copy<MotionIO>();

        /// <summary>
        /// Writes a configured DO; an unknown code writes nothing, and reads below give 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteOutputValue(string doCode, short value)
        {
            var motionIO = motionCacher.GetMotionDo(doCode);
            // The result code of SetDnoDo is not returned.
            if (motionIO != null) MotionDriver.SetDnoDo(motionIO.IO.SiteNo, value);
        }

        /// <summary>
        /// Answers from the cache, so the value is only as fresh as the last CacheDioAll.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetInputValue(string diCode) => motionCacher.GetMotionDi(diCode)?.Value ?? 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short ReadInputValue(string diCode)
        {
            var motionIO = motionCacher.GetMotionDi(diCode);
            // Reads the card live; the cached Value is left unchanged.
            return motionIO == null ? (short)0 : MotionDriver.GetDnoDi(motionIO.IO.SiteNo);
        }

        /// <summary>
        /// The cached output value, or 0 for an unknown code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetOutputValue(string doCode) => motionCacher.GetMotionDo(doCode)?.Value ?? 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short ReadOutputValue(string doCode)
        {
            var motionIO = motionCacher.GetMotionDo(doCode);
            return motionIO == null ? (short)0 : MotionDriver.GetDnoDo(motionIO.IO.SiteNo);
        }

        /// <summary>
        /// The index goes straight to the driver without a configuration lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public short ReadAdValue(short index) => MotionDriver.GetDnoAd(index);

        /// <summary>
        /// The card takes magnitudes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMoveParams(AxisMoveParma moveParam)
        {
            // Changes the caller's object in place. For example, Vel -200 becomes 200, so a later
            // SetMoveProfile with the same object sends 200.
            moveParam.Vel = Math.Abs(moveParam.Vel);
            moveParam.Acc = Math.Abs(moveParam.Acc);
            moveParam.Dec = Math.Abs(moveParam.Dec);
        }
    }
}
