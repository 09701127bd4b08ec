namespace CoreLib
{
    internal sealed class ControlLayout
    {
        /// <summary>
        /// Returns null when the object is not a PauseMessage instance.
        /// </summary>
        internal static MagHubShared.Messaging.Messages.MagnetoMessages.PauseMessage NavigateCondition(object captionInstance)
        {

            return captionInstance as MagHubShared.Messaging.Messages.MagnetoMessages.PauseMessage;
        }
    }
}
