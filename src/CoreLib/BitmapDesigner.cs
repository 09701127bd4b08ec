namespace CoreLib
{
    internal sealed class BitmapDesigner
    {
        /// <summary>
        /// Returns null when the object is not a StartMessage or derived.
        /// </summary>
        internal static MagHubShared.Messaging.Messages.MagnetoMessages.StartMessage NavigateCondition(object captionInstance)
        {

            return captionInstance as MagHubShared.Messaging.Messages.MagnetoMessages.StartMessage;
        }
    }
}
