using BRARAVEL.Api.Common.DB.Entity;
using SqlSugar;
using System;

namespace BRARAVEL.Motion.Config.Entity
{
    /// <summary>
    /// 运动轴信息
    /// </summary>
    [SugarTable("BRARAVEL_MOTION_AXIS")]
    public class MotionAxisEntity : BaseEntity
    {

        /// <summary>
        /// Only Desc and Catalog below are declared nullable; every other column, including UnitName, PTag
        /// and NTag, is not, so those strings need values before insert.
        /// </summary>
        public string Type { get; set; }

        public string Code { get; set; }

        [SugarColumn(IsNullable = true)]
        public string Desc { get; set; }

        [SugarColumn(IsNullable = true)]
        public string Catalog { get; set; }

        public Int16 DevNo { get; set; }

        public Int16 AxisType { get; set; }

        public Int16 Level { get; set; }

        public Int16 AxisNo { get; set; }

        /// <summary>
        /// Char stores a single UTF-16 code unit, so the direction is one character, never a word.
        /// </summary>
        public Char AxisDir { get; set; }

        /// <summary>
        /// The numeric settings below are value types and read 0 when unset: HomeMod 0 picks the
        /// first homing mode, HomeDir 0 negative, AutoRecovery 0 off.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 回原点模式 0：减速原点模式 1：减速原点反向模式 2：正限位回原模式 3：负限位回原模式 4：正向不带Z相回原点
        /// </summary>
        public Int16 HomeMod { get; set; }
        /// <summary>
        /// 回原点方向 0：负方向 1：正方向
        /// </summary>
        public Int16 HomeDir { get; set; }
        /// <summary>
        /// 回原点低速速度 0～距离/脉冲倍数value
        /// </summary>
        public Int32 HomeLowVel { get; set; }
        /// <summary>
        /// 回原点高速速度	0～距离/脉冲倍数value
        /// </summary>
        public Int32 HomeHighVel { get; set; }

        /// <summary>
        /// 运动坐标系齿轮机械减速比
        /// </summary>
        public Int32 GearScale { get; set; }

        /// <summary>
        /// 运动坐标系电机转速
        /// </summary>
        public Int32 SpeedRPM { get; set; }
        /// <summary>
        /// 运动坐标系运动一周期移动距离
        /// </summary>
        public double DistanceR { get; set; }

        /// <summary>
        /// 运动坐标系轴到位误差
        /// </summary>
        public double InRange { get; set; }

        /// <summary>
        /// 自动恢复功能
        /// 非0表示自动恢复功能有效。到达当前位置后清除滞留报警和零点无效信息,只有在保持状态被输入信号清除和在轴出错或急停，且当前位置为安全区内才有效。0位默认值
        /// </summary>
        public Int16 AutoRecovery { get; set; }

        /// <summary>
        /// 单位转换方式
        /// </summary>
        public Int16 UnitType { get; set; }

        /// <summary>
        /// 与脉冲换算的单位		
        /// </summary>
        public string UnitName { get; set; }

        /// <summary>
        /// 机械坐标系正方向限位
        /// </summary>
        public string PTag { get; set; }

        /// <summary>
        /// 机械坐标系负方向限位
        /// </summary>
        public string NTag { get; set; }

        /// <summary>
        /// 正负限位接常开触点或常闭触点1 常开触点，0 常闭触点
        /// </summary>
        public Int16 PercentOn { get; set; }

        /// <summary>
        /// 单位反方向距离
        /// </summary>
        public double NegativeUnit { get; set; }

        /// <summary>
        /// 单位正方向距离
        /// </summary>
        public double PositiveUnit { get; set; }
    }
}
