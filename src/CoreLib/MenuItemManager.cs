using System;

namespace CoreLib
{
	/// <summary>
	/// Runs an action on the UI thread.
	/// </summary>
	public delegate void MenuItemManager(Action action);
}
