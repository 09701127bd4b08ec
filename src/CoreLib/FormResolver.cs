namespace CoreLib {
	internal sealed class FormResolver {
		/// <summary>
		/// A direct cast throws InvalidCastException when the object has another type.
		/// </summary>
		internal static PluginStack NavigateCondition(object captionInstance) {
			return (PluginStack)captionInstance;
		}
	}
}
