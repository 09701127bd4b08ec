namespace CoreLib {
	internal sealed class PaneScope {
		internal static MethodInfo NavigateCondition(object captionInstance) {
			// A direct cast throws InvalidCastException when the object has another type.
			return (MethodInfo)captionInstance;
		}
	}
}
