/*
 * Part of a monitor class that can only be built from inside itself; its static constructor runs a
 * setup call and then fills the shared static logger through LogFactory.
 */
using System.Runtime.CompilerServices;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.MsgView;
using BRARAVEL.Api.Config;
using System.ComponentModel.Design;
using BRARAVEL.Api.Common.Monitor;

namespace BRARAVEL.Motion.Control
{
    public partial class MotionDataCollector : BaseMonitor
    {
        /// <summary>
        /// Private, so no code outside the class can create an instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MotionDataCollector() 
        { 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MotionDataCollector Instance()
        {
            return default(MotionDataCollector);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static MotionDataCollector()
        {
            i2L7KPpM5eIsK1Kkq6S.JZbfZbpIeNxQd8TQAgL.wD49xvkqNT();

            // The logger is fetched by a name returned from a helper call on a shifted and XORed
            // constant.
            MotionDataCollector.logger = LogFactory.Get(i2L7KPpM5eIsK1Kkq6S.JZbfZbpIeNxQd8TQAgL.WL697SlSt4(1479270204 << 1 ^ -1336433604));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCollect(object m)
        {
        }
    }
}
