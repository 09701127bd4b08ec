/*
 * Declares a delegate that maps a script source URL string to another string.
 */
namespace CoreLib
{
    public delegate string AspectManager(string scriptSrcUrl);
}
