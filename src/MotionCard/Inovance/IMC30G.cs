using System;
using System.Text;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Common.Util;
using BRARAVEL.Api.Common.Exception;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Api.Motion.Wrap.Imc;
using System.Runtime.CompilerServices;

namespace BRARAVEL.Motion.MotionCard.Inovance
{
    /// <summary>
    /// Driver for the IMC30G card behind IMotionDriver. Every member returns a fixed value and
    /// makes no card call, so results never depend on the axis, channel or data passed in.
    /// </summary>
    public class IMC30G : IMotionDriver
    {
        /// <summary>
        /// One logger is shared by all instances and tagged "IMC30G".
        /// </summary>
        private static readonly ILogger logger = LogFactory.Get("IMC30G");

        /// <summary>
        /// Readonly, so the card index cannot change after construction.
        /// </summary>
        private readonly ushort indexNo;
        protected ulong cardHandler;
        //获取板卡轴数
        private int axisNum;
        //获取轴状态式，保存长度
        private int axisStsLength;
        //获取DI数量
        private int diNum;
        //获取DO数量
        private int doNum;
        //获取DA数量
        private int daNum;

        /// <summary>
        /// 初始化平台
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitBoard()
        {
            
        }

        /// <summary>
        /// 板卡型号
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetModelCode()
        {
            
            // The model code is always an empty string, so callers that match on model text must
            // accept an empty value.
            return String.Empty;
        }

        /// <summary>
        /// 获取板卡的管理句柄
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ulong GetHandler()
        {
            // The handle is always 0, whatever the card state.
            return 0;
        }

        /// <summary>
        /// Close and reset change no state, so they may be called repeatedly or in any order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseBoard()
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetBoard()
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckHealth()
        {
            
            // Always true, so a health poll never flags this card.
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetEcatStatus()
        {
            
            // Status is always 0.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetEcatErrorCode()
        {
            
            // The error code is always 0.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetAxisNum()
        {
            
            // All axis and I/O counts are 0, so any loop sized by them runs zero times.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetDiNum()
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetDoNum()
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetAdNum()
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetDaNum()
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAxisEnable(short axisNo)
        {
            
            // Every axisNo reports enabled, including numbers beyond the zero axis count.
            return true;
        }

        /// <summary>
        /// status is never assigned, so the caller's value comes back unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetAxisStatus(short axisNo, ref int status)
        {
            
        }

        /// <summary>
        /// statusArr is neither replaced nor filled, so the caller's array keeps its old contents.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetMultiAxisStatus(short count, ref int[] statusArr)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AxisEnable(short axisNo)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AxisDisable(short axisNo)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AxisEnabled(short axisNo, bool enabled)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short SetSoftLimit(short axisNo, ushort sourceSel, int limitN, int limitP)
        {
            
            // Returns 0 for any limits, and the limits are not checked against each other.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMoveProfile(short axisNo, AxisMoveParma moveParam)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMoveTargetProfile(short axisNo, AxisMoveParma moveParam)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMoveKeepProfile(short axisNo, AxisMoveParma moveParam)
        {
            
        }

        /// <summary>
        /// Each motion command returns 0 and leaves the axis untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveRel(short axisNo, ushort direction, double dist)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveAbs(short axisNo, ushort direction, double dist)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveAbsUpdate(short axisNo, ushort direction, double dist)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveKeep(short axisNo, double vel, ushort direction)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveStop(short axisNo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MovePause(short axisNo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveResume(short axisNo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearCounter(short axisNo)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearError(short axisNo)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short SetEncPos(short axisNo, double pos)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetEncPos(short axisNo)
        {
            
            // The encoder position is always 0, even right after SetEncPos.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetPrfPos(short axisNo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short EmgStop(short axisNo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short EmgStopAll()
        {
            
            return 0;
        }

        /// <summary>
        /// Homing returns 0, and homeParam is not read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public short Home(short axisNo, AxisHomeParam homeParam)
        {
            

            return 0;
        }

        /// <summary>
        /// The home status is always 0, so a poll loop waiting on it sees only that value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetHomeStatus(short axisNo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short EndHome(short axisNo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetIONum(ref ushort inNum, ref ushort outNum)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MapIO(MotionIO motionIO)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte GetDnoDi(short dno)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetGrpDi(short grpno)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort[] GetPackDi(short packIndex, short packCnt)
        {
            
            // Returns null, not an empty array, so callers must check for null before indexing.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte GetDnoDo(short dno)
        {

            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetGrpDo(short grpno)
        {

            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort[] GetPackDo(short packIndex, short packCnt)
        {

            // Null as well. Check it before reading output bits.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short SetDnoDo(short dno, short value)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetDnoAd(short dno)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short[] GetGrpAd(short adIndex, short adCnt)
        {
            
            // Null as well. Check it before reading analog values.
            return null;
        }

        /// <summary>
        /// motionSdo is not read or written, so its fields come back as passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public short ReadSdoData(MotionSdo motionSdo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short WriteSdoData(MotionSdo motionSdo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetPdoConfig()
        {
            
            return 0;
        }

        /// <summary>
        /// motionPdo is left unchanged, and the call returns 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public short WritePdoData(MotionPdo motionPdo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short ReadPdoData(MotionPdo motionPdo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint WriteUserCode(string data)
        {

            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint CheckUserCode(string data)
        {

            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint WriteUserData(string data)
        {

            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint ReadUserData(ref StringBuilder dataBuilder, short len)
        {

            // dataBuilder is not reassigned or appended to, so it holds whatever the caller put in
            // it.
            return 0;
        }
    }
}
