/*
 * Holds one part of the partial MotionDataCollector monitor built on BaseMonitor; its static
 * constructor fetches a logger from LogFactory, so Log is set before any member of the type runs.
 */
using BRARAVEL.Api.Common.Cache;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Common.Monitor;
using BRARAVEL.Api.Dtos.ViewModel.BaseData;
using BRARAVEL.Api.Enums;
using BRARAVEL.Api.Interfaces.Devices.Motion;
using BRARAVEL.Api.Models.BaseData;
using BRARAVEL.Api.Models.Temporary;
using BRARAVEL.Motion.Card;
using BRARAVEL.Motion.Model;
using BRARAVEL.Shared;
using System.Runtime.CompilerServices;
using System.Timers;
using BRARAVEL.Api.Common.Time;
using BRARAVEL.Api.Enums.Log;

namespace BRARAVEL.Motion.Control
{
    public partial class MotionDataCollector : BaseMonitor
    {
        /// <summary>
        /// Private, so only code inside the class can create instances.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MotionDataCollector()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MotionDataCollector Instance()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectData(object m)
        {
        }

        /// <summary>
        /// The runtime runs this once, before the first instance or static member use, so Log is
        /// assigned exactly once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static MotionDataCollector()
        {
            Log = LogFactory.Get("UNREADABLE_LOGGER_NAME");
        }
    }
}
