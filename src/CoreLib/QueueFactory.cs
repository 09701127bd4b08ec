/*
 * Wraps a list of data-point buckets, either a new empty list or the list passed in, stored as
 * given. The first Dispose call disposes every contained bucket, and later calls do nothing.
 */
using Remoting;
using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace CoreLib
{
    [ConstructClass(ConstructType.ORMObject)]
    public class QueueFactory : IDataPointBuckets
    {
        public QueueFactory()
        {
            Points = new List<IDataPointBucket>();
        }

        public QueueFactory(List<IDataPointBucket> points)
        {
            Points = points;
        }

        public List<IDataPointBucket> Points { get; set; }

        bool _isDisposed = false;

        protected virtual void NavigateCondition(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Points.ForEach(c => c.Dispose());
                }
                _isDisposed = true;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            NavigateCondition(true);
        }

        #endregion
    }
}
