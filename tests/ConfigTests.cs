/*
 * Tests the configuration layer: the model-to-row converters, the store that builds the machine's
 * device tree from the rows, and MotionCacher's lookups by code or number. The expected codes,
 * catalogs and site numbers come from the configuration that Motion.Start loads. The store is
 * fetched from the application context, and it must return the same objects on repeated calls.
 */
using System.Text.Json;
using BRARAVEL.Api;
using BRARAVEL.Api.Motion;
using BRARAVEL.Api.Motion.Config;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Motion.Config.Entity;
using Xunit;
using static BRARAVEL.Motion.Config.Converter.MotionModelConverter;

namespace BRARAVEL.Motion.Tests;

public class ConfigTests
{
    public ConfigTests() => Motion.Start();

    /// <summary>
    /// The model goes to a row and back, and both versions are compared as JSON. Any public
    /// property dropped or altered on the way changes the text and fails the test.
    /// </summary>
    private static void RoundTrip<M, T>(BRARAVEL.Api.Common.DB.IModelConverter<M, T> converter, M model) =>
        Assert.Equal(JsonSerializer.Serialize(model), JsonSerializer.Serialize(converter.ConvertTM(converter.ConvertMT(model))));

    [Fact]
    public void ConvertersKeepEveryFieldModelToRowToModel()
    {
        // Every field gets a distinct non-default value, so a swapped or dropped field shows in
        // the JSON.
        RoundTrip(new MotionIOConverter(), new MotionIO { Type = "DO", Code = "c", Name = "n", Desc = "d", Catalog = "k", DevNo = 2, IO = new() { SiteNo = 3, SiteNoMutex = 4, Invert = 1, Trigger = 5 } });
        RoundTrip(new MotionAOConverter(), new MotionAO { Type = "AO", Code = "c", Name = "n", Desc = "d", Catalog = "k", DevNo = 2, IO = new() { SiteNo = 3, SiteNoMutex = 4, Invert = 1, Trigger = 5 } });
        RoundTrip(new MotionAxisConverter(), new MotionAxis { Type = "AXIS", Code = "c", Name = "n", Desc = "d", Catalog = "k", DevNo = 2, AxisNo = 7, AxisType = 1 });
        // 1L << 40 does not fit in 32 bits, so a row that narrows DataVal would fail the round
        // trip.
        RoundTrip(new MotionSdoConverter(), new MotionSdo { Type = "SDO", Code = "c", Name = "n", Desc = "d", Catalog = "k", DevNo = 2, SDO = new() { StationNo = 1, Index = 2, SubIndex = 3, DataSize = 4, DataVal = 1L << 40 } });
        RoundTrip(new MotionPdoConverter(), new MotionPdo { Type = "PDO", Code = "c", Name = "n", Desc = "d", Catalog = "k", DevNo = 2, Group = "g", PDO = new() { RW = 2, Capacity = 8 }, SDO = new() { StationNo = 1, Index = 2, SubIndex = 3, DataSize = 4, DataVal = 5 } });
        // A row's Id reaches the model, where the capture pairs outputs by it.
        Assert.Equal(7, new MotionIOConverter().ConvertTM(new MotionIOEntity { Id = 7 }).Id);
    }

    [Fact]
    public void StoreGroupsRowsByDeviceAndCatalogAndKeepsThem()
    {
        var store = SpringApplicationContext.getBean<MotionConfigStore>();
        var ap = store.GetMotionAp();

        // Devices come out ordered by DevNo, then controllers by Catalog within each device.
        Assert.Equal(new short[] { 0, 1 }, ap.MotionDevices.Select(d => d.DevNo));
        Assert.Equal(new[] { "A", "B" }, ap.MotionDevices[0].MotionIOControllers.Select(c => c.Catalog));
        var a = ap.MotionDevices[0].MotionIOControllers[0];
        // Configurations holds the axes, kept in row order, including the duplicate code DUP.
        Assert.Equal(new[] { "X", "Y", "DUP" }, a.Configurations.Select(o => o.Code));
        Assert.Equal(new[] { "DI0", "DI1" }, a.DiConfigurations.Select(o => o.Code));
        Assert.Equal(new[] { "DO0", "DO1" }, a.DoConfigurations.Select(o => o.Code));
        Assert.Equal("DIO0", Assert.Single(a.DioConfigurations).Code);
        Assert.Equal(2, Assert.Single(a.AoConfigurations).IO.SiteNo);
        // GetMotionIOControllers flattens all devices: A and B from device 0, then C.
        Assert.Equal(new[] { "A", "B", "C" }, store.GetMotionIOControllers().Select(c => c.Catalog));
        // The same PDO code appears twice, once with RW 1 and once with RW 2.
        Assert.Equal(new short[] { 1, 2 }, store.GetMotionPdos().Select(p => p.PDO.RW));

        // Repeated calls return the very same objects, so the store builds its results once and
        // keeps them.
        Assert.Same(ap, store.GetMotionAp());
        Assert.Same(store.GetMotionPdos(), store.GetMotionPdos());
    }

    [Fact]
    public void CacherLooksUpConfiguredItems()
    {
        var cacher = MotionCacher.Instance;

        // Axes: the last match of a code wins; I/O: the first.
        Assert.Equal(6, cacher.GetMotionAxis("DUP").AxisNo);
        // An axis can also be found by its axis number: 7 is W.
        Assert.Equal("W", cacher.GetMotionAxis((short)7).Code);
        Assert.Equal(0, cacher.GetMotionDi("DI0").IO.SiteNo);
        Assert.Equal(1, cacher.GetMotionDo("DO1").IO.SiteNo);
        Assert.Equal(20, cacher.GetMotionDio("DIO0").IO.SiteNo);
        Assert.Equal(2, cacher.GetMotionAO("AO0").IO.SiteNo);
        // P1 has both a write and a read entry, and each lookup picks its own by RW: 1 for write,
        // 2 for read.
        Assert.Equal(1, cacher.GetMotionWritePdo("P1").PDO.RW);
        Assert.Equal(2, cacher.GetMotionReadPdo("P1").PDO.RW);

        Assert.Null(cacher.GetMotionAxis("nope"));
        // Each lookup searches only its own I/O type, so an output code is not found as an input.
        Assert.Null(cacher.GetMotionDi("DO0"));
        Assert.Null(cacher.GetMotionDo("nope"));
        Assert.Null(cacher.GetMotionAO("nope"));
        Assert.Null(cacher.GetMotionWritePdo("nope"));
    }
}
