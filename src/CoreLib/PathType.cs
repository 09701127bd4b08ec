/*
 * Event data carrying the text just appended to a ClientAttribute's output.
 */
using System;

namespace CoreLib
{
	public class PathType : EventArgs
	{
		public string captionInstance;

		public PathType()
		{
		}
	}
}
