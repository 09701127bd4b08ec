using System;
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.DataTransferObject)]
	public class CloudConnectException : Exception
	{
		public CloudConnectException(string message) : base(message)
		{
		}
	}
}
