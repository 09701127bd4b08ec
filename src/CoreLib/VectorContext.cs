namespace CoreLib {
	internal sealed class VectorContext {
		internal static string NavigateCondition(object captionInstance, object uriPosition) {
			return string.Concat(captionInstance, uriPosition);
		}
	}
}
