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
    /// Driver for the IMC60G card behind IMotionDriver. Every member returns a fixed value without
    /// a card call, so output never varies with the arguments.
    /// </summary>
    public class IMC60G : IMotionDriver
    {
        /// <summary>
        /// Static, and tagged "IMC60G" to set its log lines apart from the IMC30G ones.
        /// </summary>
        private static readonly ILogger logger = LogFactory.Get("IMC60G");
        private short robotLib;
        private bool tryRoutest;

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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetModelCode()
        {
            // The model code is always an empty string.
            return String.Empty;
        }

        /// <summary>
        /// 初始化平台
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitBoard()
        {
            
        }

        /// <summary>
        /// 获取板卡的管理句柄
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ulong GetHandler()
        {
            // The handle is always 0.
            return 0;
        }

        /// <summary>
        /// Close and reset change no state and can be repeated.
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
            
            // Always true, so this card is never reported unhealthy.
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
            
            // The axis count is 0, so callers that size arrays from it get empty arrays.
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
            
            // The DA count is 0, as are the DI, DO and AD counts above.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAxisEnable(short axisNo)
        {
            
            // Every axis reads as enabled, whatever axisNo.
            return true;
        }

        /// <summary>
        /// status is never written, so the caller's prior value survives.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetAxisStatus(short axisNo, ref int status)
        {
            
        }

        /// <summary>
        /// statusArr stays the caller's array, with its contents untouched.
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
        /// Motion commands return 0 and do not move the axis.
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
        public double GetEncPos(short axisNo)
        {
            
            // The encoder position is always 0, whatever SetEncPos was given.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetPrfPos(short axisNo)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short SetEncPos(short axisNo, double pos)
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
        /// Returns 0 without reading homeParam.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public short Home(short axisNo, AxisHomeParam homeParam)
        {
            
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetHomeStatus(short axisNo)
        {
            // The home status is always 0.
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
            
            // inNum and outNum are not written, so they keep the caller's values.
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
            
            // Null rather than an empty array, so check for null first.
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

            // Null as well. Guard it before use.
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
            // Null as well. Guard it before use.
            return null;
        }

        /// <summary>
        /// motionSdo comes back unchanged.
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short WritePdoData(MotionPdo motionPdo)
        {
            
            return 0;
        }

        /// <summary>
        /// motionPdo comes back unchanged.
        /// </summary>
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

            // dataBuilder is left as passed, with nothing appended.
            return 0;
        }
    }
}
