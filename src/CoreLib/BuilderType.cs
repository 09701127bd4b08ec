/*
 * Declares a delegate for handlers that receive a single Exception.
 */
using System;

namespace CoreLib
{
    public delegate void BuilderType(Exception e);
}
