namespace CoreLib {
	internal sealed class PaneProvider {
		internal static OptionsStream NavigateCondition(object captionInstance) {
			// A direct cast throws InvalidCastException when the object has another type.
			return (OptionsStream)captionInstance;
		}
	}
}
