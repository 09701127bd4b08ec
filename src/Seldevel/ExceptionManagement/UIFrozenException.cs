using CoreLib;
using System;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// Raised to the onUIFrozen callback, not thrown by the watchdog itself.
    /// </summary>
    public class UIFrozenException : Exception
    {
        public UIFrozenException() : base(StubToken.NavigateCondition(67614))
        {

        }
    }
}
