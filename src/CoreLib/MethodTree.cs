using System;

namespace CoreLib {
	internal sealed class MethodTree {
		internal static Type captionInstance;
	}
}
