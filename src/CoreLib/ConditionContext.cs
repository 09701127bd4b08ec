/*
 * Declares three asynchronous operations. Two of them yield strings, one from a string dictionary
 * and one from a string plus a flag, and the third yields no result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CoreLib
{
    public interface ConditionContext
    {
        Task<string> NavigateCondition(Dictionary<string, string> captionInstance);
        Task<string> UpdateOutline(string captionInstance, bool uriPosition);
        Task AllocateSolution(string captionInstance);
    }
}
