/*
 * Overwrites the caller's awaiter for a task yielding two ints and a SentinelInfo with default
 * through ref, which drops its reference to the awaited task.
 */
using System;
using System.Runtime.CompilerServices;
using MagHubShared.Data_Transfer_Objects;

namespace CoreLib {
	internal sealed class MethodStack {
		internal static void NavigateCondition(ref TaskAwaiter<ValueTuple<int, int, SentinelInfo>> captionInstance) {
			captionInstance = default(TaskAwaiter<ValueTuple<int, int, SentinelInfo>>);
		}
	}
}
