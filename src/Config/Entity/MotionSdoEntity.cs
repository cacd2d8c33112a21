/*
 * Holds the flat storage for one SDO entry on top of ConfigEntity. MotionPdoEntity derives from it
 * to reuse these five columns.
 */
using BRARAVEL.Api.Common.DB.Entity;
using SqlSugar;

namespace BRARAVEL.Motion.Config.Entity;

[SugarTable("BRARAVEL_MOTION_SDO")]
public class MotionSdoEntity : ConfigEntity
{
    public short StationNo { get; set; }

    /// <summary>
    /// 索引
    /// </summary>
    public short Index { get; set; }

    /// <summary>
    /// 子索引
    /// </summary>
    public short SubIndex { get; set; }

    public short DataSize { get; set; }

    public long DataVal { get; set; }
}
