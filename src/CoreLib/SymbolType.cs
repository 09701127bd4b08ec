/*
 * Defines an exception with an optional message and inner exception, both passed unchanged to the
 * base Exception.
 */
using System;

namespace CoreLib
{
    public class SymbolType : Exception
    {
        public SymbolType() { }
        public SymbolType(string message) : base(message) { }
        public SymbolType(string message, Exception innerException) : base(message, innerException) { }
    }

}
