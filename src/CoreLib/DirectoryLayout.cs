namespace CoreLib
{
	/// <summary>
	/// Target of the ConditionInvoker cast; the code uses none of its members.
	/// </summary>
	public class DirectoryLayout
	{
	}
}
