/*
 * Holds the row for one IO point in table BRARAVEL_MOTION_IO, on top of the common fields of
 * BaseEntity. MotionIOConverter fills it from a MotionIO and turns it back into one.
 */
using BRARAVEL.Api.Common.DB.Entity;
using SqlSugar;

namespace BRARAVEL.Motion.Config.Entity;

[SugarTable("BRARAVEL_MOTION_IO")]
public class MotionIOEntity : BaseEntity
{
    public string Type { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Desc and Catalog are the only columns here marked nullable.
    /// </summary>
    [SugarColumn(IsNullable = true)]
    public string Desc { get; set; }

    [SugarColumn(IsNullable = true)]
    public string Catalog { get; set; }

    public short DevNo { get; set; }


    public short SiteNo { get; set; }

    public short SiteNoMutex { get; set; }

    public short Invert { get; set; }

    public short Trigger { get; set; }
}
