/*
 * Exception whose parameterless constructor uses a fixed StubToken message; the other constructor
 * takes a message and an inner exception.
 */
using CoreLib;
using System;

namespace Seldevel.Controller
{
    public class RequiresImportToStartException : Exception
    {
        public RequiresImportToStartException() : base(StubToken.NavigateCondition(83811)) { }
        public RequiresImportToStartException(string msg, Exception inner) : base(msg, inner)
        {

        }
    }
}
