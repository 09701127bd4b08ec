namespace CoreLib
{
	/// <summary>
	/// Value reset to its default by NetworkType; the code uses none of its members.
	/// </summary>
	public struct AssistantType
	{
	}
}
