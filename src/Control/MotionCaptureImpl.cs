using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Util;
using BRARAVEL.Api.Motion;
using BRARAVEL.Api.Motion.Control;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Motion.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRARAVEL.Motion.Control
{
    /// <summary>
    /// 运动采集实现类
    /// </summary>
    public class MotionCaptureImpl : IMotionCapture
    {
        /// <summary>
        /// One logger is shared by all instances.
        /// </summary>
        private static readonly ILogger logger = LogFactory.Get<MotionCaptureImpl>();

        private readonly MotionCacher cacher;
        private readonly IMotionDriverParser parser;

        private List<MotionAxis> captureAxes;
        private List<MotionIO> captureDos;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MotionCaptureImpl()
        {
            // The cacher is a shared singleton, so the axes and outputs it returns come from the
            // same cache as other users.
            cacher = MotionCacher.Instance;
            parser = MotionDriverFactory.GetDriverParser();
        }

        /// <summary>
        /// 开始采集
        /// </summary>
        /// <param name="axisState"></param>
        /// <param name="doState"></param>
        public void Capture(bool axisState, bool doState)
        {
            //采集轴
            if (axisState)
            {
                // Each flag refreshes only its own snapshot; a call with one flag false keeps the
                // earlier snapshot for that category.
                captureAxes = cacher.CaptureAxes();
                if (!captureAxes.IsEmpty())
                {
                    foreach (var axis in captureAxes)
                    {
                        // The parser fills the position into each cached axis object, so the
                        // snapshot holds the values read at capture time.
                        parser.CapturePosition(axis);
                    }
                }
            }
            //采集DO
            if (doState)
            {
                captureDos = cacher.CaptureIOs();
                if (!captureDos.IsEmpty())
                {
                    foreach (var capDo in captureDos)
                    {
                        parser.CaptureState(capDo);
                    }
                }
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="motionAxes"></param>
        /// <param name="motionIOs"></param>
        public void Load(out List<MotionAxis> motionAxes, out List<MotionIO> motionIOs)
        {
            // Both outputs start as null and stay null for any part that is not loaded.
            motionAxes = null;
            motionIOs = null;

            //获取配置的轴数据
            if (captureAxes != null)
            {
                motionAxes = cacher.LoadCachedAxes();
                if (motionAxes.IsEmpty())
                {
                    // When no axes are configured, this returns before loading outputs, so the
                    // output list also stays null.
                    logger.Warn("Motion've no axis");
                    return;
                }
            }

            //获取配置的DO数据
            if (captureDos != null)
            {
                List<MotionIODev> devs = cacher.LoadCachedIODevs();
                if (devs.IsEmpty())
                {
                    // With no IO devices configured, the output list stays null.
                    logger.Warn("Motion've no iodev");
                }
                else
                {
                    // Outputs from every device are flattened into one list, each read through the
                    // parser's cached state.
                    motionIOs = devs.SelectMany(d=>d.Ios).Select(
                        io=> parser.CaptureStateByCached(io)
                    ).ToList();
                }
            }
        }

        /// <summary>
        /// 检查
        /// </summary>
        /// <param name="diffAxes"></param>
        /// <param name="diffDos"></param>
        /// <returns></returns>
        public bool Check(out List<MotionAxis> diffAxes, out List<MotionIO> diffDos)
        {
            return Check(
                (d, m) =>
                {
                    // Positions count as equal within 0.0001, so 10.00005 and 10.0 match but
                    // 10.0002 and 10.0 do not; axis number, name and alarm must match exactly.
                    return d.AxisNo == m.AxisNo && d.Name == m.Name && Math.Abs(d.CoordinatePos - m.CoordinatePos) < 0.0001 && d.Alarm == m.Alarm;
                },
                (d, m) =>
                {
                    return d.Id == m.Id && d.Name == m.Name && d.Value == m.Value;
                },
                out diffAxes,
                out diffDos
            );
        }

        /// <summary>
        /// 检查
        /// </summary>
        /// <param name="axisSameCmp"></param>
        /// <param name="ioSameCmp"></param>
        /// <param name="motionAxes"></param>
        /// <param name="motionIOs"></param>
        /// <returns></returns>
        public bool Check(Func<MotionAxis, MotionAxis, bool> axisSameCmp, Func<MotionIO, MotionIO, bool> ioSameCmp, out List<MotionAxis> motionAxes, out List<MotionIO> motionIOs)
        {
            // Only the configured side of each mismatched pair is returned; the captured partner,
            // possibly null, is dropped.
            var match = Check(axisSameCmp, ioSameCmp, out List<(MotionAxis Axis, MotionAxis Mat)> axes, out List<(MotionIO Io, MotionIO Mat)> ios);
            motionAxes = axes.Select(x => x.Axis).ToList();
            motionIOs = ios.Select(x=>x.Io).ToList();
            return match;
        }

        /// <summary>
        /// 检查
        /// </summary>
        /// <param name="axisSameCmp"></param>
        /// <param name="ioSameCmp"></param>
        /// <param name="mismatchAxes"></param>
        /// <param name="mismatchIOs"></param>
        /// <returns></returns>
        public bool Check(Func<MotionAxis, MotionAxis, bool> axisSameCmp, Func<MotionIO, MotionIO, bool> ioSameCmp, out List<(MotionAxis, MotionAxis)> mismatchAxes, out List<(MotionIO, MotionIO)> mismatchIOs)
        {
            return CompareWithCapture(axisSameCmp, ioSameCmp, out mismatchAxes, out mismatchIOs);
        }

        private bool CompareWithCapture(Func<MotionAxis, MotionAxis, bool> axisSameCmp, Func<MotionIO, MotionIO, bool> ioSameCmp, out List<(MotionAxis, MotionAxis)> mismatchAxes, out List<(MotionIO, MotionIO)> mismatchIOs)
        {
            // Both result lists are created up front, so callers always get non-null lists, even
            // when nothing is compared.
            mismatchAxes = new List<(MotionAxis, MotionAxis)>();
            mismatchIOs = new List<(MotionIO, MotionIO)>();

            //加载配置
            Load(out List<MotionAxis> sAxes, out List<MotionIO> sIos);

            //轴比较
            if (sAxes.IsEmpty() && captureAxes.IsEmpty())
            {
                logger.Warn("No axis config and capture");
            }
            else if (sAxes != null)
            {
                foreach (var axis in sAxes)
                {
                    // Captured axes are paired with configured ones by AxisNo; an axis with no
                    // captured partner is reported with a null second item.
                    var captured = captureAxes?.FirstOrDefault(c => c.AxisNo == axis.AxisNo);
                    if (captured == null || !axisSameCmp(axis, captured))
                    {
                        mismatchAxes.Add((axis, captured));
                    }
                }
            }

            //DO比较
            if (sIos.IsEmpty() && captureDos.IsEmpty())
            {
                logger.Warn("No io config and capture");
            }
            else if (sIos != null)
            {
                foreach (var io in sIos)
                {
                    // Outputs are paired by Id, with a null partner when no captured output has
                    // that Id.
                    var captured = captureDos?.FirstOrDefault(c => c.Id == io.Id);
                    if (captured == null || !ioSameCmp(io, captured))
                    {
                        mismatchIOs.Add((io, captured));
                    }
                }
            }
            // Only configured entries are walked, so captured axes or outputs missing from the
            // configuration are never reported; true means no mismatch on either side.
            return mismatchAxes.Count == 0 && mismatchIOs.Count == 0;
        }
    }
}
