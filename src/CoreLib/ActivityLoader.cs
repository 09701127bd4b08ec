/*
 * Combines the progress of several ProgressInfo objects into one total ProgressInfo, which
 * UpdateOutline sets. AllocateSolution adds an item to the tracked list and hooks its events. Each
 * progress change then re-sums all tracked items under a lock on ProgressInfos and pushes a
 * percentage and status text to the total. The status text is refreshed only when progress has
 * moved by at least 0.01 and 100 ms have passed since the last refresh. When the last tracked item
 * completes, the total is cleared and then marked completed.
 */
using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace CoreLib
{
    class ActivityLoader
    {
        private List<ProgressInfo> progressInfos = new List<ProgressInfo>();
        public List<ProgressInfo> ProgressInfos { get => progressInfos; private set => progressInfos = value; }

        private ProgressInfo totalProgressInfo;
        public ProgressInfo TotalProgressInfo { get => totalProgressInfo; private set => totalProgressInfo = value; }
        /// <summary>
        /// Until a total is set here, RegisterPackage returns without doing anything, so items that
        /// report progress earlier change nothing.
        /// </summary>
        public void UpdateOutline(ProgressInfo total)
        {
            TotalProgressInfo = total;
        }

        public void AllocateSolution(ProgressInfo progressInfo)
        {
            lock (ProgressInfos)
            {
                ProgressInfos.Add(progressInfo);
            }

            // The handler is kept in a variable so that the completion handler below can
            // unsubscribe this same instance.
            var eventHandler = new ClientToken((Seldevel.Model.IProgressChangedEventArgs e) => RegisterPackage(progressInfo));
            progressInfo.ProgressChanged += eventHandler;
            progressInfo.CurrentOperationsCompleted += delegate
            {
                progressInfo.ProgressChanged -= eventHandler;

                // The total is captured under the lock but completed after the lock is released,
                // so SetCurrentOperationCompleted runs without holding ProgressInfos.
                ProgressInfo totalToSetCompleted = null;
                lock (ProgressInfos)
                {
                    var result = ProgressInfos.Remove(progressInfo);
                    // Recomputed after the removal, so the sums no longer include the finished
                    // item.
                    RegisterPackage(progressInfo);

                    if (ProgressInfos.Count == 0)
                    {
                        totalToSetCompleted = TotalProgressInfo;
                        TotalProgressInfo = null;
                    }
                }
                totalToSetCompleted?.SetCurrentOperationCompleted();
            };
        }

        /// <summary>
        /// 100 ms is 1,000,000 ticks.
        /// </summary>
        static readonly long minimumUpdateIntervalTicks = TimeSpan.FromMilliseconds(100).Ticks;
        private float lastReportedProgress = 0;
        const float minimumProgressChange = 0.01f; // Minimum progress for which showing an update is necessary
        long lastUpdateTimestamp = 0;

        void RegisterPackage(ProgressInfo progressInfo)
        {
            String statusText = ProjectInfo.captionInstance;

            float currentTotal = 0;

            lock (ProgressInfos)
            {
                if (TotalProgressInfo == null)
                    return;

                // The sums are rebuilt from zero on each call rather than adjusted, so removed
                // items drop out without extra bookkeeping.
                TotalProgressInfo.TotalOperations = 0;
                TotalProgressInfo.CompletedOperations = 0;
                foreach (var info in ProgressInfos)
                {
                    TotalProgressInfo.TotalOperations += info.TotalOperations;
                    TotalProgressInfo.CompletedOperations += info.CompletedOperations;
                }

                // Example: 30 completed out of 120 total gives 0.25, which is pushed below as 25.
                currentTotal = TotalProgressInfo.CompletedOperations / TotalProgressInfo.TotalOperations;

                // Example: last reported 0.40 and now 0.405 differ by 0.005, which is below 0.01,
                // so the status text keeps its initial value.
                if (Math.Abs(lastReportedProgress - currentTotal) >= minimumProgressChange)
                {
                    // check if it's been long enough to bother updating
                    long now = QueueTree.NavigateCondition();
                    // Example: 50 ms since the last refresh is 500,000 ticks, which is under the
                    // interval, so the refresh is skipped.
                    if (now - lastUpdateTimestamp >= minimumUpdateIntervalTicks)
                    {
                        lastUpdateTimestamp = now;
                        lastReportedProgress = currentTotal;
                        statusText = string.Format(StubToken.NavigateCondition(83995), TotalProgressInfo.CompletedOperations, TotalProgressInfo.TotalOperations);
                    }
                }
            }

            // When the throttle did not pass, statusText still holds the value read from
            // ProjectInfo.captionInstance at the start. The progress value is still pushed unless
            // that value is null.
            if (statusText != null)
                TotalProgressInfo.UpdateProgress(currentTotal * 100, statusText);
        }
    }
}
