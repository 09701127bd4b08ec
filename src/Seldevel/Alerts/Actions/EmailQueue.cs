/*
 * Sends SendEmail objects on a background worker. QueueEmail and RemoveEmail change a static list
 * under its lock and signal an event, and the worker empties the list each time that event is
 * signalled.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using MetaUI;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
	internal partial class EmailQueue
	{
		public EmailQueue()
		{
			SendToQueue();
		}

		static List<SendEmail> _sendQueue = new List<SendEmail>();
		/// <summary>
		/// Starts signalled, so the worker's first wait returns at once even while the queue is
		/// empty.
		/// </summary>
		static AutoResetEvent _sendEvent = new AutoResetEvent(true);

		void SendToQueue()
		{
			//schedule an async task
			Task.Factory.StartNew(() => ProcessQueue(), TaskCreationOptions.LongRunning);
		}


		/// <summary>
		/// Worker loop: each time the event is signalled, sends every queued e-mail once and takes
		/// it off the queue.
		/// </summary>
		void ProcessQueue()
		{
			while (true)
			{
				_sendEvent.WaitOne();

				List<SendEmail> pending;
				lock (_sendQueue)
				{
					// Copies and clears under the lock so the sending happens outside it and
					// callers queueing meanwhile are not blocked.
					pending = new List<SendEmail>(_sendQueue);
					_sendQueue.Clear();
				}

				foreach (var email in pending)
				{
					email.SendQueuedAsync().GetAwaiter().GetResult();
				}
			}
		}

		internal void QueueEmail(SendEmail email)
		{
			lock (_sendQueue)
			{
				// An e-mail already waiting is not added again; IndexOf matches by Equals.
				if (_sendQueue.IndexOf(email) >= 0)
					return;
				_sendQueue.Add(email);
				_sendEvent.Set();
			}
		}

		internal void RemoveEmail(SendEmail email)
		{
			lock (_sendQueue)
			{
				var removed = _sendQueue.Remove(email);
				_sendEvent.Set();
			}
		}
	}
}
