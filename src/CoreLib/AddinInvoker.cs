/*
 * Declares a delegate that receives two objects and a bool flag named newlyPersisted.
 */
namespace CoreLib
{
    public delegate void AddinInvoker(SessionActionProvider persist, MethodManager session, bool newlyPersisted);
}
