/*
 * Converts an object with as to ArgumentException, so derived exceptions such as
 * ArgumentNullException also match.
 */
using System;

namespace CoreLib {
	internal sealed class LineOptions {
		internal static ArgumentException NavigateCondition(object captionInstance) {
			return captionInstance as ArgumentException;
		}
	}
}
