namespace Seldevel.Scripting
{
	/// <summary>
	/// Exposed by name to alert action scripts (see ScriptedAlertAction); the code uses none of its members.
	/// </summary>
	public static class ScriptCoreLib
	{
	}
}
