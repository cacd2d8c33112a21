/*
 * Monitor class that sets its static logger once, in the static constructor, before the type's
 * first use.
 */
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Monitor;

namespace BRARAVEL.Motion.Control
{
    public partial class MotionDataCollector : BaseMonitor
    {
        
        static MotionDataCollector()
        {
            logger = LogFactory.Get("MotionDataCollector");
        }
        
        /// <summary>
        /// Private, so no code outside this class can create an instance.
        /// </summary>
        private MotionDataCollector()
        {
            
        }

        public static MotionDataCollector Instance()
        {
            return null;
            
        }

        private void CollectData(object d)
        {
            
        }
    }
}
