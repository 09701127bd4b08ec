namespace CoreLib
{
    internal sealed class DockingPaneSet
    {
        internal static System.Reactive.Subjects.AsyncSubject<Seldevel.Model.ITraceEventArgs> NavigateCondition(object captionInstance)
        {

            // Throws unless the object is an AsyncSubject of exactly ITraceEventArgs; null passes.
            return (System.Reactive.Subjects.AsyncSubject<Seldevel.Model.ITraceEventArgs>)captionInstance;
        }
    }
}
