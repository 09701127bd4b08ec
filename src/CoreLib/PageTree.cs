/*
 * Converts an object with as to IHostStatDef, giving null when the object does not implement it.
 */
using Seldevel.Model;

namespace CoreLib {
	internal sealed class PageTree {
		internal static IHostStatDef NavigateCondition(object captionInstance) {
			return captionInstance as IHostStatDef;
		}
	}
}
