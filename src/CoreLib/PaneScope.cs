/*
 * Casts an object to RunningSquadHandler, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class PaneScope {
		internal static RunningSquadHandler NavigateCondition(object captionInstance) {
			return (RunningSquadHandler)captionInstance;
		}
	}
}
