/*
 * Allocates an array of string-returning delegates of the given length, with every slot null.
 */
using System;

namespace CoreLib {
	internal sealed class GroupOptions {
		internal static Func<string>[] NavigateCondition(int captionInstance) {
			return new Func<string>[captionInstance];
		}
	}
}
