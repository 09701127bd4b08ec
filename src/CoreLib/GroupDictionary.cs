/*
 * Declares one query that returns MethodToken items for a long, an int and two DateTime values.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
    public interface GroupDictionary
    {
        List<MethodToken> NavigateCondition(long captionInstance, int uriPosition, DateTime variableHeader, DateTime childUserData);
    }
}
