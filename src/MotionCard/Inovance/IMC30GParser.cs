using BRARAVEL.Api.Motion;
using BRARAVEL.Api.Motion.Driver;
using BRARAVEL.Api.Motion.Model;
using System.Runtime.CompilerServices;

namespace BRARAVEL.Motion.MotionCard.Inovance
{
    /// <summary>
    /// Parser for IMC30G data. Every cache and parse method is virtual with an empty body, so a
    /// subclass overrides only what it needs.
    /// </summary>
    public class IMC30GParser : IMotionDriverParser
    {
        /// <summary>
        /// Null until set, because nothing here assigns a driver.
        /// </summary>
        public IMotionDriver MotionDriver { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        protected readonly MotionCacher motionCacher;

        /// <summary>
        /// 缓存数字量
        /// </summary>
        /// <param name="motionIO"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CacheDio(MotionIO motionIO) { }

        /// <summary>
        /// 缓存全部数字量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CacheDioAll() { }
        /// <summary>
        /// Private, so the CacheDioDev in IMC60GParser, with its different signature, is a separate
        /// method and not an override.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CacheDioDev(MotionIODev dev, short index, short count) { }

        /// <summary>
        /// 缓存模拟量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CacheADAll() { }

        /// <summary>
        /// 解析Axis状态
        /// </summary>
        /// <param name="motionAxisStatus"></param>
        /// <param name="axisSts"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ParseAxisSts(MotionAxisStatus motionAxisStatus, int axisSts) { }

        /// <summary>
        /// 缓存Axis
        /// </summary>
        /// <param name="motionAxis"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CacheAxis(MotionAxis motionAxis) { }

        /// <summary>
        /// 缓存全部Axis
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CacheAxisAll() { }
    }
}
