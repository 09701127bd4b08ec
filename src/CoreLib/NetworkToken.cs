namespace CoreLib {
	internal sealed class NetworkToken {
		internal static XmlFileSettings NavigateCondition(object captionInstance) {
			// A direct cast throws InvalidCastException when the object has another type.
			return (XmlFileSettings)captionInstance;
		}
	}
}
