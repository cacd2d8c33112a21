/*
 * Loads motion configuration from SqlSugar tables and serves it as cached models. The constructor
 * prepares the tables. GetMotionAp reads the axis, IO and AO rows, converts them, and groups them
 * into devices and controllers, and GetMotionIOControllers flattens that tree. GetMotionPdos
 * caches PDO rows separately. Both caches are filled once under a lock on the shared client and
 * never refreshed, so later table changes are not seen by this instance.
 */
using System.Collections.Generic;
using System.Linq;
using BRARAVEL.Api.Common.DB;
using BRARAVEL.Api.Motion.Config;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Motion.Config.Converter;
using BRARAVEL.Motion.Config.Entity;
using static BRARAVEL.Motion.Config.Converter.MotionModelConverter;

namespace BRARAVEL.Motion.Config {
    public class MotionConfigStoreImpl :  MotionConfigStore{

        /// <summary>
        /// Both loaders lock this client object, so concurrent first calls build each cache only
        /// once.
        /// </summary>
        private readonly SqlSugar.SqlSugarClient db = SqlSugarHelper.getDb();

        //IO
        private IModelConverter<MotionIO, MotionIOEntity> motionIOConverter = new MotionIOConverter();
        //AO
        private IModelConverter<MotionAO, MotionAOEntity> motionAOConverter = new MotionAOConverter();
        //AXIS
        private IModelConverter<MotionAxis, MotionAxisEntity> motionAxisConverter = new MotionAxisConverter();
        //SDO
        private IModelConverter<MotionSdo, MotionSdoEntity> motionSdoConverter = new MotionSdoConverter();
        //PDO
        private IModelConverter<MotionPdo, MotionPdoEntity> motionPdoConverter = new MotionPdoConverter();

        /// <summary>
        /// Read from the tables once, on first use.
        /// </summary>
        private MotionAp motionAp;
        private List<MotionPdo> motionPdos;

        public MotionConfigStoreImpl()
        {
            // Runs on every construction and must precede any query, so the five tables exist
            // before GetMotionAp or GetMotionPdos reads them.
            db.CodeFirst.InitTables(typeof(MotionIOEntity), typeof(MotionAOEntity), typeof(MotionAxisEntity), typeof(MotionSdoEntity), typeof(MotionPdoEntity));
        }

        /// <summary>
        /// One device per DevNo, ascending; in it one controller per Catalog, in the order first met.
        /// </summary>
        public override MotionAp GetMotionAp()
        {
            lock (db)
            {
                // Every call after the first returns this same instance, so callers share, and can
                // alter, one tree.
                if (motionAp != null) return motionAp;
                var axes = db.Queryable<MotionAxisEntity>().ToList().Select(motionAxisConverter.ConvertTM).ToList();
                var ios = db.Queryable<MotionIOEntity>().ToList().Select(motionIOConverter.ConvertTM).ToList();
                var aos = db.Queryable<MotionAOEntity>().ToList().Select(motionAOConverter.ConvertTM).ToList();
                // Cast to MotionItem only to merge the three lists for collecting DevNo and
                // Catalog keys. Example: an axis on DevNo 1, Catalog "A" and an IO on DevNo 0,
                // Catalog "B" yield device 0 then device 1, each with one controller.
                var items = axes.Cast<MotionItem>().Concat(ios).Concat(aos).ToList();
                // IO rows are split by exact, case-sensitive Type. A row whose Type is not "DI",
                // "DO" or "DIO" still adds its Catalog but lands in no list, so a controller can
                // have all lists empty.
                motionAp = new MotionAp
                {
                    MotionDevices = items.Select(i => i.DevNo).Distinct().OrderBy(devNo => devNo).Select(devNo => new MotionDevice
                    {
                        DevNo = devNo,
                        MotionIOControllers = items.Where(i => i.DevNo == devNo).Select(i => i.Catalog).Distinct().Select(catalog => new MotionIOController
                        {
                            Catalog = catalog,
                            Configurations = axes.FindAll(o => o.DevNo == devNo && o.Catalog == catalog),
                            DiConfigurations = ios.FindAll(o => o.DevNo == devNo && o.Catalog == catalog && o.Type == "DI"),
                            DoConfigurations = ios.FindAll(o => o.DevNo == devNo && o.Catalog == catalog && o.Type == "DO"),
                            DioConfigurations = ios.FindAll(o => o.DevNo == devNo && o.Catalog == catalog && o.Type == "DIO"),
                            AoConfigurations = aos.FindAll(o => o.DevNo == devNo && o.Catalog == catalog),
                        }).ToList()
                    }).ToList()
                };
                return motionAp;
            }
        }

        /// <summary>
        /// Builds a new list on each call, but its controllers are the cached ones.
        /// </summary>
        public override List<MotionIOController> GetMotionIOControllers() =>
            GetMotionAp().MotionDevices.SelectMany(d => d.MotionIOControllers).ToList();

        public override List<MotionPdo> GetMotionPdos()
        {
            lock (db)
            {
                // ??= queries only while the field is null. An empty table caches an empty list,
                // which is not queried again.
                return motionPdos ??= db.Queryable<MotionPdoEntity>().ToList().Select(motionPdoConverter.ConvertTM).ToList();
            }
        }
    }
}
