/*
 * Progress and status relay built on Domain. It holds a count, a task, a cancellation source and
 * the last status message, and exposes four events whose add and remove use compare-exchange retry
 * loops. ExtractTemplate takes a progress report, records any status message, sends it through
 * UpdateOutline, and then passes the whole report to NavigateCondition. CloneFile sends a bare
 * message through UpdateOutline. PrintAddin sends a message and an exception through
 * AllocateSolution.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ScreenService;

namespace CoreLib
{
    public class SolutionSite : Domain
    {
        private int captionInstance;
        private Task it;
        /// <summary>
        /// Created with the object, so CancelToken is usable at once. Its setter is private:
        /// callers can cancel through it but cannot replace it.
        /// </summary>
        private CancellationTokenSource iy = new CancellationTokenSource();
        private ClientToken iu;
        private MessageHandler iv;
        private ErrorHandler iw;
        private ClientEventArgs ix;
        private string iz;


        public SolutionSite()
        {
        }

        public int Count
        {
            get
            {
                return this.captionInstance;
            }
            set
            {
                this.captionInstance = value;
            }
        }

        /// <summary>
        /// Holds whatever task a caller assigns; nothing in this class starts, awaits or clears it.
        /// </summary>
        public Task BatchTask
        {
            get
            {
                return this.it;
            }
            set
            {
                this.it = value;
            }
        }

        public event ClientToken NavigateCondition
        {
            add
            {
                ClientToken origEvent;
                ClientToken wantedEvent;
                // Read, combine, then publish only if the field is unchanged; otherwise retry with
                // the newer value so no concurrent subscription is lost.
                do
                {
                    origEvent = this.iu;
                    wantedEvent = (ClientToken)Delegate.Combine(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.iu, wantedEvent, origEvent));
            }
            remove
            {
                ClientToken origEvent;
                ClientToken wantedEvent;
                do
                {
                    origEvent = this.iu;
                    wantedEvent = (ClientToken)Delegate.Remove(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.iu, wantedEvent, origEvent));
            }
        }

        public event MessageHandler UpdateOutline
        {
            add
            {
                MessageHandler origEvent;
                MessageHandler wantedEvent;
                // Same compare-exchange subscription loop as NavigateCondition, for UpdateOutline
                // handlers.
                do
                {
                    origEvent = this.iv;
                    wantedEvent = (MessageHandler)Delegate.Combine(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.iv, wantedEvent, origEvent));
            }
            remove
            {
                MessageHandler origEvent;
                MessageHandler wantedEvent;
                do
                {
                    origEvent = this.iv;
                    wantedEvent = (MessageHandler)Delegate.Remove(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.iv, wantedEvent, origEvent));
            }
        }

        public event ErrorHandler AllocateSolution
        {
            add
            {
                ErrorHandler origEvent;
                ErrorHandler wantedEvent;
                // Same loop again, here for AllocateSolution handlers.
                do
                {
                    origEvent = this.iw;
                    wantedEvent = (ErrorHandler)Delegate.Combine(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.iw, wantedEvent, origEvent));
            }
            remove
            {
                ErrorHandler origEvent;
                ErrorHandler wantedEvent;
                do
                {
                    origEvent = this.iw;
                    wantedEvent = (ErrorHandler)Delegate.Remove(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.iw, wantedEvent, origEvent));
            }
        }

        public event ClientEventArgs RegisterPackage
        {
            add
            {
                ClientEventArgs origEvent;
                ClientEventArgs wantedEvent;
                // Same loop again, here for RegisterPackage handlers.
                do
                {
                    origEvent = this.ix;
                    wantedEvent = (ClientEventArgs)Delegate.Combine(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.ix, wantedEvent, origEvent));
            }
            remove
            {
                ClientEventArgs origEvent;
                ClientEventArgs wantedEvent;
                do
                {
                    origEvent = this.ix;
                    wantedEvent = (ClientEventArgs)Delegate.Remove(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.ix, wantedEvent, origEvent));
            }
        }

        public CancellationTokenSource CancelToken
        {
            get
            {
                return this.iy;
            }
            private set
            {
                this.iy = value;
            }
        }

        public string LastStatusMessage
        {
            get
            {
                return this.iz;
            }
            private set
            {
                this.iz = value;
            }
        }

        public void ExtractTemplate(IProgressChangedEventArgs captionInstance)
        {
            // A report without a status message leaves LastStatusMessage unchanged and skips
            // UpdateOutline, but NavigateCondition still receives the report. Example: for a
            // report whose StatusMessage is "Copying", LastStatusMessage becomes "Copying",
            // UpdateOutline handlers get "Copying", and then NavigateCondition handlers get the
            // report.
            if (captionInstance.StatusMessage != null)
            {
                this.LastStatusMessage = captionInstance.StatusMessage;
                iv?.Invoke(captionInstance.StatusMessage);
            }
            iu?.Invoke(captionInstance);
        }

        /// <summary>
        /// Unlike ExtractTemplate, this sends the message without recording it in
        /// LastStatusMessage.
        /// </summary>
        public void CloneFile(string captionInstance)
        {
            iv?.Invoke(captionInstance);
        }

        /// <summary>
        /// Passes the message and exception to AllocateSolution handlers; with none subscribed the
        /// call does nothing.
        /// </summary>
        public void PrintAddin(string captionInstance, Exception uriPosition)
        {
            iw?.Invoke(captionInstance, uriPosition);
        }
    }
}
