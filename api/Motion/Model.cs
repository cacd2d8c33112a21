using System.Diagnostics;
using BRARAVEL.Api.Recipe.Model;

namespace BRARAVEL.Api.Motion.Model;

/// <summary>
/// The fields every configured motion item has.
/// </summary>
public abstract class MotionItem
{
    public int Id { get; set; }

    public string Type { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public string Desc { get; set; }

    public string Catalog { get; set; }

    public short DevNo { get; set; }

    /// <summary>
    /// A shallow copy, for a snapshot of the item's values.
    /// </summary>
    public T Copy<T>() where T : MotionItem => (T)MemberwiseClone();
}

public class MotionAxis : MotionItem
{
    public short AxisNo { get; set; }

    public short AxisType { get; set; }

    /// <summary>
    /// The position last read from the card.
    /// </summary>
    public double CoordinatePos { get; set; }

    public bool Alarm { get; set; }

    public MotionAxisStatus Status { get; set; } = new();

    public AxisHomeParam HomeParam { get; set; } = new();

    public Stopwatch WatchHome { get; set; } = new();

    public Stopwatch WatchMove { get; set; } = new();

    public long WatchTicks { get; set; }
}

public class MotionIO : MotionItem
{
    public class IOItem
    {
        /// <summary>
        /// The point's number on the card.
        /// </summary>
        public short SiteNo { get; set; }

        public short SiteNoMutex { get; set; }

        public short Invert { get; set; }

        public short Trigger { get; set; }
    }

    public IOItem IO { get; set; }

    /// <summary>
    /// The value last read.
    /// </summary>
    public short Value { get; set; }
}

/// <summary>
/// An analog channel; SiteNo is its number.
/// </summary>
public class MotionAO : MotionIO
{
}

public class MotionSdo : MotionItem
{
    public class SdoItem
    {
        public short StationNo { get; set; }

        public short Index { get; set; }

        public short SubIndex { get; set; }

        public short DataSize { get; set; }

        public long DataVal { get; set; }
    }

    public SdoItem SDO { get; set; }
}

public class MotionPdo : MotionSdo
{
    public class PdoItem
    {
        /// <summary>
        /// 1: written to the card; 2: read from it.
        /// </summary>
        public short RW { get; set; }

        public short Capacity { get; set; }
    }

    public string Group { get; set; }

    public PdoItem PDO { get; set; }
}

/// <summary>
/// One device's outputs.
/// </summary>
public class MotionIODev
{
    public short DevNo { get; set; }

    public List<MotionIO> Ios { get; set; } = new();
}

public class MotionAp
{
    public List<MotionDevice> MotionDevices { get; set; } = new();
}

public class MotionDevice
{
    public short DevNo { get; set; }

    public List<MotionIOController> MotionIOControllers { get; set; } = new();
}

public class MotionIOController
{
    public string Catalog { get; set; }

    public List<MotionAxis> Configurations { get; set; } = new();

    public List<MotionIO> DiConfigurations { get; set; } = new();

    public List<MotionIO> DoConfigurations { get; set; } = new();

    public List<MotionIO> DioConfigurations { get; set; } = new();

    public List<MotionAO> AoConfigurations { get; set; } = new();
}

public class MotionAxisStatus
{
    public bool Alarm { get; set; }

    public bool PositiveLimit { get; set; }

    public bool NegativeLimit { get; set; }

    public bool Moving { get; set; }

    public bool Enabled { get; set; }
}

public class AxisMoveParma
{
    public double Vel { get; set; } = 100;

    public double Acc { get; set; } = 1000;

    public double Dec { get; set; } = 1000;

    /// <summary>
    /// Takes the speed's values, or with no speed this parameter's own, each times speedRadio.
    /// </summary>
    public void SetSpeedMotion(RecipeSpeed speed, MotionAxis axis, double speedRadio)
    {
        Vel = (speed?.Vel ?? Vel) * speedRadio;
        Acc = (speed?.Acc ?? Acc) * speedRadio;
        Dec = (speed?.Dec ?? Dec) * speedRadio;
    }
}

public class AxisHomeParam
{
    public short HomeMode { get; set; }

    public double MaxPos { get; set; }

    public int EncoderStart { get; set; }

    public int EncoderEnd { get; set; }
}

/// <summary>
/// An axis's recovery by homing another axis after a home timeout.
/// </summary>
public class AxisHomeParam2FIX
{
    public bool Switch { get; set; }

    public int MaxRepeat { get; set; }

    public bool Immediate { get; set; }

    public string Code { get; set; }

    public int DelayAfter { get; set; }

    public string SpeedCode { get; set; }
}

/// <summary>
/// An axis's recovery by a reverse home after a home timeout.
/// </summary>
public class AxisHomeParamReverse
{
    public bool Switch { get; set; }

    public int MaxRepeat { get; set; }

    public string Code { get; set; }

    public short HomeMode { get; set; }

    public double MaxPos { get; set; }

    public int DelayAfter { get; set; }

    public string SpeedCode { get; set; }
}
