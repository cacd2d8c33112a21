using BRARAVEL.Api.Common.DB.Entity;
using SqlSugar;

namespace BRARAVEL.Motion.Config.Entity
{
    /// <summary>
    /// 控制器的IO分组实体类
    /// </summary>
    [SugarTable("BRARAVEL_MOTION_IO_GROUP")]
    public class MotionIOGroupEntity : BaseEntity
    {
        /// <summary>
        /// 分组名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        public string Catalog { get; set; }

        /// <summary>
        /// 数据OS数组
        /// </summary>
        [SugarColumn(ColumnName = "DOS")]
        public string DigitalOutputs { get; set; }

        /// <summary>
        /// 数据IS数组
        /// </summary>
        [SugarColumn(ColumnName = "DIS")]
        public string DigitalInputs { get; set; }
    }
}
