using Seldevel.ExceptionManagement;

namespace CoreLib {
	internal sealed class ProcessConverter {
		internal static ExceptionBundle NavigateCondition(object captionInstance) {
			return captionInstance as ExceptionBundle;
		}
	}
}
