namespace CoreLib {
	internal sealed class PackageSet {
		internal static XmlFileEventArgs NavigateCondition(object captionInstance) {
			// A direct cast throws InvalidCastException when the object has another type.
			return (XmlFileEventArgs)captionInstance;
		}
	}
}
