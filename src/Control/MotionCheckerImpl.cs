/*
 * Polls a caller-supplied condition on a background task until it holds, times out or the shared
 * token is cancelled, then runs the matching callback. Fast mode counts time by adding up its
 * sleep intervals, while low mode measures real elapsed time with a stopwatch. The constructor
 * takes the motion cache, driver and parser from shared instances and factories. The condition
 * lists are only stored here; the polling methods take their test as a delegate instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BRARAVEL.Api.Common.Logger;
using BRARAVEL.Api.Motion.Model;
using BRARAVEL.Api.Motion;
using BRARAVEL.Api.Motion.Control;
using BRARAVEL.Api.Motion.Driver;
using System.Threading.Tasks;
using System.Threading;
namespace BRARAVEL.Motion.Control
{
    /// <summary>
    /// IO 및 축 상태를 검사하는 클래스입니다.
    /// </summary>
    public partial class MotionCheckerImpl : IMotionChecker
    {
        private static readonly ILogger Logger = LogFactory.Get(nameof(MotionCheckerImpl));

        /// <summary>모션 캐시</summary>
        private readonly MotionCacher _motionCacher;

        /// <summary>모션 제어 인터페이스</summary>
        private readonly IMotionDriver _motionDriver;

        /// <summary>모션 파서</summary>
        private readonly IMotionDriverParser _driverParser;

        /// <summary>G/L Cnd, A/X Cnd를 리스트로 집계하는 프로퍼티</summary>
        public List<DioCnd> DiCnds { get; set; }

        /// <summary>G/L Cnd, A/X Cnd를 리스트로 집계하는 프로퍼티</summary>
        public List<AxisCnd> AxisCnds { get; set; }

        /// <summary>체크 주기(Fast를 기본으로 하며 설정가능)</summary>
        public int IntervalFast { get; set; } = BRARAVEL.Api.Common.Config.ConfigDefList.MOTION_GENERAL_CHECK_CREQUENCY_S;

        /// <summary>체크 주기(Low)</summary>
        public int IntervalLow { get; set; } = BRARAVEL.Api.Common.Config.ConfigDefList.MOTION_GENERAL_CHECK_CREQUENCY_L;

        /// <summary>Cancelling it ends the polling of both modes.</summary>
        public CancellationTokenSource Cts { get; set; } = new();

        public MotionCheckerImpl()
        {
            this._motionCacher = MotionCacher.Instance;
            
            this._motionDriver = MotionDriverFactory.GetControlDriver();
            
            this._driverParser = MotionDriverFactory.GetDriverParser();
        }

        /// <summary>
        /// Check용 Cnd(Condition)를 설정합니다.
        /// </summary>
        /// <param name="diCnds">diCnds Cnd들을 리스트로 입력합니다.</param>
        /// <param name="axisCnds">axisCnds Cnd들을 리스트로 입력합니다.</param>
        public void SetCnds(List<DioCnd> diCnds = null, List<AxisCnd> axisCnds = null)
        {
            // A null argument leaves the current list untouched, so passing one list updates only
            // that list.
            if (diCnds != null)
                DiCnds = diCnds;
            if (axisCnds != null)
                AxisCnds = axisCnds;
        }

        /// <summary>
        /// Check용 Cnd(Condition)를 설정합니다.
        /// </summary>
        /// <param name="diCnds">diCnds Cnd들을 리스트로 입력합니다.</param>
        public void SetCnds(List<DioCnd> diCnds)
        {
            // A call with a single DioCnd list binds here rather than to the optional-parameter
            // overload, and unlike that overload it assigns even null.
            DiCnds = diCnds;
        }
        /// <summary>
        /// Check용 Cnd(Condition)를 설정합니다.
        /// </summary>
        /// <param name="axisCnds">axisCnds Cnd들을 리스트로 입력합니다.</param>
        public void SetCnds(List<AxisCnd> axisCnds)
        {
            AxisCnds = axisCnds;
        }

        /// <summary>
        ///dioCnd, AxisCnd를 인자로 각각 설정가능
        /// </summary>
        public void SetCnd(DioCnd diCnd = null, AxisCnd axisCnd = null)
        {
            // Each non-null argument replaces the whole list with a one-element list, dropping
            // earlier entries.
            if (diCnd != null)
                DiCnds = new() { diCnd };
            if (axisCnd != null)
                AxisCnds = new() { axisCnd };
        }

        public void CheckStatusFastMode(Func<bool> checkCnd, Action onSuccess = null, Action onTimeout = null, int timeout = 5000)
        {
            Task.Run(() =>
            {
                // Only the sleep intervals are counted, not time spent in checkCnd. For example,
                // timeout 5000 with IntervalFast 100 allows up to 51 checks, because elapsed
                // values 0 through 5000 all pass.
                int elapsed = 0;
                while (elapsed <= timeout && !Cts.IsCancellationRequested)
                {
                    try
                    {
                        // An exception from checkCnd is logged and treated as not yet true, so
                        // polling continues.
                        if (checkCnd())
                        {
                            onSuccess?.Invoke();
                            // The finally block still runs on this return, so one more
                            // IntervalFast sleep passes before the task ends.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // 로그를 남기거나 별도의 타임아웃 처리를 수행합니다.
                        Logger.Error("[CheckerExecption]" + ex.Message);
                    }
                    finally
                    {
                        elapsed += IntervalFast;
                        Thread.Sleep(IntervalFast);
                    }
                }
                // This is reached both on timeout and on cancellation, so onTimeout also fires
                // when Cts is cancelled mid-wait. If the token is cancelled before the task
                // starts, nothing runs.
                onTimeout?.Invoke();
            }, Cts.Token);
        }

        public void CheckStatusLowMode(Func<bool> checkCnd, Action onSuccess = null, Action onTimeout = null, int timeout = 5000)
        {
            Task.Run(() =>
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                // Unlike fast mode, cancellation here exits without calling onTimeout.
                while (!Cts.IsCancellationRequested)
                {
                    if (!stopwatch.IsRunning)
                        stopwatch.Start();
                    try
                    {
                        if (checkCnd())
                        {
                            onSuccess?.Invoke();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("[CheckerExecption]" + ex.Message);
                    }
                    // The timeout is checked after each attempt, so checkCnd runs at least once
                    // even with timeout 0. For example, timeout 5000 with IntervalLow 500 gives
                    // about 11 attempts when checks are instant.
                    if(stopwatch.ElapsedMilliseconds >= timeout)
                    {
                        onTimeout?.Invoke();
                        return;
                    }
                    // Thread.Sleep blocks a thread-pool thread for the whole wait.
                    Thread.Sleep(IntervalLow);
                }
            }, Cts.Token);
        }
    }
}
