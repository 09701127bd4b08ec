namespace CoreLib
{
    internal sealed class TemplateEventArgs
    {
        internal static void NavigateCondition(ref MethodSet captionInstance)
        {
            captionInstance = default(MethodSet);
        }
    }
}
