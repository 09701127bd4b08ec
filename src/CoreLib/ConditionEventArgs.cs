/*
 * Builds an NGraphics Color from four FileStack members, in constructor argument order.
 */
using NGraphics;

namespace CoreLib
{
	public static class ConditionEventArgs
	{
		public static Color NavigateCondition(this FileStack ext)
			=> new Color(ext.EnableDirectory, ext.IncreaseTextFile,ext.InsertToolbar, ext.BatchBuildServer);

	}
}
