/*
 * Adds Group, RW and Capacity to the inherited SDO columns for PDO entries, under its own table
 * name.
 */
using SqlSugar;

namespace BRARAVEL.Motion.Config.Entity;

[SugarTable("BRARAVEL_MOTION_PDO")]
public class MotionPdoEntity : MotionSdoEntity
{
    public string Group { get; set; }

    public short RW { get; set; }

    public short Capacity { get; set; }
}
