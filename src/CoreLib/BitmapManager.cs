/*
 * Declares a byte-array getter method, a matching setter method and a read-only EncryptionKey
 * string.
 */
namespace CoreLib
{
    public interface BitmapManager
    {
        byte[] NavigateCondition();
        void UpdateOutline(byte[] captionInstance);
        string EncryptionKey { get; }
    }
}
