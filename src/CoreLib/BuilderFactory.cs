namespace CoreLib
{
	/// <summary>
	/// Type of the shared IconOptions reference; the code uses none of its members.
	/// </summary>
	public class BuilderFactory
	{
	}
}
