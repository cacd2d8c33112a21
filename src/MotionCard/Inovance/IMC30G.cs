/*
 * Maps each IMotionDriver call for one card onto ImcApi, passing arguments through and returning
 * the library's own result codes. InitBoard must run first. It opens the card and stores the axis,
 * DI, DO and DA counts in fields, but the count getters ask the library again on every call.
 * Motion commands turn a direction flag into a sign on the distance. Pause, emergency stop and end
 * of homing share one Stop call, and both position readers share GetPos. Grouped reads are built
 * from per-channel or packed reads with LINQ, and the PDO calls reuse the SDO object path.
 */
using System;
using System.Linq;
using System.Text;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Common.Util;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Api.Motion.Wrap.Imc;
using System.Runtime.CompilerServices;

namespace BRARAVEL.Motion.MotionCard.Inovance
{
    /// <summary>
    /// Driver for the IMC30G card behind IMotionDriver. Every member calls the IMC card library.
    /// </summary>
    public class IMC30G : IMotionDriver
    {
        /// <summary>
        /// One logger shared by every instance of this class. InitBoard reports the opened card's
        /// sizes through it.
        /// </summary>
        private static readonly ILogger logger = LogFactory.Get("IMC30G");

        /// <summary>
        /// Card index handed to ImcApi.Open in InitBoard and printed in its log line.
        /// </summary>
        private readonly ushort indexNo;
        /// <summary>
        /// Set by InitBoard from the value ImcApi.Open returns, and protected so a subclass can
        /// read it. GetHandler does not read it; it asks the library instead.
        /// </summary>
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
            // Open must come before the count queries below, because they ask the opened card for
            // its sizes.
            cardHandler = ImcApi.Open(indexNo);
            axisNum = ImcApi.GetAxisNum();
            // One status word per axis, so the status length equals the axis count.
            axisStsLength = axisNum;
            diNum = ImcApi.GetDiNum();
            doNum = ImcApi.GetDoNum();
            daNum = ImcApi.GetDaNum();
            // Written once per successful InitBoard, after every count has been read.
            logger.Info($"card {indexNo} opened: {axisNum} axes, {diNum} DI, {doNum} DO, {daNum} DA");
        }

        /// <summary>
        /// 板卡型号
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetModelCode()
        {
            // The model string comes from the library as it is, with no parsing here.
            return ImcApi.ModelCode();
        }

        /// <summary>
        /// 获取板卡的管理句柄
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ulong GetHandler()
        {
            // Read from the library on each call rather than from cardHandler.
            return ImcApi.Handle();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseBoard()
        {
            // Nothing here clears the stored counts, so after CloseBoard the fields keep their
            // last values until InitBoard runs again.
            ImcApi.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetBoard()
        {
            ImcApi.Reset();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckHealth()
        {
            // True only when EcatState returns exactly 8. Every other value, lower or higher,
            // counts as unhealthy. GetEcatStatus returns the raw value for logging or diagnosis.
            return ImcApi.EcatState() == 8;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetEcatStatus()
        {
            return ImcApi.EcatState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetEcatErrorCode()
        {
            return ImcApi.EcatError();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetAxisNum()
        {
            // Queries the library each time instead of returning the axisNum stored by InitBoard.
            return ImcApi.GetAxisNum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetDiNum()
        {
            return ImcApi.GetDiNum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetDoNum()
        {
            return ImcApi.GetDoNum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetAdNum()
        {
            return ImcApi.GetAdNum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetDaNum()
        {
            return ImcApi.GetDaNum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAxisEnable(short axisNo)
        {
            return ImcApi.IsEnabled(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetAxisStatus(short axisNo, ref int status)
        {
            // The raw status word goes to the caller unchanged. IMC30GParser.ParseAxisSts splits
            // its low five bits into flags.
            status = ImcApi.GetStatus(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetMultiAxisStatus(short count, ref int[] statusArr)
        {
            // Replaces the caller's array with a new one of length count, holding axes 0 to
            // count-1 in order, so the passed array is not filled in place. A count of 0 gives an
            // empty array, and a negative count makes Enumerable.Range throw
            // ArgumentOutOfRangeException.
            statusArr = Enumerable.Range(0, count).Select(i => ImcApi.GetStatus((short)i)).ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AxisEnable(short axisNo)
        {
            ImcApi.Enable(axisNo, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AxisDisable(short axisNo)
        {
            ImcApi.Enable(axisNo, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AxisEnabled(short axisNo, bool enabled)
        {
            // AxisEnable and AxisDisable are this same call with a fixed flag.
            ImcApi.Enable(axisNo, enabled);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short SetSoftLimit(short axisNo, ushort sourceSel, int limitN, int limitP)
        {
            // The negative bound goes to the library first, then the positive bound.
            return ImcApi.SetSoftLimit(axisNo, limitN, limitP);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMoveProfile(short axisNo, AxisMoveParma moveParam)
        {
            // Vel, Acc and Dec pass through with their signs. IMC30GParser.UpdateMoveParams turns
            // them into magnitudes, if the caller runs it on the same object first.
            ImcApi.SetProfile(axisNo, moveParam.Vel, moveParam.Acc, moveParam.Dec);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMoveTargetProfile(short axisNo, AxisMoveParma moveParam)
        {
            // The same call as SetMoveProfile, so updating a target or jog profile simply
            // overwrites the axis profile.
            ImcApi.SetProfile(axisNo, moveParam.Vel, moveParam.Acc, moveParam.Dec);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMoveKeepProfile(short axisNo, AxisMoveParma moveParam)
        {
            ImcApi.SetProfile(axisNo, moveParam.Vel, moveParam.Acc, moveParam.Dec);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveRel(short axisNo, ushort direction, double dist)
        {
            // Direction 0 keeps the sign of dist and any other value negates it. For example,
            // direction 1 with dist 5.0 moves by -5.0, and direction 1 with dist -5.0 moves by
            // +5.0.
            return ImcApi.MoveBy(axisNo, direction == 0 ? dist : -dist);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveAbs(short axisNo, ushort direction, double dist)
        {
            // The negation applies to the absolute target as well, so direction 1 with dist 100
            // sends the axis to position -100.
            return ImcApi.MoveTo(axisNo, direction == 0 ? dist : -dist);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveAbsUpdate(short axisNo, ushort direction, double dist)
        {
            // A target changed during a move goes through the same MoveTo call as MoveAbs.
            return ImcApi.MoveTo(axisNo, direction == 0 ? dist : -dist);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveKeep(short axisNo, double vel, ushort direction)
        {
            // The jog speed reaches the library with its sign as given.
            return ImcApi.Keep(axisNo, vel);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveStop(short axisNo)
        {
            return ImcApi.Stop(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MovePause(short axisNo)
        {
            // A pause is a Stop. MoveResume then calls the library's Resume for the same axis.
            return ImcApi.Stop(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short MoveResume(short axisNo)
        {
            return ImcApi.Resume(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearCounter(short axisNo)
        {
            // Zeroes the position through SetPos, the same as SetEncPos(axisNo, 0), but without
            // returning the result code.
            ImcApi.SetPos(axisNo, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearError(short axisNo)
        {
            ImcApi.ClearAlarm(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short SetEncPos(short axisNo, double pos)
        {
            return ImcApi.SetPos(axisNo, pos);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetEncPos(short axisNo)
        {
            // GetEncPos and GetPrfPos both call GetPos, so here they return the same value.
            return ImcApi.GetPos(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetPrfPos(short axisNo)
        {
            return ImcApi.GetPos(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short EmgStop(short axisNo)
        {
            // The same Stop call as MoveStop and MovePause.
            return ImcApi.Stop(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short EmgStopAll()
        {
            // Stops axes 0 to GetAxisNum()-1 one after another and returns the sum of their Stop
            // codes cast to short. For example, four axes returning 0, 0, 3 and 0 give 3, and a
            // card reporting zero axes gives 0.
            return (short)Enumerable.Range(0, ImcApi.GetAxisNum()).Sum(i => ImcApi.Stop((short)i));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short Home(short axisNo, AxisHomeParam homeParam)
        {
            // Only HomeMode and MaxPos from the homing parameters are passed on.
            return ImcApi.Home(axisNo, homeParam.HomeMode, homeParam.MaxPos);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetHomeStatus(short axisNo)
        {
            return ImcApi.HomeStatus(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short EndHome(short axisNo)
        {
            // Ending a homing run is a plain Stop. GetHomeStatus reads homing progress separately.
            return ImcApi.Stop(axisNo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetIONum(ref ushort inNum, ref ushort outNum)
        {
            inNum = (ushort)ImcApi.GetDiNum();
            outNum = (ushort)ImcApi.GetDoNum();
            // The result is always 0. The counts are cast to ushort, so a negative count from the
            // library would wrap to a large number.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MapIO(MotionIO motionIO)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte GetDnoDi(short dno)
        {
            return ImcApi.GetDi(dno);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetGrpDi(short grpno)
        {
            // Reads one pack starting at grpno and returns its first word. The cast to short wraps
            // words above 32767, so 0xFFFF becomes -1.
            return (short)ImcApi.GetDiPack(grpno, 1)[0];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort[] GetPackDi(short packIndex, short packCnt)
        {
            // Returns packCnt words starting at packIndex. IMC60GParser requests enough words to
            // cover the highest configured site number.
            return ImcApi.GetDiPack(packIndex, packCnt);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte GetDnoDo(short dno)
        {
            return ImcApi.GetDo(dno);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetGrpDo(short grpno)
        {
            return (short)ImcApi.GetDoPack(grpno, 1)[0];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort[] GetPackDo(short packIndex, short packCnt)
        {
            return ImcApi.GetDoPack(packIndex, packCnt);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short SetDnoDo(short dno, short value)
        {
            // Returns the library's result code. IMC30GParser.WriteOutputValue calls this without
            // checking it.
            return ImcApi.SetDo(dno, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetDnoAd(short dno)
        {
            return ImcApi.GetAd(dno);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short[] GetGrpAd(short adIndex, short adCnt)
        {
            // Reads channels adIndex to adIndex+adCnt-1 one at a time. For example, adIndex 2 with
            // adCnt 3 reads channels 2, 3 and 4. A negative adCnt throws from Enumerable.Range.
            return Enumerable.Range(adIndex, adCnt).Select(i => ImcApi.GetAd((short)i)).ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short ReadSdoData(MotionSdo motionSdo)
        {
            // The station number, index and subindex of the SDO select which object is read.
            var result = ImcApi.ReadObject(motionSdo.SDO.StationNo, motionSdo.SDO.Index, motionSdo.SDO.SubIndex, out var value);
            // DataVal changes only when the result is 0. On any other code it keeps its previous
            // value, and the caller gets the code.
            if (result == 0) motionSdo.SDO.DataVal = value;
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short WriteSdoData(MotionSdo motionSdo)
        {
            // DataVal is sent as it is, and nothing is read back to confirm it.
            return ImcApi.WriteObject(motionSdo.SDO.StationNo, motionSdo.SDO.Index, motionSdo.SDO.SubIndex, motionSdo.SDO.DataVal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetPdoConfig()
        {
            return ImcApi.PdoConfig();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short WritePdoData(MotionPdo motionPdo)
        {
            // A MotionPdo is passed as a MotionSdo, so a PDO write is the same object write,
            // addressed by its SDO fields.
            return WriteSdoData(motionPdo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short ReadPdoData(MotionPdo motionPdo)
        {
            // Reads work the same way: DataVal is updated only when the object read returns 0.
            return ReadSdoData(motionPdo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint WriteUserCode(string data)
        {
            // The string goes to the library unchanged, and its uint code is returned.
            return ImcApi.WriteUserCode(data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint CheckUserCode(string data)
        {
            return ImcApi.CheckUserCode(data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint WriteUserData(string data)
        {
            return ImcApi.WriteUserData(data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint ReadUserData(ref StringBuilder dataBuilder, short len)
        {
            // The library receives the caller's builder together with len.
            return ImcApi.ReadUserData(dataBuilder, len);
        }
    }
}
