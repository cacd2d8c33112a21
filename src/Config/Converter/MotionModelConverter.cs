/*
 * Maps each motion configuration model to its database entity and back, with one nested converter
 * for each kind: IO, AO, axis, SDO and PDO. Each ConvertMT flattens the model's nested item (IO,
 * SDO, or both PDO and SDO) into the entity's flat columns. Each ConvertTM builds a fresh nested
 * item from those columns. Type, Code, Name, Desc, Catalog and DevNo are copied straight across in
 * both directions. The converters hold no state, so one instance can serve any number of calls,
 * and each call returns a new object rather than the one passed in.
 */
using BRARAVEL.Api.Common.DB;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Motion.Config.Entity;

namespace BRARAVEL.Motion.Config.Converter;

/// <summary>
/// Has no members of its own and only groups the converters as nested classes, so callers name them
/// as MotionModelConverter.MotionIOConverter and so on.
/// </summary>
public class MotionModelConverter
{
    public class MotionIOConverter : IModelConverter<MotionIO, MotionIOEntity>
    {
        /// <summary>
        /// Reads m.IO without a null check, so a model whose IO item is null throws
        /// NullReferenceException. Id is not assigned in this direction.
        /// </summary>
        public MotionIOEntity ConvertMT(MotionIO m)
        {
            return new MotionIOEntity
            {
                Type = m.Type,
                Code = m.Code,
                Name = m.Name,
                Desc = m.Desc,
                Catalog = m.Catalog,
                DevNo = m.DevNo,
                SiteNo = m.IO.SiteNo,
                SiteNoMutex = m.IO.SiteNoMutex,
                Invert = m.IO.Invert,
                Trigger = m.IO.Trigger,
            };
        }

        /// <summary>
        /// Builds a new IOItem from the four flat columns, so changing the returned model never
        /// touches the entity. Unlike ConvertMT, this direction also carries Id across.
        /// </summary>
        public MotionIO ConvertTM(MotionIOEntity t)
        {
            return new MotionIO
            {
                Id = t.Id,
                Type = t.Type,
                Code = t.Code,
                Name = t.Name,
                Desc = t.Desc,
                Catalog = t.Catalog,
                DevNo = t.DevNo,
                IO = new MotionIO.IOItem
                {
                    SiteNo = t.SiteNo,
                    SiteNoMutex = t.SiteNoMutex,
                    Invert = t.Invert,
                    Trigger = t.Trigger,
                }
            };
        }
    }

    /// <summary>
    /// Uses the same column layout as the IO converter (SiteNo, SiteNoMutex, Invert and Trigger),
    /// typed to MotionAO and its own nested IOItem. A null m.IO also throws here.
    /// </summary>
    public class MotionAOConverter : IModelConverter<MotionAO, MotionAOEntity>
    {
        public MotionAOEntity ConvertMT(MotionAO m)
        {
            return new MotionAOEntity
            {
                Type = m.Type,
                Code = m.Code,
                Name = m.Name,
                Desc = m.Desc,
                Catalog = m.Catalog,
                DevNo = m.DevNo,
                SiteNo = m.IO.SiteNo,
                SiteNoMutex = m.IO.SiteNoMutex,
                Invert = m.IO.Invert,
                Trigger = m.IO.Trigger,
            };
        }

        public MotionAO ConvertTM(MotionAOEntity t)
        {
            return new MotionAO
            {
                Type = t.Type,
                Code = t.Code,
                Name = t.Name,
                Desc = t.Desc,
                Catalog = t.Catalog,
                DevNo = t.DevNo,
                IO = new MotionAO.IOItem
                {
                    SiteNo = t.SiteNo,
                    SiteNoMutex = t.SiteNoMutex,
                    Invert = t.Invert,
                    Trigger = t.Trigger,
                }
            };
        }
    }


    /// <summary>
    /// Axis fields map one to one with no nested item, so AxisNo and AxisType pass straight through
    /// and only m itself must be non-null.
    /// </summary>
    public class MotionAxisConverter : IModelConverter<MotionAxis, MotionAxisEntity>
    {
        public MotionAxisEntity ConvertMT(MotionAxis m)
        {
            return new MotionAxisEntity
            {
                Type = m.Type,
                Code = m.Code,
                Name = m.Name,
                Desc = m.Desc,
                Catalog = m.Catalog,
                DevNo = m.DevNo,
                AxisNo = m.AxisNo,
                AxisType = m.AxisType
            };
        }

        public MotionAxis ConvertTM(MotionAxisEntity t)
        {
            return new MotionAxis
            {
                Type = t.Type,
                Code = t.Code,
                Name = t.Name,
                Desc = t.Desc,
                Catalog = t.Catalog,
                DevNo = t.DevNo,
                AxisNo = t.AxisNo,
                AxisType = t.AxisType
            };
        }
    }

    /// <summary>
    /// Flattens the nested SdoItem into StationNo, Index, SubIndex, DataSize and DataVal. ConvertMT
    /// throws NullReferenceException if m.SDO is null.
    /// </summary>
    public class MotionSdoConverter : IModelConverter<MotionSdo, MotionSdoEntity>
    {
        public MotionSdoEntity ConvertMT(MotionSdo m)
        {
            return new MotionSdoEntity
            {
                Type = m.Type,
                Code = m.Code,
                Name = m.Name,
                Desc = m.Desc,
                Catalog = m.Catalog,
                DevNo = m.DevNo,

                StationNo = m.SDO.StationNo,
                Index = m.SDO.Index,
                SubIndex = m.SDO.SubIndex,
                DataSize = m.SDO.DataSize,
                DataVal = m.SDO.DataVal,
            };
        }

        public MotionSdo ConvertTM(MotionSdoEntity t)
        {
            return new MotionSdo
            {
                Type = t.Type,
                Code = t.Code,
                Name = t.Name,
                Desc = t.Desc,
                Catalog = t.Catalog,
                DevNo = t.DevNo,

                SDO = new MotionSdo.SdoItem
                {
                    StationNo = t.StationNo,
                    Index = t.Index,
                    SubIndex = t.SubIndex,
                    DataSize = t.DataSize,
                    DataVal = t.DataVal,
                }
            };
        }
    }

    /// <summary>
    /// A PDO model carries both a PdoItem and an SdoItem. The entity stores RW and Capacity from
    /// the first and the five SDO fields from the second side by side, which matches
    /// MotionPdoEntity inheriting the SDO columns.
    /// </summary>
    public class MotionPdoConverter : IModelConverter<MotionPdo, MotionPdoEntity>
    {
        /// <summary>
        /// Both m.PDO and m.SDO are dereferenced, so either one being null throws
        /// NullReferenceException. Group is a top-level model field, not part of either item.
        /// </summary>
        public MotionPdoEntity ConvertMT(MotionPdo m)
        {
            return new MotionPdoEntity
            {
                Type = m.Type,
                Code = m.Code,
                Name = m.Name,
                Desc = m.Desc,
                Catalog = m.Catalog,
                DevNo = m.DevNo,
                Group = m.Group,
                RW = m.PDO.RW,
                Capacity = m.PDO.Capacity,

                StationNo = m.SDO.StationNo,
                Index = m.SDO.Index,
                SubIndex = m.SDO.SubIndex,
                DataSize = m.SDO.DataSize,
                DataVal = m.SDO.DataVal,
            };
        }

        /// <summary>
        /// Rebuilds the SDO part with MotionSdo.SdoItem, the same nested type the SDO converter
        /// uses, so both converters share one item shape.
        /// </summary>
        public MotionPdo ConvertTM(MotionPdoEntity t)
        {
            return new MotionPdo
            {
                Type = t.Type,
                Code = t.Code,
                Name = t.Name,
                Desc = t.Desc,
                Catalog = t.Catalog,
                DevNo = t.DevNo,
                Group = t.Group,

                PDO = new MotionPdo.PdoItem
                {
                    RW = t.RW,
                    Capacity = t.Capacity
                },
                SDO = new MotionSdo.SdoItem
                {
                    StationNo = t.StationNo,
                    Index = t.Index,
                    SubIndex = t.SubIndex,
                    DataSize = t.DataSize,
                    DataVal = t.DataVal,
                }
            };
        }
    }
}
