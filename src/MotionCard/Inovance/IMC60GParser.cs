using BRARAVEL.Api.Motion.Model;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BRARAVEL.Motion.MotionCard.Inovance
{
    /// <summary>
    /// Overrides only CacheDioAll. The other caching and parsing calls run the empty base methods.
    /// </summary>
    public class IMC60GParser : IMC30GParser
    {
        /// <summary>
        /// 获取以缓存板卡数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CacheDioAll() { }

        /// <summary>
        /// Private overloads local to this class. The base CacheDioDev cannot reach them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CacheDioDev(MotionIODev dev, ushort value) { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CacheDioDevList(List<MotionIODev> devs, ushort[] values) { }
    }
}
