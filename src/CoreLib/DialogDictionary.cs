/*
 * Declares a delegate for handlers that receive a list of session ID strings.
 */
using System.Collections.Generic;

namespace CoreLib
{
    public delegate void DialogDictionary(List<string> sessionIDs);
}
