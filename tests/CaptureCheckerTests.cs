/*
 * Tests the motion capture and the condition checker against the card the settings choose,
 * starting the module through the shared Motion helper before each test. The capture test records
 * every axis and output, changes one of each through MotionControlImpl, and expects Check to name
 * exactly those two. The checker test runs fast and low polling modes and expects one of three
 * endings for each run: the success callback, the timeout callback, or silence after its token
 * source is cancelled. Tests that change outputs set them back to 0 so later tests start from a
 * known state.
 */
using BRARAVEL.Api.Motion;
using BRARAVEL.Api.Motion.Control;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Motion.Control;
using Xunit;
using static BRARAVEL.Motion.Tests.Motion;

namespace BRARAVEL.Motion.Tests;

public class CaptureCheckerTests
{
    public CaptureCheckerTests() => Start();

    /// <summary>
    /// Waits for the collector to cache every axis and output as the card reads them.
    /// </summary>
    private static void SettleAll()
    {
        Settle();
        var card = MotionDriverFactory.GetControlDriver();
        // Each cached output is compared with the card's reading at that output's SiteNo. Check
        // then compares against what the card holds, not against a cache that has not caught up.
        Assert.True(Within(() => MotionCacher.Instance.LoadCachedIODevs().SelectMany(d => d.Ios).All(io => io.Value == card.GetDnoDo(io.IO.SiteNo))));
    }

    [Fact]
    public void CheckReportsWhatMovedOrChangedSinceTheCapture()
    {
        var control = new MotionControlImpl(null);
        var capture = new MotionCaptureImpl();
        // Before any Capture, Load gives null for both lists rather than empty ones.
        capture.Load(out var axes, out var ios);
        Assert.Null(axes);
        Assert.Null(ios);

        SettleAll();
        capture.Capture(true, true);
        // Right after a capture nothing differs, so Check returns true with both diff lists empty.
        Assert.True(capture.Check(out var diffAxes, out var diffDos));
        Assert.Empty(diffAxes);
        Assert.Empty(diffDos);

        control.MoveRel("X", "FAST", 5, true);
        // 1 minus the current value flips the output: 0 becomes 1 and 1 becomes 0. Together with
        // the 5-unit move this leaves exactly one axis and one output differing.
        control.SetIO("DO1", (short)(1 - control.ReadDoValue("DO1")));
        SettleAll();
        Assert.False(capture.Check(out diffAxes, out diffDos));
        Assert.Equal("X", Assert.Single(diffAxes).Code);
        Assert.Equal("DO1", Assert.Single(diffDos).Code);
        control.SetIO("DO1", 0);
    }

    [Fact]
    public void CheckerPollsUntilSuccessTimeoutOrCancellation()
    {
        // Both intervals are 10 ms, so the polling runs many times within the test's short limits.
        var checker = new MotionCheckerImpl { IntervalFast = 10, IntervalLow = 10 };
        var control = new MotionControlImpl(null);
        var cnd = new AxisCnd();
        // SetCnd given only an axis condition keeps the DI list from SetCnds, as the next asserts
        // show. The axis list then holds just that one condition.
        checker.SetCnds(new List<DioCnd> { new() }, new List<AxisCnd>());
        checker.SetCnd(axisCnd: cnd);
        Assert.Single(checker.DiCnds);
        Assert.Same(cnd, Assert.Single(checker.AxisCnds));

        var timedOut = new ManualResetEventSlim();
        var succeeded = false;
        // The arguments are condition, success, timeout and a limit in milliseconds. A condition
        // that never holds makes fast mode call the timeout callback once 50 ms have passed.
        checker.CheckStatusFastMode(() => false, () => succeeded = true, timedOut.Set, 50);
        Assert.True(timedOut.Wait(2000));

        // Low mode succeeds once the cached output shows the value written.
        var done = new ManualResetEventSlim();
        // Here the second callback is the success one. It fires once a later poll sees DO0 read 1
        // from the cache.
        checker.CheckStatusLowMode(() => control.GetDoValue("DO0") == 1, done.Set, () => succeeded = true, 2000);
        control.SetIO("DO0", 1);
        Assert.True(done.Wait(2000));
        control.SetIO("DO0", 0);

        // Cancelling ends low mode's polling, with neither callback.
        var calls = 0;
        // ++calls < 0 is never true, so the condition only counts polls. The 60 s limit means only
        // the cancellation can end this run.
        checker.CheckStatusLowMode(() => ++calls < 0, () => succeeded = true, () => succeeded = true, 60000);
        Assert.True(Within(() => calls > 0));
        checker.Cts.Cancel();
        // The first 50 ms lets a poll already under way finish. After that the count must stay the
        // same, and neither callback may have set succeeded.
        Thread.Sleep(50);
        var after = calls;
        Thread.Sleep(50);
        Assert.Equal(after, calls);
        Assert.False(succeeded);
    }
}
