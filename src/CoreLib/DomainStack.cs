/*
 * Returns the Jint object instance as a JsValue through an implicit upcast, without converting it.
 */
using Jint.Native;
using Jint.Native.Object;

namespace CoreLib {
	internal sealed class DomainStack {
		internal static JsValue NavigateCondition(ObjectInstance captionInstance) {
			return captionInstance;
		}
	}
}
