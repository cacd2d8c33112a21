/*
 * Drives motion axes and digital and analog IO through a driver from MotionDriverFactory, looking
 * up axes in MachineCacher, points and speeds in RecipeCacher and homing recovery settings in
 * MotionCacher. Most public calls resolve a code to an axis or recipe point, build move parameters
 * from a recipe speed and send them to the driver. When asked to wait, they then block in a 10 ms
 * polling loop until the driver reports done, the task token is cancelled or a time limit runs
 * out. Time limits and the pause between axes are instance fields that Set can change at any time.
 * Homing adds a recovery path that runs reverse or 2FIX homes when a home exceeds its limit,
 * guarded per axis so that recovery does not recover itself again.
 */
namespace BRARAVEL.Motion.Control
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using BRARAVEL.Api.Common.Logger;
    using BRARAVEL.Api.Common.Tasks;
    using BRARAVEL.Api.Machine;
    using BRARAVEL.Api.Motion;
    using BRARAVEL.Api.Motion.Control;
    using BRARAVEL.Api.Motion.Driver;
    using BRARAVEL.Api.Motion.Model;
    using BRARAVEL.Api.Recipe;
    using BRARAVEL.Api.Recipe.Model;

    /// <summary>
    /// 运动控制具体实现
    /// </summary>
    public class MotionControlImpl : IMotionControl
    {
        /// <summary>
        /// Creates the shared logger once for the type, before any instance exists, so the static
        /// field is ready for every instance's error and IO logging.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static MotionControlImpl()
        {
            logger_ = LogFactory.Get(nameof(MotionControlImpl));
        }

        #region setting

        private static readonly ILogger logger_;

        /// <summary>
        /// GetAxis and the enable-all and disable-all calls read its TuningAxises; the AD lookups
        /// read its TuningADValues.
        /// </summary>
        private readonly MachineCacher machineCacher_;
        /// <summary>
        /// Looked up by code for recipe points and recipe speeds.
        /// </summary>
        private readonly RecipeCacher recipeCacher_;
        /// <summary>
        /// Supplies the per-axis reverse-home and GetAxisHomeParam2FIX settings read during homing,
        /// and receives the encoder values written by HomeReverse.
        /// </summary>
        private readonly MotionCacher motionCacher_;
        private readonly TaskTokenManager taskTokenManager_;
        /// <summary>
        /// Receives every axis command (enable, home, move, stop, resume, state reads); IO goes
        /// through driverParser_ instead.
        /// </summary>
        private readonly IMotionDriver controlDriver_;

        /// <summary>
        /// Handles output writes, input and output reads and AD reads, and makes the final
        /// adjustment of move parameters in GetAxisMoveParam.
        /// </summary>
        private readonly IMotionDriverParser driverParser_;

        /// <summary>
        /// Pause in milliseconds between per-axis enable and disable calls, and also the pulse
        /// width used by PushIO; with the default 100, enabling 4 axes through EnableAllAxises
        /// takes about 400 ms.
        /// </summary>
        private int axisInterval = 100;

        /// <summary>
        /// Wait limit in milliseconds for moves that wait, and also the basis of the fixed pause at
        /// the end of DoMove: 10000 gives a 1000 ms pause.
        /// </summary>
        private int timeoutMove = 10000;

        /// <summary>
        /// Default home wait in milliseconds, used whenever a home call passes a timeout of 0 or
        /// less.
        /// </summary>
        private int TimeoutHome = 5000;

        /// <summary>
        /// Wait limit for Stop when it waits and for AnalysisAxis when it waits.
        /// </summary>
        private int TimeoutWait = 10000;

        /// <summary>
        /// Cancellation source for all waits; a null token means that waits are never cancelled,
        /// see CheckTokenCancelled.
        /// </summary>
        private TaskToken taskToken;

        /// <summary>
        /// Axes whose home recovery is running: a timeout in the recovery's own homes is not
        /// recovered again.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> homeRecovering_ = new();

        /// <summary>
        /// Takes every collaborator from singletons and the driver factory; only the task token
        /// comes from the caller, and it may be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MotionControlImpl(TaskToken taskToken)
        {
            machineCacher_ = MachineCacher.Instance;
            recipeCacher_ = RecipeCacher.Instance;
            motionCacher_ = MotionCacher.Instance;
            driverParser_ = MotionDriverFactory.GetDriverParser();
            controlDriver_ = MotionDriverFactory.GetControlDriver();
            taskTokenManager_ = TaskTokenManager.Instance;
            this.taskToken = taskToken;
        }
        #endregion

        #region inherit

        #region Control

        /// <summary>
        /// Exposes the same driver instance used inside this class, so commands sent through it
        /// bypass the waits and the parameter building here.
        /// </summary>
        public IMotionDriver MotionControl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => controlDriver_;
        }

        /// <summary>
        /// Updates two of the four settings; callers that wait use the new timeoutMove from their
        /// next call on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Set(int axisInterval, int timeoutMove)
        {
            this.axisInterval = axisInterval;
            this.timeoutMove = timeoutMove;
        }

        /// <summary>
        /// Keys are matched exactly and case-sensitively; an unknown key is ignored without any
        /// error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Set(string key, int value)
        {
            switch (key)
            {
                case "AxisInterval":
                    axisInterval = value;
                    break;
                case "TimeoutHome":
                    TimeoutHome = value;
                    break;
                case "TimeoutWait":
                    TimeoutWait = value;
                    break;
                case "TimeoutMove":
                    timeoutMove = value;
                    break;
            }
        }

        /// <summary>
        /// Uses the same keys as Set; an unknown key yields 0, which cannot be told apart from a
        /// setting that was set to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Get(string key)
        {
            switch (key)
            {
                case "AxisInterval":
                    return axisInterval;
                case "TimeoutHome":
                    return TimeoutHome;
                case "TimeoutWait":
                    return TimeoutWait;
                case "TimeoutMove":
                    return timeoutMove;
            }

            return 0;
        }

        /// <summary>
        /// Returns the driver's health check result directly and updates no state here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsCardConnected()
        {
            return controlDriver_.CheckHealth();
        }
        #endregion

        #region Axis

        /// <summary>
        /// Looks up the axis and sends one enable command, with no pause afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnableAxis(string axisCode, bool clearError = true)
        {
            var m = GetAxis(axisCode);
            controlDriver_.Enable(m, true); // 目前所有电机统一上使能
        }

        /// <summary>
        /// Enables axes in list order; the axisInterval pause after each axis happens only when
        /// clearError is true, so with false all enable commands go out back to back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnableAxises(List<string> axisCodes, bool clearError = true)
        {
            foreach (var axisCode in axisCodes)
            {
                var m = GetAxis(axisCode);
                controlDriver_.Enable(m, true); // 目前所有电机统一上使能
                if (clearError) Thread.Sleep(axisInterval);
            }
        }

        /// <summary>
        /// Enables every axis in TuningAxises, pausing axisInterval after each one, including the
        /// last.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnableAllAxises()
        {
            var m = machineCacher_.TuningAxises;
            foreach (var motionAxis in m)
            {
                controlDriver_.Enable(motionAxis, true); // 目前所有电机统一上使能
                Thread.Sleep(axisInterval);
            }
        }

        /// <summary>
        /// Sends a single disable command with no pause, unlike the list forms.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DisableAxis(string axisCode)
        {
            var m = GetAxis(axisCode);
            controlDriver_.Enable(m, false);
        }

        /// <summary>
        /// Disables in list order, with the axisInterval pause after every axis regardless of any
        /// flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DisableAxises(List<string> axisCodes)
        {
            foreach (var axisCode in axisCodes)
            {
                var m = GetAxis(axisCode);
                controlDriver_.Enable(m, false);
                Thread.Sleep(axisInterval);
            }
        }

        /// <summary>
        /// Works like EnableAllAxises over the same axis list, with the same pause after each axis.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DisableAllAxises()
        {
            var m = machineCacher_.TuningAxises;
            foreach (var motionAxis in m)
            {
                controlDriver_.Enable(motionAxis, false);
                Thread.Sleep(axisInterval);
            }
        }

        /// <summary>
        /// Resolves an axis code by linear search, and the first match wins when codes repeat; an
        /// unknown code yields null, which HomeAxis, MotionAxisMove and WaitAxis treat as nothing
        /// to do and CheckDone treats as already done.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MotionAxis GetAxis(string axisCode)
        {
            var m = machineCacher_.TuningAxises;
            return m.FirstOrDefault(o => o.Code == axisCode);
        }
        #endregion

        #region Action

        /// <summary>
        /// 轴回零并等待
        /// </summary>
        /// <param name="axis">轴信息</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="beforeHome">回零前执行</param>
        /// <param name="safeCnd">安全条件</param>
        /// <param name="onTimeout">超时回调</param>
        /// <param name="timeout">超时时间</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HomeAxis(MotionAxis axis, bool waiting = true, Delegate beforeHome = null, Func<bool> safeCnd = null, Action onTimeout = null, int timeout = 0)
        {
            // A missing axis is skipped silently, so Home with an unknown code neither sends a
            // command nor waits.
            if (axis == null) return;
            // A Func<bool> guard can veto the home: when it returns false, the driver is never
            // told to home and nothing waits; an Action runs unconditionally before homing.
            if (beforeHome is Func<bool> check)
            {
                if (!check()) return;
            }
            else if (beforeHome is Action action) action();

            // The home watch restarts right after the home command, so IsHoming measures elapsed
            // time from this point; a call with waiting false still restarts it.
            controlDriver_.Home(axis);
            axis.WatchHome.Restart();
            if (!waiting) return;

            // A timeout of 0 or less falls back to TimeoutHome, so 0 becomes 5000 ms with the
            // defaults; the loop polls every 10 ms until IsHoming returns false.
            var limit = timeout > 0 ? timeout : TimeoutHome;
            while (IsHoming(axis, limit, safeCnd, onTimeout)) Thread.Sleep(10);
        }

        /// <summary>
        /// Plain home with no pre-home step and no repeat; all waiting and timeout recovery happen
        /// in HomeAxis and IsHoming.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Home(
            string axisCode,
            bool waiting = true,
            Func<bool> safeCnd = null, Action onTimeout = null, int timeout = 0)
        {
            var m = GetAxis(axisCode);
            HomeAxis(m, waiting, null, safeCnd, onTimeout, timeout);
        }

        /// <summary>
        /// Homes with an optional nudge off the positive limit before each attempt, and repeats the
        /// attempt as the axis's GetAxisHomeParam2FIX settings allow.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HomeFast(
            string axisCode, string speedCode,
            bool stateCheck,
            bool waiting = true,
            Func<bool> safeCnd = null, Action onTimeout = null, int timeout = 0)
        {
            var m = GetAxis(axisCode);
            // An unknown axis returns before any setting is read.
            if (m == null) return;
            // 此处稍微走一下，主要为了防止回零前两个伺服限位传感器异常情况（有时候猴跳），因为走一下后会清掉报警状态
            Action beforeHome = () =>
            {
                // The nudge is a waiting relative move of distance 200 at speedCode, limited by
                // timeoutMove, and it happens only when stateCheck is set and the driver reports
                // the positive limit for this axis.
                if (stateCheck && controlDriver_.IsPositiveLimit(m)) MoveRel(axisCode, speedCode, 200, true);
            };
            // Without 2FIX settings the axis is homed exactly once; with them, MaxRepeat bounds
            // the attempts, and a MaxRepeat of 0 or less means that no home is sent at all.
            int maxRepeat;
            var immediate = false;
            var par2FIX = motionCacher_.GetAxisHomeParam2FIX(m.Code);
            if (par2FIX != null)
            {
                maxRepeat = par2FIX.MaxRepeat;
                immediate = par2FIX.Immediate;
            }
            else maxRepeat = 1;

            for (int i = 0; i < maxRepeat; i++)
            {
                HomeAxis(m, waiting, beforeHome, safeCnd, onTimeout, timeout);
                // Repeats continue only when Immediate is set and the settings' Code differs from
                // this axis. For example, MaxRepeat 3, Immediate true and a Code naming another
                // axis give three homes of this axis, while Immediate false or a matching Code
                // stops after the first home.
                if (!immediate) break;
                if (par2FIX.Code == m.Code) break;

                // This 100 ms pause follows every attempt that did not break, including the last
                // one before MaxRepeat ends the loop.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// 回零过程检查，返回true表示继续等待
        /// </summary>
        /// <param name="axis">轴信息</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="safeCnd">安全条件</param>
        /// <param name="onTimeout">超时回调</param>
        /// <param name="onWaiting">等待回调</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsHoming(MotionAxis axis, int timeout, Func<bool> safeCnd = null, Action onTimeout = null, Action onWaiting = null)
        {
            // Completion or cancellation ends the wait and stops the home watch, so its elapsed
            // value stays at the moment the wait ended.
            if (CheckDone(axis.Code) || CheckTokenCancelled())
            {
                axis.WatchHome.Stop();
                return false;
            }

            // A failing safety condition ends the wait at once, but it leaves the watch running
            // and sends no stop to the axis.
            if (safeCnd != null && !safeCnd()) return false;

            // Elapsed time is read once per poll, and the comparison is strict: with a 5000 ms
            // limit, a poll at 5001 ms triggers the timeout handling and one at exactly 5000 does
            // not.
            var elapsed = axis.WatchHome.ElapsedMilliseconds;
            // When the home time limit is exceeded, recovery runs in a fixed order: the timeout
            // callback first, then the reverse-home recovery if it is switched on, otherwise the
            // second-axis recovery if it is switched on, and waiting ends after it. Only when
            // neither is switched on, or the axis is already recovering, is the timeout logged.
            if (elapsed > timeout)
            {
                // The caller's timeout callback runs before any recovery, and it also runs when
                // recovery is skipped because this axis is already recovering.
                onTimeout?.Invoke();
                var axisHomeParamReverse = motionCacher_.GetAxisHomeParamReverse(axis.Code);
                // TryAdd checks and marks the axis in one step, so a nested timeout on the same
                // axis during its own recovery fails here, fails again at the 2FIX branch and only
                // logs.
                if (axisHomeParamReverse?.Switch == true && homeRecovering_.TryAdd(axis.Code, true))
                {
                    try
                    {
                        // Each HomeReverse waits up to TimeoutHome for its own completion; the
                        // sleep follows every reverse step when there is more than one repeat or a
                        // delay is set, so MaxRepeat 2 with DelayAfter 300 adds 600 ms.
                        var maxRepeat = axisHomeParamReverse.MaxRepeat;
                        for (var i = 0; i < maxRepeat; i++)
                        {
                            HomeReverse(axisHomeParamReverse.Code, axisHomeParamReverse.HomeMode, axisHomeParamReverse.MaxPos);
                            if (maxRepeat > 1 || axisHomeParamReverse.DelayAfter > 0) Thread.Sleep(axisHomeParamReverse.DelayAfter);
                        }

                        // After the reverse steps, a fresh fast home is issued, which also waits
                        // until the axis is done, the task is cancelled or it times out.
                        HomeFast(axis.Code, axisHomeParamReverse.SpeedCode, false);
                    }
                    finally { homeRecovering_.TryRemove(axis.Code, out _); }
                    // Returning false ends the original wait loop once recovery is over, whatever
                    // the outcome of the recovery homes; the finally block has already cleared the
                    // mark, so a later home can recover again.
                    return false;
                }

                // 2FIX recovery is considered only when reverse recovery is switched off or could
                // not start for this axis.
                var param2FIX = motionCacher_.GetAxisHomeParam2FIX(axis.Code);
                if (param2FIX?.Switch == true && homeRecovering_.TryAdd(axis.Code, true))
                {
                    try
                    {
                        // MaxRepeat here counts homes of the configured axis, which may differ
                        // from the axis that timed out; a MaxRepeat of 0 goes straight to the
                        // final fast home.
                        var maxRepeat = param2FIX.MaxRepeat;
                        for (var i = 0; i < maxRepeat; i++)
                        {
                            // Each Home here waits with the default TimeoutHome, and it can itself
                            // reach this recovery code for another axis.
                            Home(param2FIX.Code);
                            if (maxRepeat > 1 || param2FIX.DelayAfter > 0) Thread.Sleep(param2FIX.DelayAfter);
                        }

                        // The final fast home passes stateCheck false, so no limit nudge precedes
                        // it, and it may repeat again under the same 2FIX settings.
                        HomeFast(axis.Code, param2FIX.SpeedCode, false);
                    }
                    finally { homeRecovering_.TryRemove(axis.Code, out _); }
                    return false;
                }

                // Seconds are floored for the log, so 5230 ms is logged as 5s.
                var seconds = Math.Floor(elapsed / 1E3);
                logger_.Error($"{axis.Desc}({axis.Code}) home timeout {seconds}s");
                return false;
            }

            // onWaiting runs once per poll while the home is still running; HomeAxis passes none.
            onWaiting?.Invoke();
            return true;
        }

        /// <summary>
        /// Stores the two fixed encoder values, the home mode and the maximum position for this
        /// axis in the motion cache, then homes it, so axisCode must name an existing axis because
        /// its Code is read without a check. HomeReverse neither restarts the home watch nor goes
        /// through IsHoming, so a timeout here ends only in the optional callback and starts no
        /// recovery.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HomeReverse(string axisCode, short homeMode, double maxPos,
            bool waiting = true,
            Func<bool> safeCnd = null, Action onTimeout = null, int timeout = 0)
        {
            var m = GetAxis(axisCode);
            var encoderStart = 160;
            var encoderEnd = 160;
            motionCacher_.SetAxisEncoderPosition(m.Code, encoderStart, encoderEnd, homeMode, maxPos);
            controlDriver_.Home(m);
            if (waiting)
            {
                // A timeout of 0 or less uses TimeoutHome.
                WaitAxis(m, timeout > 0 ? timeout : TimeoutHome, onTimeout: onTimeout);
            }
        }
        #endregion

        #region Pose

        /// <summary>
        /// 检查点位的所有相关轴的到位情况
        /// </summary>
        /// <param name="pointCode">点位code</param>
        /// <param name="index">轴状态索引</param>
        /// <param name="negativeOffset"></param>
        /// <param name="positiveOffset"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckNear(string pointCode, short index = -1, double negativeOffset = 0.1, double positiveOffset = 0.1)
        {
            // An unknown point counts as not near; a point with no positions for the index counts
            // as near, since no position can fail.
            var recipePoint = GetRecipePoint(pointCode);
            if (recipePoint == null) return false;
            foreach (var position in recipePoint.GetPositions(index))
            {
                if (!CheckPoseNear(position, negativeOffset, positiveOffset)) return false;
            }

            return true;
        }

        /// <summary>
        /// The tolerance is asymmetric around the target. With target 50 and both offsets at 0.1, a
        /// position of 50.08 gives diff 0.08 and passes, while 49.85 gives -0.15 and fails. An
        /// unknown axis or a position without a value counts as in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckPoseNear(RecipePointPosition position, double negativeOffset = 0.1, double positiveOffset = 0.1)
        {
            var axis = GetAxis(position.MotionCode);
            if (axis == null || !position.Value.HasValue) return true;
            var diff = axis.CoordinatePos - position.Value.Value;
            return diff >= -negativeOffset && diff <= positiveOffset;
        }

        /// <summary>
        /// 已经设置Code索引的点位
        /// </summary>
        /// <param name="pointCode">点位Code</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RecipePoint GetRecipePoint(string pointCode) => recipeCacher_.GetPointByCode(pointCode);

        /// <summary>
        /// 已经设置Code索引的速度
        /// </summary>
        /// <param name="speedCode">速度Code</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RecipeSpeed GetRecipeSpeed(string speedCode) => string.IsNullOrEmpty(speedCode) ? null : recipeCacher_.GetSpeedByCode(speedCode);

        #endregion

        #region Move

        /// <summary>
        /// 绝对，圆形调试
        /// </summary>
        /// <param name="pointCode">点位编码</param>
        /// <param name="speedRadio">速度比例</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveRound(string pointCode, double speedRadio, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // The point must exist, because its items are read directly. Each axis gets only the
            // speed ratio and no recipe speed, and its distance is the target minus the current
            // coordinate, so a target of 120 from 100 moves +20.
            var point = GetRecipePoint(pointCode);
            foreach (var item in point.PositionItems.Where(o => o.Value.HasValue))
            {
                var axis = GetAxis(item.Key);
                if (axis == null) continue;
                MotionAxisMove(axis, GetAxisMoveParam(default(RecipeSpeed), axis, speedRadio), item.Value.Value - axis.CoordinatePos);
            }

            // Unlike DoMove, there is no fixed pause before waiting, so the first done check can
            // come right after the commands are sent.
            if (waiting) WaitPoint(point, timeoutMove, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="pointCode">点位编码</param>
        /// <param name="speedCode">速度编码</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePoint(string pointCode, string speedCode = null, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // DoMove commands every valued axis and pauses for timeoutMove/10 before WaitPoint
            // starts checking for completion.
            var point = GetRecipePoint(pointCode);
            DoMove(point, speedCode);
            if (waiting) WaitPoint(point, timeoutMove, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="recipePoint">点位信息</param>
        /// <param name="speedCode">速度编码</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePoint(RecipePoint recipePoint, string speedCode, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // Same flow as the code-based overload, starting from a point that is already
            // resolved.
            DoMove(recipePoint, speedCode);
            if (waiting) WaitPoint(recipePoint, timeoutMove, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="recipePoint">点位信息</param>
        /// <param name="recipeSpeed">速度信息</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePoint(RecipePoint recipePoint, RecipeSpeed recipeSpeed, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // A null speed code makes DoMove use recipeSpeed as given, and a null recipeSpeed
            // reaches GetAxisMoveParam as null.
            DoMove(recipePoint, null, recipeSpeed);
            if (waiting) WaitPoint(recipePoint, timeoutMove, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="pointCode">点位编码</param>
        /// <param name="posFixsets">额外偏移</param>
        /// <param name="speedCode">速度编码</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePointFix(string pointCode, double[] posFixsets, string speedCode = null, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // Resolves the point once and delegates, keeping the order of the offsets.
            var point = GetRecipePoint(pointCode);
            MovePointFix(point, posFixsets, speedCode, waiting, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="recipePoint">点位信息</param>
        /// <param name="posFixsets">额外偏移</param>
        /// <param name="speedCode">速度编码</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePointFix(RecipePoint recipePoint, double[] posFixsets, string speedCode = null, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // A null or empty speed code resolves to no recipe speed without a lookup.
            MovePointFix(recipePoint, posFixsets, GetRecipeSpeed(speedCode), waiting, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="recipePoint">点位信息</param>
        /// <param name="posFixsets">额外偏移</param>
        /// <param name="recipeSpeed">速度信息</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePointFix(RecipePoint recipePoint, double[] posFixsets, RecipeSpeed recipeSpeed = null, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // The offset index advances for every position with a value, even when its axis is
            // unknown, so posFixsets lines up with the valued positions in order: offsets [0.5]
            // over two valued positions shift the first by 0.5 and leave the second unchanged.
            var index = 0;
            foreach (var item in recipePoint.PositionItems.Where(o => o.Value.HasValue))
            {
                var axis = GetAxis(item.Key);
                var fix = posFixsets != null && index < posFixsets.Length ? posFixsets[index] : 0;
                index++;
                if (axis == null) continue;
                // The distance is relative: target plus offset minus the current coordinate, for
                // example 30 + 0.5 - 28 = 2.5.
                MotionAxisMove(axis, GetAxisMoveParam(recipeSpeed, axis), item.Value.Value + fix - axis.CoordinatePos);
            }

            // No fixed pause precedes this wait, unlike in DoMove.
            if (waiting) WaitPoint(recipePoint, timeoutMove, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="pointCode">点位编码</param>
        /// <param name="axisCode">针对单一轴运动</param>
        /// <param name="speedCode">速度编码</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePointOne(string pointCode, string axisCode, string speedCode, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // Single-axis move with no offset; the point is resolved by code first.
            var point = GetRecipePoint(pointCode);
            MovePointOne(point, axisCode, speedCode, waiting, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="recipePoint">点位信息</param>
        /// <param name="axisCode">针对单一轴运动</param>
        /// <param name="speedCode">速度编码</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePointOne(RecipePoint recipePoint, string axisCode, string speedCode, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            MovePointOneFix(recipePoint, 0, axisCode, GetRecipeSpeed(speedCode), waiting, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="recipePoint">点位信息</param>
        /// <param name="axisCode">针对单一轴运动</param>
        /// <param name="recipeSpeed">速度信息</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePointOne(RecipePoint recipePoint, string axisCode, RecipeSpeed recipeSpeed = null, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            MovePointOneFix(recipePoint, 0, axisCode, recipeSpeed, waiting, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="pointCode">点位编码</param>
        /// <param name="posFixset">额外偏移</param>
        /// <param name="axisCode">针对单一轴运动</param>
        /// <param name="speedCode">速度编码</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePointOneFix(string pointCode, double posFixset, string axisCode, string speedCode, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            var point = GetRecipePoint(pointCode);
            MovePointOneFix(point, posFixset, axisCode, speedCode, waiting, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="recipePoint">点位信息</param>
        /// <param name="posFixset">额外偏移</param>
        /// <param name="axisCode">针对单一轴运动</param>
        /// <param name="speedCode">速度编码</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePointOneFix(RecipePoint recipePoint, double posFixset, string axisCode, string speedCode, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            MovePointOneFix(recipePoint, posFixset, axisCode, GetRecipeSpeed(speedCode), waiting, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 绝对，普通移动
        /// </summary>
        /// <param name="recipePoint">点位信息</param>
        /// <param name="posFixset">额外偏移</param>
        /// <param name="axisCode">针对单一轴运动</param>
        /// <param name="recipeSpeed">速度信息</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePointOneFix(RecipePoint recipePoint, double posFixset, string axisCode, RecipeSpeed recipeSpeed = null, bool waiting = true, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // A point without an entry for axisCode yields a default pair whose value is empty, so
            // nothing moves, but the wait below still runs.
            var axis = GetAxis(axisCode);
            var target = recipePoint.PositionItems.FirstOrDefault(o => o.Key == axisCode).Value;
            if (axis != null && target.HasValue)
            {
                MotionAxisMove(axis, GetAxisMoveParam(recipeSpeed, axis), target.Value + posFixset - axis.CoordinatePos);
            }

            // The wait covers every valued axis of the point, not only axisCode, so other axes
            // still moving from earlier commands also delay the return.
            if (waiting) WaitPoint(recipePoint, timeoutMove, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 组合移动，可离散，可同步
        /// </summary>
        /// <param name="recipePoints">点位信息</param>
        /// <param name="recipeSpeed">速度信息</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="sync">是否同步</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePoints(List<RecipePoint> recipePoints, RecipeSpeed recipeSpeed, bool waiting = true, bool pausePoint = true, double inRange = -1, bool sync = false, Action onTimeout = null)
        {
            // All points are commanded first, each followed by DoMove's timeoutMove/10 pause, and
            // are then waited on in list order; with 3 points and the default timeoutMove, the
            // commands alone take about 3 s.
            foreach (var m in recipePoints) DoMove(m, null, recipeSpeed);
            if (waiting) foreach (var m in recipePoints) WaitPoint(m, timeoutMove, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 组合移动，可离散，可同步
        /// </summary>
        /// <param name="pointCodes">点位编码</param>
        /// <param name="speedCode">速度编码</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="sync">是否同步</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MovePoints(string[] pointCodes, string speedCode = null, bool waiting = true, bool pausePoint = true, double inRange = -1, bool sync = false, Action onTimeout = null)
        {
            // Each code is resolved up front, and the speed code is looked up once and shared by
            // all points.
            var recipePoints = pointCodes.Select(GetRecipePoint).ToList();
            MovePoints(recipePoints, GetRecipeSpeed(speedCode), waiting, pausePoint, inRange, sync, onTimeout);
        }

        /// <summary>
        /// 运动基础方法
        /// </summary>
        /// <param name="recipePoint">点位信息</param>
        /// <param name="speedCode">速度编码</param>
        /// <param name="recipeSpeed">速度信息</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoMove(RecipePoint recipePoint, string speedCode = null, RecipeSpeed recipeSpeed = null)
        {
            // An explicit RecipeSpeed wins over speedCode; with neither, GetAxisMoveParam receives
            // a null speed.
            var speed = recipeSpeed ?? GetRecipeSpeed(speedCode);
            foreach (var item in recipePoint.PositionItems.Where(o => o.Value.HasValue))
            {
                var axis = GetAxis(item.Key);
                if (axis == null) continue;
                MotionAxisMove(axis, GetAxisMoveParam(speed, axis), item.Value.Value - axis.CoordinatePos);
            }

            // The pause scales with timeoutMove: 10000 ms gives 1000 ms and 0 gives no pause.
            Thread.Sleep(timeoutMove / 10); // 防止位置还没到等状态
        }

        /// <summary>
        /// Returns the point's Horiz value unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double GetPointBestSpeed(RecipePoint point)
        {
            return point.Horiz;
        }

        /// <summary>
        /// The order is fixed as X, Y, Z, R, RZ1, RZ2, and any offset array built for it must use
        /// the same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double[] GetPointCoordinates(RecipePoint point)
        {
            return new[]
            {
                point.X,
                point.Y,
                point.Z,
                point.R,
                point.RZ1,
                point.RZ2
            };
        }

        /// <summary>
        /// Puts the negated offset in the Z slot of the six-slot order used by GetPointCoordinates,
        /// so 2 gives 0, 0, -2, 0, 0, 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double[] GetZFixsets(double posFixset)
        {
            return new[]
            {
                0,
                0,
                -posFixset,
                0,
                0,
                0
            };
        }
        #endregion

        #region Wait

        /// <summary>
        /// An unknown axis code ends the wait immediately.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WaitAxis(string axisCode, int timeout, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            var motionAxis = GetAxis(axisCode);
            WaitAxis(motionAxis, timeout, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// Waits on the driver's done flag for this axis through WaitCnd; a timeout of 0 or less
        /// waits until the axis is done or the task is cancelled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WaitAxis(MotionAxis motionAxis, int timeout, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            if (motionAxis == null) return;
            WaitCnd(() => CheckDone(motionAxis.Code), onTimeout, timeout);
        }

        /// <summary>
        /// Axes are waited on one after another, each with the full timeout, so three axes at 10000
        /// ms can block for up to about 30 s in total.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WaitGroup(List<string> axisCodes, int timeout = 10000)
        {
            foreach (var axisCode in axisCodes)
            {
                WaitAxis(axisCode, timeout);
            }
        }

        /// <summary>
        /// 等待点位运动到位
        /// </summary>
        /// <param name="pointCode">点位编码</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WaitPoint(string pointCode, int timeout, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // Resolves the point by code and waits on each of its valued axes.
            var recipePoint = GetRecipePoint(pointCode);
            WaitPoint(recipePoint, timeout, pausePoint, inRange, onTimeout);
        }

        /// <summary>
        /// 等待点位运动到位
        /// </summary>
        /// <param name="recipePoint">点位信息</param>
        /// <param name="timeout">超时时间</param>
        /// <param name="pausePoint">暂停检查</param>
        /// <param name="inRange">误差</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WaitPoint(RecipePoint recipePoint, int timeout, bool pausePoint = true, double inRange = -1, Action onTimeout = null)
        {
            // Each valued axis gets its own full timeout and may fire onTimeout separately, so one
            // point can invoke the callback once for each late axis.
            foreach (var axisCode in recipePoint.PositionItems.Where(o => o.Value.HasValue).Select(o => o.Key))
            {
                WaitAxis(axisCode, timeout, pausePoint, inRange, onTimeout);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WaitCnd(Func<bool> cndDone, Action onTimeout, int timeout)
        {
            // Environment.TickCount counts milliseconds; the elapsed difference is compared only
            // when timeout is positive, so 0 or a negative value never times out.
            var start = Environment.TickCount;
            while (true)
            {
                // Done is tested before cancellation and timeout, so a condition that turns true
                // on the last poll wins over the timeout.
                if (cndDone()) break;
                if (CheckTokenCancelled()) break;
                if (timeout > 0 && Environment.TickCount - start > timeout)
                {
                    // The callback runs once, and waiting then ends without any stop being sent.
                    onTimeout?.Invoke();
                    break;
                }

                Thread.Sleep(10);
            }
        }
        #endregion

        #region Base
        #region Move

        /// <summary>
        /// Starts a continuous move in the given direction; the axis must exist, because its move
        /// watch restarts without a check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveKeep(string axisCode, string speedCode, ushort direction)
        {
            var m = GetAxis(axisCode);
            var moveParam = GetAxisMoveParam(speedCode, m);
            controlDriver_.MoveKeep(m, direction, moveParam);
            m.WatchMove.Restart(); // 启动移动计时器
        }

        /// <summary>
        /// distance goes to the driver unchanged, relative to where the axis is now; when waiting,
        /// the limit is timeoutMove.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveRel(string axisCode, string speedCode, double distance, bool waiting = false)
        {
            var m = GetAxis(axisCode);
            var moveParam = GetAxisMoveParam(speedCode, m);
            MotionAxisMove(m, moveParam, distance, waiting);
        }

        /// <summary>
        /// Converts the absolute target into a relative distance from the position stored on the
        /// axis object, so position 75 with CoordinatePos 60 sends 15.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveAbs(string axisCode, string speedCode, double position, bool waiting = false)
        {
            var m = GetAxis(axisCode);
            var moveParam = GetAxisMoveParam(speedCode, m);
            MotionAxisMove(m, moveParam, position - m.CoordinatePos, waiting);
        }

        /// <summary>
        /// Same conversion as the speed-code overload, with the recipe speed passed in directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveAbs(string axisCode, RecipeSpeed recipeSpeed, double position, bool waiting = false)
        {
            var m = GetAxis(axisCode);
            MotionAxisMove(m, GetAxisMoveParam(recipeSpeed, m), position - m.CoordinatePos, waiting);
        }

        /// <summary>
        /// 设置轴移动相关参数并移动
        /// </summary>
        /// <param name="axis">轴信息</param>
        /// <param name="moveParam">移动参数</param>
        /// <param name="distance">相对距离</param>
        /// <param name="waiting">逻辑等待</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MotionAxisMove(MotionAxis axis, AxisMoveParma moveParam, double distance, bool waiting = false)
        {
            // Speed parameters are sent before the move, so the move runs with them; the move
            // watch restarts after the command, so WatchMove measures from the moment the move was
            // sent.
            if (axis == null) return;
            controlDriver_.UpdateMoveParams(axis, moveParam); // 发送速度到轴内部
            controlDriver_.Move(axis, distance); // 发送位置到轴内部
            axis.WatchMove.Restart(); // 重启计时器
            if (waiting) WaitAxis(axis, timeoutMove);
        }
        #endregion

        #region Stop
        /// <summary>
        /// 停止某轴
        /// </summary>
        /// <param name="axisCode">轴编码</param>
        /// <param name="waiting">等待方式</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop(string axisCode, bool waiting = false)
        {
            // Without waiting, Stop returns as soon as the command is sent; with waiting, it
            // blocks for up to TimeoutWait.
            var axis = GetAxis(axisCode);
            controlDriver_.Stop(axis);
            if (waiting) WaitAxis(axis, TimeoutWait);
        }

        /// <summary>
        /// 停止某几轴
        /// </summary>
        /// <param name="axisCodes">轴编码集</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop(List<string> axisCodes)
        {
            // Stops are sent back to back, with no waiting and no pause.
            foreach (var axisCode in axisCodes)
            {
                Stop(axisCode);
            }
        }

        /// <summary>
        /// 停止某点
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopPoint(string pointCode) =>
            Stop(GetRecipePoint(pointCode).PositionItems.Where(kvp => kvp.Value.HasValue).Select(kvp => kvp.Key).Select(GetAxis).Select(o => o.Code).ToList());

        /// <summary>
        /// 停止所有轴
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopAll() =>
            Stop(machineCacher_.TuningAxises.Select(o => o.Code).ToList());
        #endregion

        #region Pause
        /// <summary>
        /// 暂停某轴（软）
        /// </summary>
        /// <param name="axisCode"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Pause(string axisCode)
        {
            // Sends the same driver Stop as Stop does, but never waits; Resume sends the
            // counterpart command.
            var axis = GetAxis(axisCode);
            controlDriver_.Stop(axis);
        }

        /// <summary>
        /// 暂停某点（软）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PausePoint(string pointCode)
        {
            // Only positions with a value are paused, in the point's item order.
            var recipePoint = GetRecipePoint(pointCode);
            recipePoint.PositionItems.ToList().ForEach(kvp =>
            {
                if (!kvp.Value.HasValue) return;
                Pause(kvp.Key);
            });
        }
        #endregion

        #region Resume
        /// <summary>
        /// 恢复某轴（软）
        /// </summary>
        /// <param name="axisCode"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resume(string axisCode)
        {
            var axis = GetAxis(axisCode);
            controlDriver_.Resume(axis);
        }

        /// <summary>
        /// 恢复某点（软）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResumePoint(string pointCode)
        {
            // Resumes the same axes that PausePoint pauses for this point.
            var recipePoint = GetRecipePoint(pointCode);
            recipePoint.PositionItems.ToList().ForEach(kvp =>
            {
                if (!kvp.Value.HasValue) return;
                Resume(kvp.Key);
            });
        }
        #endregion

        #region OTHER

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearCounter(string axisCode) => controlDriver_.SetCounter(GetAxis(axisCode));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearError(string axisCode) => controlDriver_.Clear(GetAxis(axisCode));

        /// <summary>
        /// Wraps the action in a handler that returns its input unchanged; AnalysisAxis does not
        /// use the returned value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ActionAxis(string axisCode, Action<short> action)
        {
            AnalysisAxis(axisCode, o =>
            {
                action(o);
                return o;
            });
        }

        /// <summary>
        /// 读取轴运行状态并交给处理方法
        /// </summary>
        /// <param name="axisCode">轴编码</param>
        /// <param name="handler">状态处理</param>
        /// <param name="waiting">逻辑等待</param>
        /// <param name="onDone">完成回调</param>
        /// <param name="onTimeout">超时回调</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalysisAxis(string axisCode, Func<short, short> handler, bool waiting = false, Action onDone = null, Action onTimeout = null)
        {
            // An unknown axis ends the call before the handler runs, so neither the handler nor
            // onDone fires.
            var axis = GetAxis(axisCode);
            if (axis == null) return;
            // When waiting, the state is read after the wait, whether the wait ended by done,
            // cancellation or timeout.
            if (waiting) WaitAxis(axis, TimeoutWait, onTimeout: onTimeout);
            handler(ReadRunState(axis));
            onDone?.Invoke();
        }

        /// <summary>
        /// Sends rebuilt move parameters without starting a move.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMoveSpeed(string axisCode, string speedCode)
        {
            var m = GetAxis(axisCode);
            controlDriver_.UpdateMoveParams(m, GetAxisMoveParam(speedCode, m));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMoveSpeed(string axisCode, RecipeSpeed recipeSpeed)
        {
            var m = GetAxis(axisCode);
            controlDriver_.UpdateMoveParams(m, GetAxisMoveParam(recipeSpeed, m));
        }

        /// <summary>
        /// Keep parameters go through UpdateKeepParams, separately from the move parameters set by
        /// UpdateMoveSpeed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateKeepSpeed(string axisCode, string speedCode)
        {
            var m = GetAxis(axisCode);
            controlDriver_.UpdateKeepParams(m, GetAxisMoveParam(speedCode, m));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateKeepSpeed(string axisCode, RecipeSpeed recipeSpeed)
        {
            var m = GetAxis(axisCode);
            controlDriver_.UpdateKeepParams(m, GetAxisMoveParam(recipeSpeed, m));
        }

        /// <summary>
        /// 启动轴监听
        /// </summary>
        /// <param name="axisCode"></param>
        /// <param name="ticks"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartWatch(string axisCode, long ticks)
        {
            // Sets the axis watch limit and restarts the move watch; an unknown axis is ignored.
            var axis = GetAxis(axisCode);
            if (axis == null) return;
            axis.WatchTicks = ticks;
            axis.WatchMove.Restart();
        }
        #endregion

        #region Axis

        /// <summary>
        /// Returns the looked-up axis, or null for an unknown code, after checking its run state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MotionAxis ReadStatus(string axisCode)
        {
            var m = GetAxis(axisCode);
            ReadStatus(m);
            return m;
        }

        /// <summary>
        /// Any run state other than 0 is logged as an alarm, and the state value itself is not
        /// kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadStatus(MotionAxis motionAxis)
        {
            if (motionAxis == null) return;
            var state = ReadRunState(motionAxis);
            if (state != 0) ReportAxisError(motionAxis);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private short ReadRunState(MotionAxis m) => controlDriver_.ReadRunState(m);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportAxisError(MotionAxis m)
        {
            logger_.Error($"{m.Desc}({m.Code}) alarm");
        }
        #endregion

        #region Condition

        /// <summary>
        /// An unknown axis counts as done, so waits on a wrong code end on the first poll.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckDone(string axisCode)
        {
            var axis = GetAxis(axisCode);
            return axis == null || controlDriver_.IsDone(axis);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckDone(List<string> axisCodes)
        {
            // All stops at the first axis that is not done, because Select is evaluated lazily; an
            // empty list counts as done.
            return axisCodes.Select(CheckDone).All(o => o);
        }
        #endregion

        #region IO

        /// <summary>
        /// Drives the output to value, holds it for axisInterval milliseconds and then writes 0;
        /// with logging on, both writes are logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PushIO(string doCode, short value, bool logged = true)
        {
            SetIO(doCode, value, logged);
            Thread.Sleep(axisInterval);
            SetIO(doCode, 0, logged);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PushIO(string doCode, int value, bool logged = true)
        {
            // The cast keeps the low 16 bits, so 70000 becomes 4464.
            PushIO(doCode, (short)value, logged);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIO(string doCode, short value, bool logged = true)
        {
            // Writes through the parser first and logs afterwards, so the log line appears only
            // after the write returns.
            driverParser_.WriteOutputValue(doCode, value);
            if (logged) logger_.Info($"DO {doCode} = {value}");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PushIORev(string doCode)
        {
            // Reads the output from hardware rather than from the cache and writes its inverse: 0
            // becomes 1, and any nonzero value, such as 5, becomes 0.
            UpdateOutput(doCode, o => (short)(o == 0 ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PushIOPair(string doCode1, short value1, string doCode2, short value2)
        {
            // The two outputs are written one after the other, not together, and each write is
            // logged.
            SetIO(doCode1, value1);
            SetIO(doCode2, value2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetDiValue(string diCode, bool fromCache = true)
        {
            // fromCache picks the parser's cached input value instead of a fresh read.
            return fromCache ? driverParser_.GetInputValue(diCode) : driverParser_.ReadInputValue(diCode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short ReadDiValue(string diCode) => driverParser_.ReadInputValue(diCode);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetDoValue(string doCode, bool fromCache = true)
        {
            return fromCache ? driverParser_.GetOutputValue(doCode) : driverParser_.ReadOutputValue(doCode);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short ReadDoValue(string doCode) => driverParser_.ReadOutputValue(doCode);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetAdValue(string adCode)
        {
            // Returns the last stored value for the code, or 0 when no entry matches, which looks
            // the same as a real reading of 0; ReadAdValue refreshes the stored value.
            var m = machineCacher_.TuningADValues.FirstOrDefault(o => o.Code == adCode);
            return m?.Value ?? 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public short GetAdValue(short adIndex)
        {
            var m = machineCacher_.TuningADValues.FirstOrDefault(o => o.Index == adIndex);
            return m?.Value ?? 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadAdValue(string adCode)
        {
            // Refreshes the stored value from the parser using the entry's index; unknown codes
            // are ignored.
            var m = machineCacher_.TuningADValues.FirstOrDefault(o => o.Code == adCode);
            if (m == null)
            {
                return;
            }
            var value = driverParser_.ReadAdValue(m.Index);
            m.Value = value;
        }
        #endregion
        #endregion
        #region help
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckTokenCancelled()
        {
            // A missing token means never cancelled; WaitCnd and IsHoming check this on every
            // poll.
            return taskToken != null && taskToken.Cancelled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadAdValue(short adIndex)
        {
            // Same refresh as the code-based overload, matched by index instead.
            var m = machineCacher_.TuningADValues.FirstOrDefault(o => o.Index == adIndex);
            if (m == null)
            {
                return;
            }
            var value = driverParser_.ReadAdValue(m.Index);
            m.Value = value;
        }

        #region Set

        /// <summary>
        /// 按当前输出值更新输出
        /// </summary>
        /// <param name="doCode">输出编码</param>
        /// <param name="update">新值计算</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateOutput(string doCode, Func<short, short> update)
        {
            // The current value is read from hardware, so the update sees the real output; the
            // result is written and logged through SetIO.
            var value = driverParser_.ReadOutputValue(doCode);
            SetIO(doCode, update(value));
        }

        /// <summary>
        /// 根据速度编码获取轴移动参数
        /// </summary>
        /// <param name="speedCode">速度点位编码</param>
        /// <param name="axis">位控轴信息</param>
        /// <param name="speedRadio">速度比例</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private AxisMoveParma GetAxisMoveParam(string speedCode, MotionAxis axis, double speedRadio = 1)
        {
            // A null or empty speed code passes a null RecipeSpeed to the overload below.
            return GetAxisMoveParam(GetRecipeSpeed(speedCode), axis, speedRadio);
        }

        /// <summary>
        /// 根据速度信息获取轴移动参数
        /// </summary>
        /// <param name="recipeSpeed">速度点位信息</param>
        /// <param name="axis">位控轴信息</param>
        /// <param name="speedRadio">速度比例</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private AxisMoveParma GetAxisMoveParam(RecipeSpeed recipeSpeed, MotionAxis axis, double speedRadio = 1)
        {
            // A new object is built on every call, filled from the recipe speed, the axis and the
            // ratio, then passed to the parser for its own update before it is returned; MoveRound
            // is the only caller here that passes its own ratio, and all others use 1.
            var moveParam = new AxisMoveParma();
            moveParam.SetSpeedMotion(recipeSpeed, axis, speedRadio);
            driverParser_.UpdateMoveParams(moveParam);
            return moveParam;
        }
        #endregion
        #endregion
        #endregion
    }
}
