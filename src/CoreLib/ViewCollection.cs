using System;
using Seldevel.Common;

namespace CoreLib
{
    /// <summary>
    /// One aggregated range with its bucket size and completeness flag.
    /// </summary>
    public class ViewCollection
    {
        private TimeSpan bucketSize;
        private DateTime aggregationStart;
        private DateTime aggregationEnd;
        private bool aggregationComplete = false;
        private DateTime sampleSetEnd;
        private string dataBaseFolder;

        public ViewCollection()
        {
        }

        public TimeSpan BucketSize
        {
            get { return bucketSize; }
            set { bucketSize = value; }
        }

        public DateTime AggregationStart
        {
            get { return aggregationStart; }
            set { aggregationStart = value; }
        }


        public DateTime AggregationEnd
        {
            get { return aggregationEnd; }
            set { aggregationEnd = value; }
        }


        public DateTimeRange NavigateCondition
        {
            get { return new DateTimeRange(AggregationStart, AggregationEnd); }
        }


        public bool AggregationComplete
        {
            get { return aggregationComplete; }
            set { aggregationComplete = value; }
        }


        public DateTime SampleSetEnd
        {
            get { return sampleSetEnd; }
            set { sampleSetEnd = value; }
        }


        public string DataBaseFolder
        {
            get { return dataBaseFolder; }
            set { dataBaseFolder = value; }
        }


        /// <summary>
        /// A zero bucket size marks the record as empty; setting any value resets size, start and
        /// end to zero/MinValue regardless of the value given.
        /// </summary>
        public bool UpdateOutline
        {
            get { return BucketSize.Equals(TimeSpan.Zero); }

            set
            {
                BucketSize = TimeSpan.Zero;
                AggregationStart = DateTime.MinValue;
                AggregationEnd = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Copies only bucket size and range; completeness, SampleSetEnd and folder stay unchanged.
        /// </summary>
        public void AllocateSolution(ViewCollection other)
        {
            BucketSize = other.BucketSize;
            AggregationStart = other.AggregationStart;
            AggregationEnd = other.AggregationEnd;
        }
    }
}
