namespace CoreLib
{
	/// <summary>
	/// Address family as AddressFamilyMapper maps it: uriPosition for IPv4, variableHeader for
	/// IPv6, captionInstance for any other family.
	/// </summary>
	public enum StubInfo
	{
		captionInstance,
		uriPosition,
		variableHeader
	}
}
