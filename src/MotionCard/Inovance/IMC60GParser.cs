using BRARAVEL.Api.Motion.Model;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BRARAVEL.Motion.MotionCard.Inovance
{
    /// <summary>
    /// Overrides only CacheDioAll. The other caching and parsing calls run the base methods.
    /// </summary>
    public class IMC60GParser : IMC30GParser
    {
        /// <summary>
        /// 获取以缓存板卡数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CacheDioAll()
        {
            // Outputs are read packed, 16 a word: word k holds points 16k to 16k+15.
            var devs = motionCacher.LoadCachedIODevs();
            var count = devs.SelectMany(d => d.Ios).Select(io => io.IO.SiteNo / 16 + 1).DefaultIfEmpty(0).Max();
            CacheDioDevList(devs, MotionDriver.GetPackDo(0, (short)count));
            motionCacher.MotionConfigStore.GetMotionIOControllers().SelectMany(c => c.DiConfigurations).ToList().ForEach(CacheDio);
        }

        /// <summary>
        /// Private overloads local to this class. The base CacheDioDev cannot reach them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CacheDioDev(MotionIODev dev, ushort value)
        {
            dev.Ios.ForEach(io => io.Value = (short)((value >> (io.IO.SiteNo % 16)) & 1));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CacheDioDevList(List<MotionIODev> devs, ushort[] values)
        {
            for (var k = 0; k < values.Length; k++)
            {
                foreach (var dev in devs)
                    CacheDioDev(new MotionIODev { DevNo = dev.DevNo, Ios = dev.Ios.FindAll(io => io.IO.SiteNo / 16 == k) }, values[k]);
            }
        }
    }
}
