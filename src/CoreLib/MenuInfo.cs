/*
 * Thrown when a host receives two samples at one index.
 */
using System;

namespace CoreLib
{
    public class MenuInfo : Exception
    {
        public MenuInfo(string message) : base(message)
        {
        }
    }
}
