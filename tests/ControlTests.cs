/*
 * Tests MotionControlImpl's operations by code against the configured machine. Axes X, Y and Z are
 * numbers 0, 1 and 2, W is 7, point P1 is X 10 and Y 20, and outputs DO0 and DO1 feed back to DI0
 * and DI1 on the virtual card. Each test builds its control through Control, then checks the card
 * directly through MotionControl and the cached axis through the Motion helper's Axis. Tests that
 * need simulated limits, alarms or analog inputs switch to the IMC30G card with UseCard and set
 * them through ImcApi. Tests leave outputs at 0 and axes stopped so the next test starts clean.
 */
using System.Diagnostics;
using System.Text;
using BRARAVEL.Api.Common.Tasks;
using BRARAVEL.Api.Motion;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Api.Motion.Wrap.Imc;
using BRARAVEL.Api.Recipe.Model;
using BRARAVEL.Motion.Control;
using Xunit;
using static BRARAVEL.Motion.Tests.Motion;

namespace BRARAVEL.Motion.Tests;

/// <summary>
/// MotionControlImpl's jobs after the module is loaded, on the VirtualCard unless a test switches.
/// </summary>
public class ControlTests
{
    public ControlTests() => Start();

    private static MotionControlImpl Control(TaskToken token = null)
    {
        var control = new MotionControlImpl(token);
        // The two numbers are the axis interval and the move timeout in that order, as
        // SettingsAreSetAndReadByKey reads them back.
        control.Set(10, 3000);
        return control;
    }

    /// <summary>
    /// The position comes from the card's encoder, not the cache, so it is current right after a
    /// move returns.
    /// </summary>
    private static double Pos(MotionControlImpl control, string code) => control.MotionControl.GetEncPos(Axis(code).AxisNo);

    [Fact]
    public void LoadingTheModuleStartsTheCardAndFillsTheMachineContext()
    {
        // After loading, the machine context holds the same axes as the cacher.
        Assert.Equal(MotionCacher.Instance.LoadCachedAxes(), Machine.TuningAxises);
        var ad = Assert.Single(Machine.TuningADValues);
        // The only analog value configured is AO0 at index 2.
        Assert.Equal(("AO0", (short)2), (ad.Code, ad.Index));
        var card = MotionDriverFactory.GetControlDriver();
        Assert.True(card.CheckHealth());

        // The collector keeps the cached positions fresh.
        card.SetEncPos(7, 3.5);
        // A position set on the card reaches W's cached CoordinatePos only through the collector's
        // polling, hence the wait.
        Assert.True(Within(() => Axis("W").CoordinatePos == 3.5));
    }

    [Fact]
    public void SettingsAreSetAndReadByKey()
    {
        var control = Control();
        control.Set(20, 4000);
        control.Set("TimeoutHome", 700);
        control.Set("TimeoutWait", 800);
        control.Set("Unknown", 1);
        // Set(20, 4000) fills AxisInterval and TimeoutMove. An unknown key is ignored by Set and
        // reads back as 0.
        Assert.Equal(new[] { 20, 4000, 700, 800, 0 }, new[] { "AxisInterval", "TimeoutMove", "TimeoutHome", "TimeoutWait", "Unknown" }.Select(control.Get));
    }

    [Fact]
    public void AxesAreEnabledAndDisabled()
    {
        var control = Control();
        var card = control.MotionControl;
        control.EnableAxis("X");
        Assert.True(card.IsAxisEnable(0));
        control.DisableAxis("X");
        Assert.False(card.IsAxisEnable(0));
        control.EnableAxises(new() { "X", "Y" });
        Assert.True(card.IsAxisEnable(0) && card.IsAxisEnable(1));
        control.DisableAxises(new() { "X", "Y" });
        Assert.False(card.IsAxisEnable(0) || card.IsAxisEnable(1));
        control.EnableAllAxises();
        Assert.All(Machine.TuningAxises, a => Assert.True(card.IsAxisEnable(a.AxisNo)));
        control.DisableAllAxises();
        Assert.All(Machine.TuningAxises, a => Assert.False(card.IsAxisEnable(a.AxisNo)));
    }

    [Fact]
    public void AxesHome()
    {
        var control = Control();
        var card = control.MotionControl;
        Settle();
        control.MoveAbs("X", "FAST", 50, true);
        control.Home("X");
        // Home returns only after the axis has arrived, with the encoder at 0 and the card's home
        // status at 1.
        Assert.Equal(0, card.GetEncPos(0));
        Assert.Equal(1, card.GetHomeStatus(0));

        Settle();
        control.MoveAbs("X", "FAST", 50, true);
        control.HomeFast("X", "FAST", true);
        Assert.Equal(0, card.GetEncPos(0));

        Settle();
        control.MoveAbs("X", "FAST", 50, true);
        control.HomeReverse("X", 3, 80);
        Assert.Equal(0, card.GetEncPos(0));
        var home = Axis("X").HomeParam;
        // HomeReverse writes the mode and maximum position into the axis's HomeParam. Given 80,
        // the test expects 160 for both encoder bounds.
        Assert.Equal((3, 80.0, 160, 160), (home.HomeMode, home.MaxPos, home.EncoderStart, home.EncoderEnd));
    }

    [Fact]
    public void HomeFastNudgesAnAxisOffItsPositiveLimit()
    {
        using (UseCard("IMC30G", "IMC30GParser"))
        {
            var control = Control();
            var x = Axis("X");
            // The second flag raises axis 0's simulated positive limit, so HomeFast must first
            // nudge it off. That nudge starts the axis's WatchMove.
            ImcApi.SetAxisBits(0, false, true, false);
            x.WatchMove.Reset();
            control.HomeFast("X", "FAST", true);
            Assert.True(x.WatchMove.IsRunning);
            Assert.Equal(0, control.MotionControl.GetEncPos(0));

            // With no limit set, HomeFast starts no nudge, so the watch stays stopped.
            ImcApi.SetAxisBits(0, false, false, false);
            x.WatchMove.Reset();
            control.HomeFast("X", "FAST", true);
            Assert.False(x.WatchMove.IsRunning);
        }
    }

    [Fact]
    public void HomeFastRecoversAfterAHomeTimeout()
    {
        var control = Control();
        control.Set("TimeoutHome", 3000);
        var card = control.MotionControl;
        var cacher = MotionCacher.Instance;
        var timeouts = 0;

        // Reverse recovery: Y homes at MID speed from 300, far slower than the 100 ms limit.
        Settle();
        control.MoveAbs("Y", "FAST", 300, true);
        control.UpdateMoveSpeed("Y", "MID");
        // The reverse entry is switched on for one repeat and rehomes with mode 2 and MaxPos 50.
        // After the first timeout, Y's HomeParam shows those values and Y ends at 0.
        cacher.AxisHomeParamsReverse["Y"] = new AxisHomeParamReverse { Switch = true, MaxRepeat = 1, Code = "Y", HomeMode = 2, MaxPos = 50, SpeedCode = "FAST" };
        try { control.HomeFast("Y", "FAST", false, onTimeout: () => timeouts++, timeout: 100); }
        finally { cacher.AxisHomeParamsReverse.Remove("Y"); }
        Assert.Equal(1, timeouts);
        Assert.Equal((2, 50.0), (Axis("Y").HomeParam.HomeMode, Axis("Y").HomeParam.MaxPos));
        Assert.Equal(0, card.GetEncPos(1));

        // 2FIX recovery: Z homes, then Y again.
        Settle();
        control.MoveAbs("Z", "FAST", 100, true);
        control.MoveAbs("Y", "FAST", 300, true);
        control.UpdateMoveSpeed("Y", "MID");
        // The 2FIX entry names Z, so the timeout homes Z and then Y again, leaving both encoders
        // at 0.
        cacher.AxisHomeParams2FIX["Y"] = new AxisHomeParam2FIX { Switch = true, MaxRepeat = 1, Code = "Z", SpeedCode = "FAST" };
        try { control.HomeFast("Y", "FAST", false, onTimeout: () => timeouts++, timeout: 100); }
        finally { cacher.AxisHomeParams2FIX.Remove("Y"); }
        Assert.Equal(2, timeouts);
        Assert.Equal((0.0, 0.0), (card.GetEncPos(2), card.GetEncPos(1)));

        // A recovery whose own home times out too ends the wait, with Y still on its way.
        Settle();
        // With TimeoutHome at 100 ms the recovery's own home also times out. Y, at SLOW, is still
        // short of 0, and the count rises by just one to 3.
        control.Set("TimeoutHome", 100);
        control.MoveAbs("Y", "FAST", 300, true);
        control.UpdateMoveSpeed("Y", "SLOW");
        cacher.AxisHomeParamsReverse["Y"] = new AxisHomeParamReverse { Switch = true, MaxRepeat = 1, Code = "Y", HomeMode = 2, MaxPos = 50, SpeedCode = "FAST" };
        try { control.HomeFast("Y", "FAST", false, onTimeout: () => timeouts++, timeout: 100); }
        finally { cacher.AxisHomeParamsReverse.Remove("Y"); }
        Assert.True(card.GetEncPos(1) > 0);
        Assert.Equal(3, timeouts);
        // Y is stopped here because its home was left running.
        control.Stop("Y", true);
    }

    [Fact]
    public void PointMovesReachTheirPoints()
    {
        var control = Control();
        Settle();
        control.MovePoint("P1", "FAST");
        Assert.Equal((10.0, 20.0), (Pos(control, "X"), Pos(control, "Y")));
        Settle();
        Assert.True(control.CheckNear("P1"));

        // The offsets add to P1 axis by axis: 10 + 1 and 20 + 2.
        control.MovePointFix("P1", new[] { 1.0, 2.0 }, "FAST");
        Assert.Equal((11.0, 22.0), (Pos(control, "X"), Pos(control, "Y")));
        Settle();
        // Only X goes back to P1's 10, while Y keeps the 22 from the previous move.
        control.MovePointOne("P1", "X", "FAST");
        Assert.Equal((10.0, 22.0), (Pos(control, "X"), Pos(control, "Y")));
        Settle();
        // A single offset on one axis: 10 + 5 = 15.
        control.MovePointOneFix("P1", 5, "X", "FAST");
        Assert.Equal(15.0, Pos(control, "X"));
        Settle();
        // The axes end at X 40, Y 20 and Z 30 after the last point.
        control.MovePoints(new[] { "P1", "P2" }, "FAST");
        Assert.Equal((40.0, 20.0, 30.0), (Pos(control, "X"), Pos(control, "Y"), Pos(control, "Z")));
        Settle();

        // MoveRound runs at the default speed, and its wait lasts until the axes arrive.
        control.MoveRound("P1", 1);
        Assert.Equal((10.0, 20.0), (Pos(control, "X"), Pos(control, "Y")));
    }

    [Fact]
    public void SingleAxisMovesAndSpeedUpdates()
    {
        var control = Control();
        var card = control.MotionControl;
        Settle();
        control.MoveAbs("X", "FAST", 30, true);
        Assert.Equal(30, Pos(control, "X"));
        Settle();
        control.MoveRel("X", "FAST", -5, true);
        Assert.Equal(25, Pos(control, "X"));
        Settle();
        // A RecipeSpeed can be given in place of a speed code.
        control.MoveAbs("X", new RecipeSpeed { Vel = 10000, Acc = 1E5, Dec = 1E5 }, 0, true);
        Assert.Equal(0, Pos(control, "X"));

        // The speed update reaches the card's move profile.
        control.UpdateMoveSpeed("X", "SLOW");
        // This raw card move bypasses MotionControlImpl. At SLOW it is still running after 20 ms,
        // while after the update to Vel 10000 it is done.
        card.MoveRel(0, 0, 5);
        Thread.Sleep(20);
        Assert.False(control.CheckDone("X"));
        control.UpdateMoveSpeed("X", new RecipeSpeed { Vel = 10000 });
        card.MoveRel(0, 0, 5);
        Thread.Sleep(20);
        Assert.True(control.CheckDone("X"));

        control.MoveKeep("X", "SLOW", 0);
        // A keep move starts the axis's WatchMove.
        Assert.True(Axis("X").WatchMove.IsRunning);
        control.UpdateKeepSpeed("X", "FAST");
        var before = Pos(control, "X");
        Thread.Sleep(50);
        // UpdateKeepSpeed changes the speed of the running keep move, so X covers more than 100
        // units in 50 ms.
        Assert.True(Pos(control, "X") - before > 100);
        control.Stop("X", true);
        Assert.True(control.CheckDone("X"));
    }

    [Fact]
    public async Task WaitsEndOnTimeoutOrCancellation()
    {
        var control = Control();
        var timeouts = 0;
        control.MoveKeep("X", "SLOW", 0);
        try
        {
            // X is kept moving, so the 50 ms wait must end by timeout and call the callback once.
            control.WaitAxis("X", 50, onTimeout: () => timeouts++);
            Assert.Equal(1, timeouts);
            var watch = Stopwatch.StartNew();
            // WaitGroup gets no callback, but it still holds for the full 50 ms before giving up.
            control.WaitGroup(new() { "X", "Y" }, 50);
            Assert.True(watch.ElapsedMilliseconds >= 50);
            // A condition that is never true ends by timeout, taking the count to 2.
            control.WaitCnd(() => false, () => timeouts++, 50);
            Assert.Equal(2, timeouts);

            // A cancelled task ends the wait, without a limit and without the timeout callback.
            var token = new TaskToken();
            var cancelled = Control(token);
            var wait = Task.Run(() => cancelled.WaitCnd(() => false, () => timeouts++, 0));
            Thread.Sleep(50);
            Assert.False(wait.IsCompleted);
            // Setting Cancelled on the task token is what releases the unlimited wait. The timeout
            // count stays at 2.
            token.Cancelled = true;
            await wait.WaitAsync(TimeSpan.FromSeconds(2));
            Assert.Equal(2, timeouts);
        }
        finally
        {
            // The keep move on X is stopped even if an assert fails, so it cannot run into later
            // tests.
            control.Stop("X", true);
        }
    }

    [Fact]
    public void AxesStopPauseAndResume()
    {
        var control = Control();
        Settle();
        control.MoveRel("X", "SLOW", 100);
        Assert.False(control.CheckDone("X"));
        control.Pause("X");
        var held = Pos(control, "X");
        Thread.Sleep(30);
        // A paused axis counts as done and holds its position until Resume sets it moving again.
        Assert.True(control.CheckDone("X"));
        Assert.Equal(held, Pos(control, "X"));
        control.Resume("X");
        Assert.False(control.CheckDone("X"));
        control.Stop("X", true);
        Assert.True(control.CheckDone("X"));

        Settle();
        control.MoveRel("X", "SLOW", 100);
        control.MoveRel("Y", "SLOW", 100);
        // The point variants act on the axes P1 uses, X and Y.
        control.PausePoint("P1");
        Assert.True(control.CheckDone(new List<string> { "X", "Y" }));
        control.ResumePoint("P1");
        Assert.False(control.CheckDone("X") || control.CheckDone("Y"));
        control.StopPoint("P1");
        Assert.True(control.CheckDone(new List<string> { "X", "Y" }));
        control.MoveRel("Z", "SLOW", 100);
        // StopAll also stops Z, which belongs to neither point.
        control.StopAll();
        Assert.True(control.CheckDone(Machine.TuningAxises.Select(a => a.Code).ToList()));
    }

    [Fact]
    public void CheckNearKeepsToItsToleranceWindow()
    {
        var control = Control();
        var card = control.MotionControl;
        card.SetEncPos(0, 10.05);
        card.SetEncPos(1, 20);
        Settle();
        // X is 0.05 from P1's 10, within the default window, while 10.2 falls outside it.
        Assert.True(control.CheckNear("P1"));
        card.SetEncPos(0, 10.2);
        Settle();
        Assert.False(control.CheckNear("P1"));
        // By these cases the third and fourth arguments are the allowed distances below and above
        // the point. At 10.2, X is 0.2 above, within 0.3; at 9.6 it is 0.4 below, within 0.5. The
        // second argument picks the axis: −1 for all, 0 for X only, 1 for Y only. With the default
        // window, X alone fails at 9.6 while Y alone passes at 20.
        Assert.True(control.CheckNear("P1", -1, 0.1, 0.3));
        card.SetEncPos(0, 9.6);
        Settle();
        Assert.True(control.CheckNear("P1", 0, 0.5, 0.1));
        Assert.False(control.CheckNear("P1", 0));
        Assert.True(control.CheckNear("P1", 1));
        // A point code that is not configured is never near.
        Assert.False(control.CheckNear("nope"));

        control.MoveKeep("Y", "SLOW", 0);
        // CheckDone on a list is false while any axis in it still moves.
        Assert.False(control.CheckDone(new List<string> { "X", "Y" }));
        control.Stop("Y");
        Assert.True(control.CheckDone(new List<string> { "X", "Y" }));
    }

    [Fact]
    public void DigitalOutputsAreWrittenAndReadBackFromCardAndCache()
    {
        var control = Control();
        control.SetIO("DO0", 1);
        // ReadDoValue and ReadDiValue ask the card, so DO0 and its wired-back DI0 read 1 at once.
        // The Get methods read the cache and must wait for the collector.
        Assert.Equal(1, control.ReadDoValue("DO0"));
        Assert.Equal(1, control.ReadDiValue("DI0"));
        Assert.True(Within(() => control.GetDoValue("DO0") == 1 && control.GetDiValue("DI0") == 1));
        Assert.Equal((1, 1), (control.GetDoValue("DO0", false), control.GetDiValue("DI0", false)));
        control.SetIO("DO0", 0);
        Assert.True(Within(() => control.GetDoValue("DO0") == 0));

        // An unknown output code writes nothing and reads 0.
        control.SetIO("nope", 1);
        Assert.Equal(0, control.ReadDoValue("nope"));
    }

    [Fact]
    public async Task PulsesTogglesAndPairs()
    {
        var control = Control();
        control.Set(300, 3000);
        // PushIO returns only after the pulse ends, so it runs on a task while the test watches
        // the output go high. Once the task ends the output is back at 0.
        var pulse = Task.Run(() => control.PushIO("DO1", 1));
        Assert.True(Within(() => control.ReadDoValue("DO1") == 1));
        await pulse.WaitAsync(TimeSpan.FromSeconds(2));
        Assert.Equal(0, control.ReadDoValue("DO1"));

        // Each PushIORev flips the output's current value.
        control.PushIORev("DO1");
        Assert.Equal(1, control.ReadDoValue("DO1"));
        control.PushIORev("DO1");
        Assert.Equal(0, control.ReadDoValue("DO1"));

        control.PushIOPair("DO0", 1, "DO1", 1);
        Assert.Equal((1, 1), (control.ReadDoValue("DO0"), control.ReadDoValue("DO1")));
        // Both outputs are set back to 0 for later tests.
        control.PushIOPair("DO0", 0, "DO1", 0);
    }

    [Fact]
    public void AnalogValuesAreReadByCodeAndIndex()
    {
        using (UseCard("IMC30G", "IMC30GParser"))
        {
            var control = Control();
            ImcApi.SetAnalog(2, 321);
            // ReadAdValue takes the card's value into the cache, where GetAdValue finds it by code
            // or by index. AO0 is index 2, so a read by index is seen by code as well.
            control.ReadAdValue("AO0");
            Assert.Equal((321, 321), (control.GetAdValue("AO0"), control.GetAdValue((short)2)));
            ImcApi.SetAnalog(2, 55);
            control.ReadAdValue((short)2);
            Assert.Equal(55, control.GetAdValue("AO0"));
            control.ReadAdValue("nope");
            // An unknown code reads nothing and gives 0.
            Assert.Equal(0, control.GetAdValue("nope"));
        }
    }

    [Fact]
    public void AxisStatusAlarmsCountersAndWatch()
    {
        using (UseCard("IMC30G", "IMC30GParser"))
        {
            var control = Control();
            short state = -1;
            control.ActionAxis("X", s => state = s);
            Assert.Equal(0, state);
            // The first flag raises axis 0's simulated alarm, which ActionAxis reports as state 1.
            // ClearError brings the state back to 0.
            ImcApi.SetAxisBits(0, true, false, false);
            control.ActionAxis("X", s => state = s);
            Assert.Equal(1, state);
            // ReadStatus gives the cached axis object itself, not a copy.
            Assert.Same(Axis("X"), control.ReadStatus("X"));
            control.ClearError("X");
            control.ActionAxis("X", s => state = s);
            Assert.Equal(0, state);

            control.MotionControl.SetEncPos(0, 12);
            control.ClearCounter("X");
            Assert.Equal(0, control.MotionControl.GetEncPos(0));

            // StartWatch stores the tick limit on the axis and starts its WatchMove.
            control.StartWatch("X", 500);
            Assert.Equal(500, Axis("X").WatchTicks);
            Assert.True(Axis("X").WatchMove.IsRunning);

            Assert.True(control.IsCardConnected());
            control.MotionControl.CloseBoard();
            Assert.False(control.IsCardConnected());
            // The board is opened again so the card works for whatever runs next.
            control.MotionControl.InitBoard();
        }
    }

    [Fact]
    public void AnUnknownAxisCodeIsDoneAndMovesNothing()
    {
        var control = Control();
        var called = false;
        // An unknown axis gives a null status and counts as done. Waits, actions and homing on it
        // do nothing and call no callback.
        Assert.Null(control.ReadStatus("nope"));
        Assert.True(control.CheckDone("nope"));
        control.WaitAxis("nope", 10, onTimeout: () => called = true);
        control.ActionAxis("nope", _ => called = true);
        control.Home("nope");
        Assert.False(called);
    }

    [Fact]
    public void ProcessObjectsAndUserDataGoThroughTheDriver()
    {
        var card = Control().MotionControl;
        var write = MotionCacher.Instance.GetMotionWritePdo("P1");
        var read = MotionCacher.Instance.GetMotionReadPdo("P1");
        write.SDO.DataVal = 0x0F;
        card.WritePdoData(write);
        card.ReadPdoData(read);
        // A value written through P1's write entry comes back through its read entry.
        Assert.Equal(0x0F, read.SDO.DataVal);

        card.WriteSdoData(new MotionSdo { SDO = new() { StationNo = 2, Index = 0x1000, SubIndex = 1, DataVal = 99 } });
        var back = new MotionSdo { SDO = new() { StationNo = 2, Index = 0x1000, SubIndex = 1 } };
        card.ReadSdoData(back);
        // An SDO value is found again by the same station, index and sub-index.
        Assert.Equal(99, back.SDO.DataVal);

        card.WriteUserCode("code");
        // CheckUserCode gives 0 for the code written and 1 for any other.
        Assert.Equal((0u, 1u), (card.CheckUserCode("code"), card.CheckUserCode("other")));
        card.WriteUserData("hello");
        var data = new StringBuilder();
        // The length argument limits the read to its first 3 characters.
        card.ReadUserData(ref data, 3);
        Assert.Equal("hel", data.ToString());
    }
}
