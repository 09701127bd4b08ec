using System;
using System.Threading;
using CoreLib;
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Model
{
    /// <summary>
    /// Server side of one long operation (a .pp2 load or an import): the loader reports progress
    /// through UpdateProgress, clients follow ProgressChanged through a ProgressInfoProxy and may
    /// Cancel, which cancels CancelTokenSource.
    /// </summary>
    [HasSurrogateType(typeof(ProgressInfoProxy))]
    public class ProgressInfo : RemotableService, IProgressInfo
    {
        readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

        public ProgressInfo(IServerTransport transport) : base(transport, nameof(IProgressInfo), false)
        {
            LoaderID = Guid.NewGuid().ToString();
        }

        public event ClientToken ProgressChanged;

        public event Action<ProgressInfo> CurrentOperationsCompleted;

        public string LoaderID { get; private set; }

        public CancellationTokenSource CancelTokenSource
        {
            get { return cancelTokenSource; }
        }

        public float TotalOperations { get; set; }

        public float CompletedOperations { get; set; }

        public void UpdateProgress(float progressPercent, string statusMessage)
        {
            ProgressChanged?.Invoke(new ProgressChangedEventArgs
            {
                ProgressPercent = progressPercent,
                StatusMessage = statusMessage
            });
        }

        public void SetCurrentOperationCompleted()
        {
            CurrentOperationsCompleted?.Invoke(this);
        }

        public void Cancel()
        {
            cancelTokenSource.Cancel();
        }
    }
}
