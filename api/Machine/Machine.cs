using BRARAVEL.Api.Motion.Model;

namespace BRARAVEL.Api.Machine;

/// <summary>
/// The machine's tuning values, shared by the modules; the motion module fills both lists when it
/// starts the card.
/// </summary>
public class MachineCacher
{
    public static MachineCacher Instance { get; } = new();

    public List<MotionAxis> TuningAxises { get; set; } = new();

    public List<TuningADValue> TuningADValues { get; set; } = new();
}

/// <summary>
/// The last value read from one analog channel.
/// </summary>
public class TuningADValue
{
    public string Code { get; set; }

    public short Index { get; set; }

    public short Value { get; set; }
}

public class MachineLoader : Loader
{
    public MachineCacher Context => MachineCacher.Instance;

    public override string Name => nameof(MachineLoader);

    public override Loader Load() => this;

    public override void Unload()
    {
    }
}
