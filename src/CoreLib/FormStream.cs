namespace CoreLib {
	internal sealed class FormStream {
		/// <summary>
		/// A direct cast throws InvalidCastException when the object has another type.
		/// </summary>
		internal static StreamDesigner NavigateCondition(object captionInstance) {
			return (StreamDesigner)captionInstance;
		}
	}
}
