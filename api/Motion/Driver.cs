/*
 * Defines what a motion card and its parser must offer, and resolves both through the bean
 * registry. The parser turns card readings into cached values on configured items. Axis extension
 * methods reduce a MotionAxis to its number and call the card. Their status queries read the raw
 * word from the card and decode it through the parser. MotionDriverFactory finds the driver
 * manager bean on each call. TcDriverManager picks the card and parser by the class names in the
 * settings and points the parser at that card before returning it.
 */
using System.Text;
using BRARAVEL.Api.Common.Config;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Motion.Model;

namespace BRARAVEL.Api.Motion.Driver
{
    /// <summary>
    /// A motion card. An axis status word holds bit 0 alarm, bit 1 positive limit, bit 2 negative
    /// limit, bit 3 moving and bit 4 enabled.
    /// </summary>
    public interface IMotionDriver
    {
        void InitBoard();
        void CloseBoard();
        void ResetBoard();
        bool CheckHealth();
        string GetModelCode();
        ulong GetHandler();
        int GetEcatStatus();
        int GetEcatErrorCode();
        int GetAxisNum();
        int GetDiNum();
        int GetDoNum();
        int GetAdNum();
        int GetDaNum();
        bool IsAxisEnable(short axisNo);
        void GetAxisStatus(short axisNo, ref int status);
        void GetMultiAxisStatus(short count, ref int[] statusArr);
        void AxisEnable(short axisNo);
        void AxisDisable(short axisNo);
        void AxisEnabled(short axisNo, bool enabled);
        void SetMoveProfile(short axisNo, AxisMoveParma moveParam);
        void UpdateMoveTargetProfile(short axisNo, AxisMoveParma moveParam);
        void UpdateMoveKeepProfile(short axisNo, AxisMoveParma moveParam);
        short MoveRel(short axisNo, ushort direction, double dist);
        short MoveAbs(short axisNo, ushort direction, double dist);
        short MoveAbsUpdate(short axisNo, ushort direction, double dist);
        short MoveKeep(short axisNo, double vel, ushort direction);
        short MoveStop(short axisNo);
        short MovePause(short axisNo);
        short MoveResume(short axisNo);
        short EmgStop(short axisNo);
        void ClearCounter(short axisNo);
        void ClearError(short axisNo);
        short SetEncPos(short axisNo, double pos);
        double GetEncPos(short axisNo);
        double GetPrfPos(short axisNo);
        short Home(short axisNo, AxisHomeParam homeParam);
        short GetHomeStatus(short axisNo);
        short EndHome(short axisNo);
        void MapIO(MotionIO motionIO);
        byte GetDnoDi(short dno);
        short GetGrpDi(short grpno);
        ushort[] GetPackDi(short packIndex, short packCnt);
        byte GetDnoDo(short dno);
        short GetGrpDo(short grpno);
        ushort[] GetPackDo(short packIndex, short packCnt);
        short SetDnoDo(short dno, short value);
        short GetDnoAd(short dno);
        short[] GetGrpAd(short adIndex, short adCnt);
        short ReadSdoData(MotionSdo motionSdo);
        short WriteSdoData(MotionSdo motionSdo);
        short GetPdoConfig();
        short WritePdoData(MotionPdo motionPdo);
        short ReadPdoData(MotionPdo motionPdo);
        uint WriteUserCode(string data);
        uint CheckUserCode(string data);
        uint WriteUserData(string data);
        uint ReadUserData(ref StringBuilder dataBuilder, short len);
    }

    /// <summary>
    /// The axis operations of the control, each on the axis's number.
    /// </summary>
    public static class MotionDriverAxisExtensions
    {
        public static void Enable(this IMotionDriver driver, MotionAxis axis, bool on) => driver.AxisEnabled(axis.AxisNo, on);

        /// <summary>
        /// Sends HomeParam as it stands now, so a new value from SetAxisEncoderPosition takes
        /// effect at the next call.
        /// </summary>
        public static void Home(this IMotionDriver driver, MotionAxis axis) => driver.Home(axis.AxisNo, axis.HomeParam);

        /// <summary>
        /// Sets the profile used by target moves; keep moves get theirs from UpdateKeepParams or
        /// MoveKeep.
        /// </summary>
        public static void UpdateMoveParams(this IMotionDriver driver, MotionAxis axis, AxisMoveParma moveParam) =>
            driver.SetMoveProfile(axis.AxisNo, moveParam);

        /// <summary>
        /// Direction 0 means positive and 1 negative, with the distance made non-negative: -2.5
        /// gives MoveRel(no, 1, 2.5), and 0 counts as positive.
        /// </summary>
        public static void Move(this IMotionDriver driver, MotionAxis axis, double distance) =>
            driver.MoveRel(axis.AxisNo, (ushort)(distance >= 0 ? 0 : 1), Math.Abs(distance));

        /// <summary>
        /// The keep profile reaches the card before the move starts, so the move already uses these
        /// acceleration values; Vel serves as both the profile speed and the move speed.
        /// </summary>
        public static void MoveKeep(this IMotionDriver driver, MotionAxis axis, ushort direction, AxisMoveParma moveParam)
        {
            driver.UpdateMoveKeepProfile(axis.AxisNo, moveParam);
            driver.MoveKeep(axis.AxisNo, moveParam.Vel, direction);
        }

        public static void UpdateKeepParams(this IMotionDriver driver, MotionAxis axis, AxisMoveParma moveParam) =>
            driver.UpdateMoveKeepProfile(axis.AxisNo, moveParam);

        public static void Stop(this IMotionDriver driver, MotionAxis axis) => driver.MoveStop(axis.AxisNo);

        public static void Resume(this IMotionDriver driver, MotionAxis axis) => driver.MoveResume(axis.AxisNo);

        /// <summary>
        /// Clears the axis's counter on the card; no position value is given.
        /// </summary>
        public static void SetCounter(this IMotionDriver driver, MotionAxis axis) => driver.ClearCounter(axis.AxisNo);

        public static void Clear(this IMotionDriver driver, MotionAxis axis) => driver.ClearError(axis.AxisNo);

        /// <summary>
        /// Only the moving bit counts: an axis stopped by an alarm or a limit reads as done too.
        /// </summary>
        public static bool IsDone(this IMotionDriver driver, MotionAxis axis) => !driver.ReadStatus(axis).Moving;

        public static bool IsPositiveLimit(this IMotionDriver driver, MotionAxis axis) => driver.ReadStatus(axis).PositiveLimit;

        /// <summary>
        /// 1 with an alarm, else 0.
        /// </summary>
        public static short ReadRunState(this IMotionDriver driver, MotionAxis axis) => (short)(driver.ReadStatus(axis).Alarm ? 1 : 0);

        /// <summary>
        /// Reads the raw word from the card and leaves the bit layout to the parser's ParseAxisSts;
        /// the parser comes through the factory on each call, which also points it at the
        /// configured card.
        /// </summary>
        private static MotionAxisStatus ReadStatus(this IMotionDriver driver, MotionAxis axis)
        {
            var sts = 0;
            driver.GetAxisStatus(axis.AxisNo, ref sts);
            var status = new MotionAxisStatus();
            MotionDriverFactory.GetDriverParser().ParseAxisSts(status, sts);
            return status;
        }
    }

    /// <summary>
    /// Reads a card into the configured items' cached values, and reads and writes them by code.
    /// </summary>
    public interface IMotionDriverParser
    {
        /// <summary>
        /// TcDriverManager sets this to the configured card every time it hands out the parser.
        /// </summary>
        IMotionDriver MotionDriver { get; set; }
        void CacheDio(MotionIO motionIO);
        void CacheDioAll();
        void CacheADAll();
        void ParseAxisSts(MotionAxisStatus motionAxisStatus, int axisSts);
        void CacheAxis(MotionAxis motionAxis);
        void CacheAxisAll();
        void CapturePosition(MotionAxis motionAxis);
        void CaptureState(MotionIO motionIO);
        MotionIO CaptureStateByCached(MotionIO motionIO);
        void WriteOutputValue(string doCode, short value);
        short GetInputValue(string diCode);
        short ReadInputValue(string diCode);
        short GetOutputValue(string doCode);
        short ReadOutputValue(string doCode);
        short ReadAdValue(short index);
        void UpdateMoveParams(AxisMoveParma moveParam);
    }

    /// <summary>
    /// The factory's source for the card and the parser; switching the implementation switches
    /// both.
    /// </summary>
    public interface IMotionDriverManager
    {
        IMotionDriver GetControlDriver();

        IMotionDriverParser GetDriverParser();
    }

    /// <summary>
    /// The card and its parser, from the driver manager bean.
    /// </summary>
    public static class MotionDriverFactory
    {
        /// <summary>
        /// Finds the one concrete IMotionDriverManager class in the loaded assemblies; none or
        /// several make Single throw. The type and its instance are cached, so later calls get the
        /// same manager.
        /// </summary>
        public static IMotionDriver GetControlDriver() => SpringApplicationContext.getBean<IMotionDriverManager>().GetControlDriver();

        public static IMotionDriverParser GetDriverParser() => SpringApplicationContext.getBean<IMotionDriverManager>().GetDriverParser();
    }
}

namespace BRARAVEL.Api.Beckhoff.Driver
{
    /// <summary>
    /// Gives the card named by MOTION_CARD_DRIVER and the parser named by MOTION_CARD_PARSER, that
    /// parser reading that card.
    /// </summary>
    public class TcDriverManager : IMotionDriverManager
    {
        /// <summary>
        /// Matched by simple class name, so MOTION_CARD_DRIVER must name exactly one class
        /// implementing IMotionDriver, VirtualCard by default; every caller shares that one
        /// instance.
        /// </summary>
        public IMotionDriver GetControlDriver() => SpringApplicationContext.getBean<IMotionDriver>(ConfigDefList.MOTION_CARD_DRIVER);

        public IMotionDriverParser GetDriverParser()
        {
            var parser = SpringApplicationContext.getBean<IMotionDriverParser>(ConfigDefList.MOTION_CARD_PARSER);
            // The parser bean is shared, so each call re-points that same parser at the card
            // currently named in the settings.
            parser.MotionDriver = GetControlDriver();
            return parser;
        }
    }
}
