/*
 * Declares a delegate that takes an Action and an optional TimeSpan, which defaults to
 * TimeSpan.Zero.
 */
using System;

namespace CoreLib
{
    public delegate void ActivatorLoader(Action action, TimeSpan timeout = default);
}
