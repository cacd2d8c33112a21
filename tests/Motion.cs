/*
 * Builds one machine state that every test in the process shares. The static constructor writes a
 * fresh SQLite configuration, seeds axis, IO, AO and PDO rows plus recipe speeds and points, and
 * then loads the machine and motion modules. Tests call Start to make that constructor run before
 * they touch anything. Within polls a condition for up to 3 s, and Settle uses it to wait until
 * each cached axis position matches its encoder. UseCard switches the card driver and parser
 * settings, and disposing its result sets them back and settles again.
 */
using BRARAVEL.Api;
using BRARAVEL.Api.Common.Config;
using BRARAVEL.Api.Common.DB;
using BRARAVEL.Api.Machine;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Api.Recipe;
using BRARAVEL.Api.Recipe.Model;
using BRARAVEL.Motion;
using BRARAVEL.Motion.Config.Entity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRARAVEL.Motion.Tests;

/// <summary>
/// The process-wide start every test shares: a configuration written once to a new SQLite file,
/// then the module loaded as the host loads it, on the VirtualCard.
/// </summary>
public static class Motion
{
    static Motion()
    {
        // The process id keeps concurrent test runs on separate files, and the delete clears a
        // file left behind under a reused id.
        var path = Path.Combine(Path.GetTempPath(), $"motion-tests-{Environment.ProcessId}.db");
        File.Delete(path);
        ConfigDefList.DB_CONNECTION = $"Data Source={path}";
        var db = SqlSugarHelper.getDb();
        db.CodeFirst.InitTables(typeof(MotionAxisEntity), typeof(MotionIOEntity), typeof(MotionAOEntity), typeof(MotionPdoEntity));
        // The code DUP sits on device 0 in catalog A and on device 1 in catalog C, so lookups meet
        // one code on two cards.
        foreach (var (dev, catalog, code, no) in new[] { (0, "A", "X", 0), (0, "A", "Y", 1), (0, "A", "DUP", 5), (0, "B", "Z", 2), (1, "C", "DUP", 6), (1, "C", "W", 7) })
            db.Insertable(new MotionAxisEntity { Type = "AXIS", Code = code, Name = code, Catalog = catalog, DevNo = (short)dev, AxisNo = (short)no, UnitName = "mm", PTag = "", NTag = "" }).ExecuteCommand();
        // DI0 exists on both devices, at site 0 and site 9.
        foreach (var (dev, catalog, type, code, site) in new[] { (0, "A", "DI", "DI0", 0), (0, "A", "DI", "DI1", 1), (0, "A", "DO", "DO0", 0), (0, "A", "DO", "DO1", 1),
                     (0, "A", "DIO", "DIO0", 20), (0, "B", "DO", "DO17", 17), (1, "C", "DI", "DI0", 9) })
            db.Insertable(new MotionIOEntity { Type = type, Code = code, Name = code, Catalog = catalog, DevNo = (short)dev, SiteNo = (short)site }).ExecuteCommand();
        db.Insertable(new MotionAOEntity { Type = "AO", Code = "AO0", Name = "AO0", Catalog = "A", SiteNo = 2, Unit = "V" }).ExecuteCommand();
        // The same PDO code P1 is stored twice, once with RW 1 and once with RW 2.
        foreach (var rw in new short[] { 1, 2 })
            db.Insertable(new MotionPdoEntity { Type = "PDO", Code = "P1", Name = "P1", Group = "G", RW = rw, StationNo = 1, Index = 0x6040, SubIndex = 0, DataSize = 2 }).ExecuteCommand();

        RecipeCacher.Instance.Speeds = new() { new RecipeSpeed { Code = "FAST", Vel = 10000, Acc = 1E5, Dec = 1E5 }, new RecipeSpeed { Code = "SLOW", Vel = 50, Acc = 500, Dec = 500 },
            new RecipeSpeed { Code = "MID", Vel = 600, Acc = 6000, Dec = 6000 } };
        // P1 gives Z as null and P2 leaves Y out, so points carry partial coordinates.
        RecipeCacher.Instance.Points = new()
        {
            new RecipePoint { Code = "P1", PositionItems = new() { ["X"] = 10, ["Y"] = 20, ["Z"] = null } },
            new RecipePoint { Code = "P2", PositionItems = new() { ["X"] = 40, ["Z"] = 30 } },
        };

        SpringApplicationContext.getBean<MachineLoader>().Load();
        SpringApplicationContext.getBean<MotionLoader>().Load();
    }

    /// <summary>
    /// Makes sure the start has run.
    /// </summary>
    public static void Start()
    {
    }

    public static MachineCacher Machine => MachineCacher.Instance;

    /// <summary>
    /// First throws InvalidOperationException for an unknown code, and for DUP it returns whichever
    /// match comes first in TuningAxises.
    /// </summary>
    public static MotionAxis Axis(string code) => Machine.TuningAxises.First(a => a.Code == code);

    /// <summary>
    /// Polls until the condition holds, 3 s at most.
    /// </summary>
    public static bool Within(Func<bool> condition)
    {
        var until = DateTime.Now.AddSeconds(3);
        while (!condition() && DateTime.Now < until) Thread.Sleep(10);
        // The condition is checked once more after the loop, so a condition that turns true just
        // at the deadline still returns true.
        return condition();
    }

    /// <summary>
    /// Waits for the collector to cache every axis at the position its card reads.
    /// </summary>
    public static void Settle()
    {
        var card = MotionDriverFactory.GetControlDriver();
        // The comparison is exact, so one axis whose cached position differs from its encoder
        // makes the assertion fail after 3 s.
        Assert.True(Within(() => Machine.TuningAxises.All(a => a.CoordinatePos == card.GetEncPos(a.AxisNo))));
    }

    /// <summary>
    /// Switches the card settings until disposed, then back to the VirtualCard.
    /// </summary>
    public static IDisposable UseCard(string driver, string parser)
    {
        ConfigDefList.MOTION_CARD_DRIVER = driver;
        ConfigDefList.MOTION_CARD_PARSER = parser;
        MotionDriverFactory.GetControlDriver().InitBoard();
        return new Restore();
    }

    private class Restore : IDisposable
    {
        public void Dispose()
        {
            // The defaults are fixed here rather than saved from before, so nested UseCard calls
            // return to VirtualCard and not to the outer card.
            ConfigDefList.MOTION_CARD_DRIVER = "VirtualCard";
            ConfigDefList.MOTION_CARD_PARSER = "IMC30GParser";
            Settle();
        }
    }
}
