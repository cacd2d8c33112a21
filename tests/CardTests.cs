/*
 * Drives the card classes directly through MotionDriverFactory, without MotionControlImpl in
 * between. By default this is VirtualCard; inside Motion.UseCard it is one of the IMC cards over
 * the ImcApi library. Throughout these tests, a second argument of 0 to MoveRel and MoveAbs moves
 * toward positive and 1 toward negative. For example, MoveRel(Axis, 1, 7) ends at start − 7, and
 * MoveAbs(Axis, 1, 20) ends at −20.
 */
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Api.Motion.Wrap.Imc;
using BRARAVEL.Motion.MotionCard.Virtual;
using Xunit;

namespace BRARAVEL.Motion.Tests;

/// <summary>
/// The cards as the settings choose them, on axis 5, which no other test moves.
/// </summary>
public class CardTests
{
    private const short Axis = 5;

    public CardTests() => Motion.Start();

    /// <summary>
    /// The card fills a raw status word by ref, and the driver's parser decodes it. The test
    /// therefore sees movement the same way the rest of the module does.
    /// </summary>
    private static bool Moving(IMotionDriverParser parser, IMotionDriver card)
    {
        var sts = 0;
        card.GetAxisStatus(Axis, ref sts);
        var status = new MotionAxisStatus();
        parser.ParseAxisSts(status, sts);
        return status.Moving;
    }

    [Fact]
    public void VirtualCardMovesHoldsOutputsAndWiresThemBackToInputs()
    {
        var card = MotionDriverFactory.GetControlDriver();
        var parser = MotionDriverFactory.GetDriverParser();
        // With the default settings the factory gives the virtual card.
        Assert.IsType<VirtualCard>(card);

        // With a velocity of 0 the virtual move completes at once, so the encoder reads start + 12
        // right after the call.
        card.SetMoveProfile(Axis, new AxisMoveParma { Vel = 0 });
        var start = card.GetEncPos(Axis);
        card.MoveRel(Axis, 0, 12);
        Assert.Equal(start + 12, card.GetEncPos(Axis));

        parser.WriteOutputValue("DO1", 1);
        // Writing through the parser sets the card's DO1 immediately, and the Read methods ask the
        // card directly. DI1 reads 1 as well, because the virtual card wires each output back to
        // the matching input.
        Assert.Equal(1, card.GetDnoDo(1));
        Assert.Equal(1, parser.ReadOutputValue("DO1"));
        Assert.Equal(1, parser.ReadInputValue("DI1"));
        // The Get methods read the collector's cache, which catches up only after a poll, hence
        // the wait.
        Assert.True(Motion.Within(() => parser.GetOutputValue("DO1") == 1 && parser.GetInputValue("DI1") == 1));
        // The virtual card gives 0 for analog index 2, since nothing here writes one.
        Assert.Equal(0, parser.ReadAdValue(2));
        parser.WriteOutputValue("DO1", 0);
    }

    [Fact]
    public void VirtualCardRunsTimedPausedAndKeepMoves()
    {
        var card = MotionDriverFactory.GetControlDriver();
        var parser = MotionDriverFactory.GetDriverParser();
        card.SetEncPos(Axis, 0);
        // A non-zero velocity makes moves take time, so the checks below can catch the axis
        // mid-move.
        card.SetMoveProfile(Axis, new AxisMoveParma { Vel = 200 });

        // A timed move is moving, between its ends, until it arrives.
        card.MoveRel(Axis, 0, 20);
        Assert.True(Moving(parser, card));
        // Just after the start the position lies between its ends, not yet at 20.
        Assert.InRange(card.GetEncPos(Axis), 0, 19.99);
        Assert.True(Motion.Within(() => !Moving(parser, card)));
        Assert.Equal(20, card.GetEncPos(Axis));

        // A paused move holds its position, then resumes to its target.
        card.MoveAbs(Axis, 1, 20);
        Thread.Sleep(50);
        // A pause must freeze the encoder and clear the moving flag until MoveResume restarts the
        // move toward the same target.
        card.MovePause(Axis);
        var held = card.GetEncPos(Axis);
        Thread.Sleep(50);
        Assert.Equal(held, card.GetEncPos(Axis));
        Assert.False(Moving(parser, card));
        card.MoveResume(Axis);
        Assert.True(Moving(parser, card));
        Assert.True(Motion.Within(() => !Moving(parser, card)));
        Assert.Equal(-20, card.GetEncPos(Axis));

        // A keep move runs until stopped.
        card.MoveKeep(Axis, 1000, 0);
        Thread.Sleep(50);
        Assert.True(Moving(parser, card));
        Assert.True(card.GetEncPos(Axis) > -20);
        card.MoveStop(Axis);
        held = card.GetEncPos(Axis);
        Thread.Sleep(50);
        Assert.False(Moving(parser, card));
        Assert.Equal(held, card.GetEncPos(Axis));
    }

    [Theory]
    [InlineData("IMC30G", "IMC30GParser")]
    [InlineData("IMC60G", "IMC60GParser")]
    public void ImcCardDrivesTheCardLibrary(string driver, string parserName)
    {
        // UseCard switches the driver and parser settings to the named card for this block only.
        using (Motion.UseCard(driver, parserName))
        {
            var card = MotionDriverFactory.GetControlDriver();
            var parser = MotionDriverFactory.GetDriverParser();
            // The factory builds the class whose name matches the driver setting.
            Assert.Equal(driver, card.GetType().Name);
            Assert.True(card.CheckHealth());

            var start = card.GetEncPos(Axis);
            card.MoveRel(Axis, 1, 7);
            // Direction 1 moves toward negative, so the encoder ends at start − 7.
            Assert.Equal(start - 7, card.GetEncPos(Axis));

            // DO17 is the second point of the second packed word.
            parser.WriteOutputValue("DO17", 1);
            Assert.Equal(1, card.GetDnoDo(17));
            Assert.Equal(1, parser.ReadOutputValue("DO17"));
            // ImcApi sets the simulated library's input 1, which the parser then reads back as
            // DI1.
            ImcApi.SetInput(1, 1);
            Assert.Equal(1, parser.ReadInputValue("DI1"));
            Assert.True(Motion.Within(() => parser.GetOutputValue("DO17") == 1 && parser.GetInputValue("DI1") == 1));
            ImcApi.SetAnalog(2, 345);
            Assert.Equal(345, parser.ReadAdValue(2));

            // Both points are reset so later tests see the output and input at 0.
            parser.WriteOutputValue("DO17", 0);
            ImcApi.SetInput(1, 0);
        }
    }
}
