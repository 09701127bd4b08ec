namespace CoreLib
{
	/// <summary>
	/// Kind of a template mapping entry: the start of script code, or template text.
	/// </summary>
	public enum TreeNodeSite
	{
		captionInstance,
		uriPosition
	}
}
