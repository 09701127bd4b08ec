namespace CoreLib
{
	/// <summary>
	/// A network interface as the screens list it.
	/// </summary>
	public interface StreamInfo
	{
		string ID { get; }
		string DisplayName { get; }
	}
}
