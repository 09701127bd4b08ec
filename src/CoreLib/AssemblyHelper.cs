/*
 * Declares one method that returns a float for a BuilderToken and a string.
 */
namespace CoreLib
{
    public interface AssemblyHelper
    {
        float NavigateCondition(BuilderToken captionInstance, string uriPosition);
    }
}
