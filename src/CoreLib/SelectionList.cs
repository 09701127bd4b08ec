/*
 * Exception that carries a short title alongside its message.
 */
using System;

namespace CoreLib
{
    public class SelectionList : Exception
	{
		public SelectionList(string title, string message) : base(message)
		{
			Title = title;
		}

		public string Title { get; private set; }
	}
}
