namespace CoreLib
{
	/// <summary>
	/// Target of the MethodResolver cast; the code uses none of its members.
	/// </summary>
	public class VectorLoader
	{
	}
}
