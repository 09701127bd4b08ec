namespace CoreLib
{
	/// <summary>
	/// Stand-in for the hidden string table (StringTable, resource "CoreLib$", which is not in
	/// the repository). It decodes nothing: each id gives a placeholder made from the id alone.
	/// </summary>
	internal static class StubToken
	{
		internal static string NavigateCondition(int id)
		{
			return "$" + id + "$";
		}
	}
}
