using BRARAVEL.Api.Motion.Config;
using BRARAVEL.Api.Motion.Model;

namespace BRARAVEL.Api.Motion.Config
{
    /// <summary>
    /// The motion configuration: axes, digital I/O and analog channels by device and controller, and
    /// the PDOs.
    /// </summary>
    public abstract class MotionConfigStore
    {
        public abstract MotionAp GetMotionAp();

        public abstract List<MotionIOController> GetMotionIOControllers();

        public abstract List<MotionPdo> GetMotionPdos();
    }
}

namespace BRARAVEL.Api.Motion
{
    /// <summary>
    /// Looks up the configured motion items. The axes and outputs it loads are the store's own
    /// objects, so what the parser caches on them is seen everywhere; the captures are copies.
    /// </summary>
    public abstract class MotionCacher
    {
        public static MotionCacher Instance => SpringApplicationContext.getBean<MotionCacher>();

        public MotionConfigStore MotionConfigStore => SpringApplicationContext.getBean<MotionConfigStore>();

        /// <summary>
        /// Home recovery by another axis, by axis code; filled by the host.
        /// </summary>
        public Dictionary<string, AxisHomeParam2FIX> AxisHomeParams2FIX { get; } = new();

        /// <summary>
        /// Home recovery by a reverse home, by axis code; filled by the host.
        /// </summary>
        public Dictionary<string, AxisHomeParamReverse> AxisHomeParamsReverse { get; } = new();

        public abstract MotionAxis GetMotionAxis(string code);

        public abstract MotionAxis GetMotionAxis(short axisNo);

        public abstract MotionIO GetMotionDi(string code);

        public abstract MotionIO GetMotionDo(string code);

        public abstract MotionIO GetMotionDio(string code);

        public abstract MotionAO GetMotionAO(string code);

        public abstract MotionPdo GetMotionWritePdo(string code);

        public abstract MotionPdo GetMotionReadPdo(string code);

        public List<MotionAxis> LoadCachedAxes() =>
            MotionConfigStore.GetMotionIOControllers().SelectMany(c => c.Configurations).ToList();

        public List<MotionAxis> CaptureAxes() => LoadCachedAxes().Select(a => a.Copy<MotionAxis>()).ToList();

        /// <summary>
        /// One entry per device, with its DO and DIO outputs.
        /// </summary>
        public List<MotionIODev> LoadCachedIODevs() =>
            MotionConfigStore.GetMotionAp().MotionDevices.Select(d => new MotionIODev
            {
                DevNo = d.DevNo,
                Ios = d.MotionIOControllers.SelectMany(c => c.DoConfigurations.Concat(c.DioConfigurations)).ToList()
            }).ToList();

        public List<MotionIO> CaptureIOs() =>
            LoadCachedIODevs().SelectMany(d => d.Ios).Select(io => io.Copy<MotionIO>()).ToList();

        public AxisHomeParam2FIX GetAxisHomeParam2FIX(string code) => AxisHomeParams2FIX.GetValueOrDefault(code);

        public AxisHomeParamReverse GetAxisHomeParamReverse(string code) => AxisHomeParamsReverse.GetValueOrDefault(code);

        /// <summary>
        /// Sets the axis's home parameters, which its next Home sends to the card.
        /// </summary>
        public void SetAxisEncoderPosition(string code, int encoderStart, int encoderEnd, short homeMode, double maxPos)
        {
            GetMotionAxis(code).HomeParam = new AxisHomeParam
            {
                EncoderStart = encoderStart,
                EncoderEnd = encoderEnd,
                HomeMode = homeMode,
                MaxPos = maxPos
            };
        }
    }
}

namespace BRARAVEL.Api.Motion.Control
{
    public interface IMotionControl
    {
    }

    public interface IMotionCapture
    {
    }

    public interface IMotionChecker
    {
    }

    public class DioCnd
    {
    }

    public class AxisCnd
    {
    }
}
