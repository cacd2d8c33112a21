// Stand-in for the IMC motion card and its library (a device, not to be had here): the calls that
// IMC30G and IMC60G make, on one simulated card kept in memory whose moves arrive at once, and a
// way for a test to set the card's inputs, analog values and an axis's limit or alarm bits, the
// way wiring and a drive would. Commands answer 0 when done, 1 when refused.
using System.Text;

namespace BRARAVEL.Api.Motion.Wrap.Imc;

public static class ImcApi
{
    private const int AxisCount = 16, DiCount = 64, DoCount = 64, AdCount = 8, DaCount = 8;

    // Axis status word: bit 0 alarm, bit 1 positive limit, bit 2 negative limit, bit 3 moving,
    // bit 4 enabled.
    private const int Alarm = 1, PositiveLimit = 2, NegativeLimit = 4, Moving = 8, Enabled = 16;

    private static readonly object sync = new();
    private static ulong handle;
    private static readonly double[] positions = new double[AxisCount];
    private static readonly int[] status = new int[AxisCount];
    private static readonly bool[] homed = new bool[AxisCount];
    private static readonly short[] inputs = new short[DiCount];
    private static readonly short[] outputs = new short[DoCount];
    private static readonly short[] analogs = new short[AdCount];
    private static readonly Dictionary<(short, short, short), long> objects = new();
    private static string userCode;
    private static string userData = "";

    public static ulong Open(ushort cardNo) => Locked(() => handle = cardNo + 1UL);

    public static short Close() => Locked(() => { handle = 0; return (short)0; });

    /// <summary>
    /// Stops and clears every axis and output.
    /// </summary>
    public static short Reset() => Locked(() =>
    {
        Array.Clear(positions);
        Array.Clear(status);
        Array.Clear(homed);
        Array.Clear(outputs);
        return (short)0;
    });

    public static ulong Handle() => handle;

    /// <summary>
    /// The EtherCAT state: 8 (operational) while the card is open, else 0.
    /// </summary>
    public static int EcatState() => handle != 0 ? 8 : 0;

    public static int EcatError() => 0;

    public static string ModelCode() => handle != 0 ? "IMC" : string.Empty;

    public static int GetAxisNum() => AxisCount;

    public static int GetDiNum() => DiCount;

    public static int GetDoNum() => DoCount;

    public static int GetAdNum() => AdCount;

    public static int GetDaNum() => DaCount;

    public static short Enable(short axis, bool on) => SetBits(axis, Enabled, on);

    public static bool IsEnabled(short axis) => (status[axis] & Enabled) != 0;

    public static int GetStatus(short axis) => status[axis];

    public static short SetProfile(short axis, double vel, double acc, double dec) =>
        (short)(vel < 0 || acc < 0 || dec < 0 ? 1 : 0);

    public static short SetSoftLimit(short axis, int limitN, int limitP) => (short)(limitN > limitP ? 1 : 0);

    public static short MoveTo(short axis, double target) => Locked(() => { positions[axis] = target; return (short)0; });

    public static short MoveBy(short axis, double distance) => Locked(() => { positions[axis] += distance; return (short)0; });

    /// <summary>
    /// A keep move runs until Stop; it has no target to arrive at.
    /// </summary>
    public static short Keep(short axis, double vel) => vel < 0 ? (short)1 : SetBits(axis, Moving, true);

    public static short Stop(short axis) => SetBits(axis, Moving, false);

    /// <summary>
    /// A paused move has already arrived: nothing is left to go on to.
    /// </summary>
    public static short Resume(short axis) => (short)(axis < AxisCount ? 0 : 1);

    public static short SetPos(short axis, double pos) => Locked(() => { positions[axis] = pos; return (short)0; });

    public static double GetPos(short axis) => positions[axis];

    public static short Home(short axis, short homeMode, double maxPos) => Locked(() =>
    {
        positions[axis] = 0;
        homed[axis] = true;
        return (short)0;
    });

    /// <summary>
    /// 1 once the axis has homed.
    /// </summary>
    public static short HomeStatus(short axis) => (short)(homed[axis] ? 1 : 0);

    public static short ClearAlarm(short axis) => SetBits(axis, Alarm, false);

    public static byte GetDi(short no) => (byte)inputs[no];

    public static byte GetDo(short no) => (byte)outputs[no];

    public static short SetDo(short no, short value) => Locked(() => { outputs[no] = value; return (short)0; });

    /// <summary>
    /// Points packed 16 a word: word k holds points 16k to 16k+15.
    /// </summary>
    public static ushort[] GetDiPack(short index, short count) => Pack(inputs, index, count);

    public static ushort[] GetDoPack(short index, short count) => Pack(outputs, index, count);

    public static short GetAd(short no) => analogs[no];

    public static short ReadObject(short station, short index, short subIndex, out long value)
    {
        lock (sync) return (short)(objects.TryGetValue((station, index, subIndex), out value) ? 0 : 1);
    }

    public static short WriteObject(short station, short index, short subIndex, long value) =>
        Locked(() => { objects[(station, index, subIndex)] = value; return (short)0; });

    /// <summary>
    /// 0 while the card is open and its PDOs can be used, else 1.
    /// </summary>
    public static short PdoConfig() => (short)(handle != 0 ? 0 : 1);

    public static uint WriteUserCode(string data) => Locked(() => { userCode = data; return 0u; });

    /// <summary>
    /// 0 when the code matches the one written, else 1.
    /// </summary>
    public static uint CheckUserCode(string data) => userCode != null && userCode == data ? 0u : 1u;

    public static uint WriteUserData(string data) => Locked(() => { userData = data ?? ""; return 0u; });

    public static uint ReadUserData(StringBuilder data, short len) => Locked(() =>
    {
        data.Clear().Append(userData, 0, Math.Min(len, userData.Length));
        return 0u;
    });

    /// <summary>
    /// Wiring: sets a digital input.
    /// </summary>
    public static void SetInput(short no, short value) => inputs[no] = value;

    /// <summary>
    /// Wiring: sets an analog channel's value.
    /// </summary>
    public static void SetAnalog(short no, short value) => analogs[no] = value;

    /// <summary>
    /// The drive: sets or clears an axis's alarm and limit bits.
    /// </summary>
    public static void SetAxisBits(short axis, bool alarm, bool positiveLimit, bool negativeLimit)
    {
        SetBits(axis, Alarm, alarm);
        SetBits(axis, PositiveLimit, positiveLimit);
        SetBits(axis, NegativeLimit, negativeLimit);
    }

    private static short SetBits(short axis, int bits, bool on) =>
        Locked(() => { status[axis] = on ? status[axis] | bits : status[axis] & ~bits; return (short)0; });

    private static ushort[] Pack(short[] points, short index, short count) => Locked(() =>
        Enumerable.Range(index, count).Select(k => (ushort)Enumerable.Range(0, 16)
            .Where(bit => 16 * k + bit < points.Length && points[16 * k + bit] != 0)
            .Sum(bit => 1 << bit)).ToArray());

    private static T Locked<T>(Func<T> action)
    {
        lock (sync) return action();
    }
}
