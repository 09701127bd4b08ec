/*
 * Exception type that wraps an inner exception under a fixed message.
 */
using System;

namespace CoreLib
{
    public class WindowTable : Exception
    {
        public WindowTable(System.Exception inner)
            : base(StubToken.NavigateCondition(60395), inner)
        {

        }
    }
}
