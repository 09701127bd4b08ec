/*
 * Declares a delegate for handlers that receive one ICommentChangeArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void BitmapCollection(ICommentChangeArgs args);
}
