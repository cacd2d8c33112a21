/*
 * Looks up configured axes, digital and analog I/O, and PDO entries by code or number, asking the
 * config store on each call and keeping no state of its own. The axis lookups walk every device
 * and every I/O controller, and a later match overwrites an earlier one, so the last controller
 * scanned wins. The I/O lookups flatten the controllers' lists and return the first match in
 * controller order. The PDO lookups take the first entry that matches both the code and the RW
 * value. Each method returns null when nothing matches.
 */
using System.Linq;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Util;
using BRARAVEL.Api.Motion;
using BRARAVEL.Api.Motion.Model;

namespace BRARAVEL.Motion;

public class MotionCacherDefault : MotionCacher
{
    /// <summary>
    /// Entries from this logger carry MotionLoader's full type name rather than this class's.
    /// </summary>
    protected static readonly ILogger log = LogFactory.Get(typeof(MotionLoader).FullName);

    public override MotionAxis? GetMotionAxis(string code)
    {
        var motionAp = MotionConfigStore.GetMotionAp();
        // Stays null unless some controller holds the code. The walk never stops early, so if
        // controllers A and then B both hold the code, B's axis is returned.
        MotionAxis? target = null;

        motionAp.MotionDevices.ForEach(dev =>
        {
            dev.MotionIOControllers.ForEach(controller =>
            {
                // Controllers without axis configurations are skipped before Find runs.
                if (controller.Configurations.IsNullOrEmpty()) return;

                MotionAxis? model = controller.Configurations.Find(model => model.Code == code);
                if (model != null)
                    target = model;
            });
        });

        return target;
    }

    public override MotionAxis? GetMotionAxis(short axisNo)
    {
        var motionAp = MotionConfigStore.GetMotionAp();
        MotionAxis? target = null;
        // Same last-match-wins walk as the code lookup, matching on axis number instead.
        motionAp.MotionDevices.ForEach(dev =>
        {
            dev.MotionIOControllers.ForEach(controller =>
            {
                if (controller.Configurations.IsNullOrEmpty()) return;

                MotionAxis? model = controller.Configurations.Find(model => model.AxisNo == axisNo);
                if (model != null)
                    target = model;
            });
        });

        return target;
    }

    public override MotionIO? GetMotionDi(string code)
    {
        var deviceGroup = MotionConfigStore.GetMotionIOControllers();

        // FindAll keeps only controllers that have input configurations, and SelectMany joins
        // their lists in order. Find then returns the first match, unlike the axis lookups.
        var diList = deviceGroup.FindAll(group => !group.DiConfigurations.IsNullOrEmpty())
            .SelectMany(group => group.DiConfigurations);
        MotionIO? model = diList.ToList().Find(model => model.Code == code);

        return model;
    }

    public override MotionIO? GetMotionDo(string code)
    {
        var deviceGroup = MotionConfigStore.GetMotionIOControllers();

        // Same first-match search as GetMotionDi, over the output lists.
        var doList = deviceGroup.FindAll(group => !group.DoConfigurations.IsNullOrEmpty())
            .SelectMany(group => group.DoConfigurations);
        MotionIO? model = doList.ToList().Find(model => model.Code == code);

        return model;
    }

    public override MotionIO? GetMotionDio(string code)
    {
        var deviceGroup = MotionConfigStore.GetMotionIOControllers();

        var dioList = deviceGroup.FindAll(group => !group.DioConfigurations.IsNullOrEmpty())
            .SelectMany(group => group.DioConfigurations);
        MotionIO? model = dioList.ToList().Find(model => model.Code == code);

        return model;
    }

    public override MotionAO? GetMotionAO(string code)
    {
        var deviceGroup = MotionConfigStore.GetMotionIOControllers();
        var aoList = deviceGroup.FindAll(group => !group.AoConfigurations.IsNullOrEmpty())
            .SelectMany(group => group.AoConfigurations);
        MotionAO? model = aoList.ToList().Find(model => model.Code == code);

        return model;
    }

    /// <summary>
    /// Only entries with PDO.RW 1 are returned here. An entry with the same code but PDO.RW 2
    /// is found only by the read lookup.
    /// </summary>
    public override MotionPdo? GetMotionWritePdo(string code)
    {
        var pdoList = MotionConfigStore.GetMotionPdos();
        MotionPdo? model = pdoList.ToList().Find(model => model.Code == code && model.PDO.RW == 1);

        return model;
    }

    public override MotionPdo? GetMotionReadPdo(string code)
    {
        var pdoList = MotionConfigStore.GetMotionPdos();
        // RW 2 marks read entries; an entry whose RW is neither 1 nor 2 is found by neither PDO
        // lookup.
        MotionPdo? model = pdoList.ToList().Find(model => model.Code == code && model.PDO.RW == 2);
        return model;
    }
}
