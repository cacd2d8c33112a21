using BRARAVEL.Api.Common.DB;
using BRARAVEL.Api.Motion.Config;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Motion.Config.Common;
using BRARAVEL.Motion.Config.Converter;
using BRARAVEL.Motion.Config.Entity;

namespace BRARAVEL.Motion.Config {
    /// <summary>
    /// Persists motion settings through one model-to-entity converter per record kind: IO, AO,
    /// axis, SDO and PDO.
    /// </summary>
    public class MotionConfigStoreImpl :  MotionConfigStore{

        /// <summary>
        /// Fetched once, when this store is constructed; every use of db in this instance shares
        /// the same client.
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
    }
}
