/*
 * Maps one analog-output configuration row to the BRARAVEL_MOTION_AO table through SqlSugar. The
 * store converts each row to a MotionAO and files it under its DevNo and Catalog.
 */
using BRARAVEL.Api.Common.DB.Entity;
using SqlSugar;
using System;

namespace BRARAVEL.Motion.Config.Entity
{
    [SugarTable("BRARAVEL_MOTION_AO")]
    public class MotionAOEntity : BaseEntity
    {

        public string Type { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Only Desc and Catalog are declared nullable. Every other column, Unit included, needs a
        /// value before insert.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Desc { get; set; }

        [SugarColumn(IsNullable = true)]
        public string Catalog { get; set; }

        public Int16 DevNo { get; set; }

        public Int16 SiteNo { get; set; }

        public Int16 SiteNoMutex { get; set; }

        public Int16 Invert { get; set; }

        public Int16 Trigger { get; set; }

        public Int16 Capacity { get; set; }

        public string Unit { get; set; }

        public decimal Radio { get; set; }

        public int Offset { get; set; }
    }
}
