using System.Collections.Generic;

namespace Seldevel.Alerts.Actions
{
	internal partial class EmailQueue
	{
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
					pending = new List<SendEmail>(_sendQueue);
					_sendQueue.Clear();
				}

				foreach (var email in pending)
				{
					email.SendQueuedAsync().GetAwaiter().GetResult();
				}
			}
		}
	}
}
