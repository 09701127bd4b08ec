/*
 * Holds a token string together with a dictionary of named parameters; both stay null until set.
 */
using System;
using System.Collections.Generic;

namespace Seldevel.Alerts.Actions
{
	public class AttachToken
	{
		public AttachToken()
		{
		}

		public String Token { get; set; }

		public Dictionary<string, Object> Params { get; set; }
	}
}
