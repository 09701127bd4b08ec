/*
 * Declares a delegate type that takes no parameters and returns nothing.
 */
namespace CoreLib
{
    public delegate void BookmarkContext();
}
