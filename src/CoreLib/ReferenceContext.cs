/*
 * Describes a host by name, optional alias and IP address on top of BasicHost, adding a database
 * id, an update counter and a HostNameResolvedHandler event. Each constructor fills the inherited
 * host properties and turns a null alias into an empty string; the int-taking one also sets
 * HostID, which NavigateCondition tests against -1. Both AllocateSolution overloads pass this
 * host's address and another address to ComponentFactoryBitmapScope.ExtractTemplate and return its
 * result.
 */
using System;
using System.Net;
using Utils;
using Remoting;
using Seldevel.Model;

namespace CoreLib
{
    [HasSurrogateType(typeof(PcitureHelper))]
    [ConstructClass(ConstructType.DelegateConstructed)]
    public class ReferenceContext : BasicHost, IHost
    {
        private int captionInstance;
        private long updateNumber;
        private bool flag;
        public ReferenceContext(string captionInstance, IPAddress uriPosition, string variableHeader = null)
        {
            // The string parameter shadows the int field of the same name, so this sets HostName
            // only and leaves DbID at its default of 0.
            HostName = captionInstance;
            AliasName = (variableHeader == null ? string.Empty : variableHeader);
            IPAddress = uriPosition;
        }

        public ReferenceContext(string captionInstance, string uriPosition, string variableHeader = null)
        {
            HostName = captionInstance;
            AliasName = (variableHeader == null ? string.Empty : variableHeader);
            // IPAddress.Parse throws on null or on text that is not a valid IPv4 or IPv6 address,
            // so construction fails rather than storing no address.
            IPAddress = IPAddress.Parse(uriPosition);
        }
        public ReferenceContext(int captionInstance, string uriPosition, IPAddress variableHeader, string childUserData = null)
        {
            // HostID is separate from DbID; this int argument never reaches the captionInstance
            // field.
            HostID = captionInstance;
            HostName = uriPosition;
            AliasName = (childUserData == null ? string.Empty : childUserData);
            IPAddress = variableHeader;
        }
        public int DbID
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

        public long UpdateNumber
        {
            get
            {

                return this.updateNumber;
            }
            set
            {
                this.updateNumber = value;
            }
        }
        public bool NavigateCondition
        {
            get
            {
                // True for zero and positive ids: HostID -1 gives false, 0 gives true.
                return HostID > -1;
            }
        }
        private HostNameResolvedHandler updateOutline;
        public event HostNameResolvedHandler UpdateOutline
        {
            add
            {
                // Lock-free subscribe: combine against a snapshot and retry whenever
                // CompareExchange shows another thread replaced the field meanwhile, so no
                // concurrent subscription is lost.
                HostNameResolvedHandler selectionEditor = this.updateOutline;
                HostNameResolvedHandler selectionEditor2;
                do
                {
                    selectionEditor2 = selectionEditor;
                    HostNameResolvedHandler value2 = (HostNameResolvedHandler)Delegate.Combine(selectionEditor2, value);
                    selectionEditor = System.Threading.Interlocked.CompareExchange<HostNameResolvedHandler>(ref this.updateOutline, value2, selectionEditor2);
                }
                while (selectionEditor != selectionEditor2);
            }
            remove
            {
                HostNameResolvedHandler selectionEditor = this.updateOutline;
                HostNameResolvedHandler selectionEditor2;
                do
                {
                    selectionEditor2 = selectionEditor;
                    // Same retry loop as add; Delegate.Remove returns the list unchanged when the
                    // handler was never subscribed.
                    HostNameResolvedHandler value2 = (HostNameResolvedHandler)Delegate.Remove(selectionEditor2, value);
                    selectionEditor = System.Threading.Interlocked.CompareExchange<HostNameResolvedHandler>(ref this.updateOutline, value2, selectionEditor2);
                }
                while (selectionEditor != selectionEditor2);
            }
        }
        public bool AllocateSolution(ReferenceContext captionInstance)
        {
            // A null argument throws NullReferenceException when its IPAddress is read.
            return ComponentFactoryBitmapScope.ExtractTemplate(IPAddress, captionInstance.IPAddress);
        }

        public bool AllocateSolution(IPAddress captionInstance)
        {
            return ComponentFactoryBitmapScope.ExtractTemplate(IPAddress, captionInstance);
        }
    }
}
