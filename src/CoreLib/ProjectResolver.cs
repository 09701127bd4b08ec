namespace CoreLib {
	internal sealed class ProjectResolver {
		internal static string NavigateCondition(object captionInstance, object uriPosition, object variableHeader) {
			return string.Concat(captionInstance, uriPosition, variableHeader);
		}
	}
}
