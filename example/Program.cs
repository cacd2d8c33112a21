// The host's part: sets the platform's settings, writes a demo configuration to a new database
// file, loads the machine and motion modules as the platform does, and prints what the motion
// module cached after the collector's first pass.
// Usage: dotnet run --project example -- [file.db [driver parser]]
using BRARAVEL.Api;
using BRARAVEL.Api.Common.Config;
using BRARAVEL.Api.Common.DB;
using BRARAVEL.Api.Machine;
using BRARAVEL.Api.Motion;
using BRARAVEL.Motion;
using BRARAVEL.Motion.Config.Entity;
using BRARAVEL.Motion.Control;

ConfigDefList.DB_CONNECTION = $"Data Source={(args.Length > 0 ? args[0] : "motion.db")}";
if (args.Length > 2)
{
    ConfigDefList.MOTION_CARD_DRIVER = args[1];
    ConfigDefList.MOTION_CARD_PARSER = args[2];
}

var db = SqlSugarHelper.getDb();
db.CodeFirst.InitTables(typeof(MotionAxisEntity), typeof(MotionIOEntity), typeof(MotionAOEntity), typeof(MotionPdoEntity));
if (db.Queryable<MotionAxisEntity>().ToList().Count == 0)
{
    foreach (var (code, no) in new[] { ("X", 0), ("Y", 1) })
        db.Insertable(new MotionAxisEntity { Type = "AXIS", Code = code, Name = code + " axis", Catalog = "MAIN", AxisNo = (short)no, UnitName = "mm", PTag = "", NTag = "" }).ExecuteCommand();
    foreach (var (type, code, site) in new[] { ("DI", "START", 0), ("DI", "DOOR", 1), ("DO", "LAMP", 0), ("DO", "VALVE", 1) })
        db.Insertable(new MotionIOEntity { Type = type, Code = code, Name = code, Catalog = "MAIN", SiteNo = (short)site }).ExecuteCommand();
    db.Insertable(new MotionAOEntity { Type = "AO", Code = "PRESSURE", Name = "PRESSURE", Catalog = "MAIN", SiteNo = 0, Unit = "kPa" }).ExecuteCommand();
    foreach (var rw in new short[] { 1, 2 })
        db.Insertable(new MotionPdoEntity { Type = "PDO", Code = "CONTROL", Name = "CONTROL", Group = "DRIVE", RW = rw, StationNo = 1, Index = 0x6040, DataSize = 2 }).ExecuteCommand();
}

SpringApplicationContext.getBean<MachineLoader>().Load();
SpringApplicationContext.getBean<MotionLoader>().Load();
Thread.Sleep(2 * ConfigDefList.MOTION_GENERAL_CHECK_CREQUENCY_S);

foreach (var axis in MachineCacher.Instance.TuningAxises)
    Console.WriteLine($"axis {axis.Code} #{axis.AxisNo} at {axis.CoordinatePos}");
foreach (var output in MotionCacher.Instance.LoadCachedIODevs().SelectMany(d => d.Ios))
    Console.WriteLine($"output {output.Code} site {output.IO.SiteNo} = {output.Value}");
MotionDataCollector.Instance().Stop();
