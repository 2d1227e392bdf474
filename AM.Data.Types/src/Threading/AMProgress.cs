/*
 * Turns counts and text into ProgressInfo reports for an IProgress sink. Callers set TotalCount
 * and CurrentCount, or pass the count to UpdateDetails, then report; each report is a new
 * ProgressInfo whose percentage comes from CalculateProgress, and the overloads without text
 * repeat the last text. Without a sink every report is skipped.
 */
using System;

namespace BraviDor.Data.Threading
{
    public class AMProgress
    {
        private readonly IProgress<ProgressInfo> _progress;
        /// <summary>
        /// Last report sent, kept only so later reports can reuse its Text.
        /// </summary>
        private ProgressInfo _currentProgressInfo;
        public long TotalCount { get; set; }
        public long CurrentCount { get; set; }

        public AMProgress()
        {
            CurrentCount = 0;
            TotalCount = 0;
            _progress = new Progress<ProgressInfo>();
        }

        public AMProgress(IProgress<ProgressInfo> progress)
            : this()
        {
            _progress = progress;
        }

        /// <summary>
        /// A null handler leaves the sink null, making every report a no-op.
        /// </summary>
        public AMProgress(Action<ProgressInfo> handler)
        {
            CurrentCount = 0;
            TotalCount = 0;
            if (handler != null)
            {
                _progress = new Progress<ProgressInfo>(handler);
            }
        }

        public void Report(string text, bool completed = false)
        {
            Report(text, string.Empty, completed);
        }

        public void Report(string text, string details, bool completed = false)
        {
            if (_progress != null)
            {
                _currentProgressInfo = new ProgressInfo
                {
                    Text = text,
                    Details = details,
                    Progress = CalculateProgress(),
                    Completed = completed
                };

                _progress.Report(_currentProgressInfo);
            }
        }

        /// <summary>
        /// Leaves Details unset, so earlier details are not carried into this report.
        /// </summary>
        public void Report(bool completed = false)
        {
            if (_progress != null)
            {
                _currentProgressInfo = new ProgressInfo
                {
                    Text = _currentProgressInfo != null ? _currentProgressInfo.Text : "",
                    Progress = CalculateProgress(),
                    Completed = completed
                };

                _progress.Report(_currentProgressInfo);
            }
        }

        /// <summary>
        /// CurrentCount is only updated when a sink exists.
        /// </summary>
        public void UpdateDetails(long currentCount, string details, bool completed = false)
        {
            if (_progress != null)
            {
                CurrentCount = currentCount;
                _currentProgressInfo = new ProgressInfo
                {
                    Text = _currentProgressInfo != null ? _currentProgressInfo.Text : "",
                    Details = details,
                    Progress = CalculateProgress(),
                    Completed = completed
                };

                _progress.Report(_currentProgressInfo);
            }
        }

        private int CalculateProgress()
        {
            // 0 when TotalCount is 0; Math.Round rounds halves to even, so 1 of 8 gives 12.5,
            // reported as 12, and 3 of 8 gives 37.5, reported as 38.
            return TotalCount == 0 ? 0 : (int) Math.Round((double) (100 * CurrentCount)/TotalCount);
        }
    }
}
