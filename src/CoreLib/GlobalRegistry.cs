namespace CoreLib
{
	/// <summary>
	/// Exposed by name to page scripts (see DomainInvoker); the code uses none of its members.
	/// </summary>
	public static class GlobalRegistry
	{
	}
}
