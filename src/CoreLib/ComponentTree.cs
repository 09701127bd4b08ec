/*
 * Holds the outcome of one probe of a target address: which address replied, how long it took, and
 * a status text. ToString picks between two format strings, depending on whether the reply address
 * is the shared ConfigCollection.captionInstance object.
 */
using System.Net;
using System; 

namespace CoreLib
{
	public class ComponentTree
	{
		private IPAddress replyAddress;
		private IPAddress targetAddress;
		private TimeSpan latency;
		private string statusMessage;

		public ComponentTree(IPAddress targetAddress, IPAddress replyAddress, TimeSpan latency, string statusMessage)
		{
			TargetAddress = targetAddress;
			ReplyAddress = replyAddress;
			Latency = latency;
			StatusMessage = statusMessage;
		}

		/// <summary>
		/// Leaves ReplyAddress null and Latency at zero.
		/// </summary>
		public ComponentTree(IPAddress targetAddress, string statusMessage)
		{
			TargetAddress = targetAddress;
			StatusMessage = statusMessage;
		}

		public bool NavigateCondition {
			get {
				// Casting both sides to object makes this a reference-identity test, so an equal
				// but distinct IPAddress instance yields false.
				return (object)ReplyAddress == (object)ConfigCollection.captionInstance;
			}
		}

		public IPAddress ReplyAddress {
			get {
				return replyAddress;
			}
			private set {
				replyAddress = value;
			}
		}

		public IPAddress TargetAddress {
			get {
				return targetAddress;
			}
			private set {
				targetAddress = value;
			}
		}

		public TimeSpan Latency {
			get {
				return latency;
			}
			private set {
				latency = value;
			}
		}

		public string StatusMessage {
			get {
				return statusMessage;
			}
			private set {
				statusMessage = value;
			}
		}

		public override string ToString()
		{
			if (NavigateCondition) {
				return string.Format(StubToken.NavigateCondition(58246), TargetAddress);
			}
			return string.Format(StubToken.NavigateCondition(58289), TargetAddress, ReplyAddress, Latency.TotalMilliseconds, StatusMessage);
		}
	}
}
