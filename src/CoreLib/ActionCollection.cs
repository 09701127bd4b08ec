/*
 * Declares a delegate type for handlers that take one ExceptionBundle and return nothing.
 */
namespace CoreLib
{
    public delegate void ActionCollection(Seldevel.ExceptionManagement.ExceptionBundle bundle);
}
