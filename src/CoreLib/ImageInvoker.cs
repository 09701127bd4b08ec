/*
 * Converts an object with as to DeploymentLoader, giving null when the type differs.
 */
namespace CoreLib {
	internal sealed class ImageInvoker {
		internal static DeploymentLoader NavigateCondition(object captionInstance) {
			return captionInstance as DeploymentLoader;
		}
	}
}
