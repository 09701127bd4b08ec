/*
 * Serializes two message layouts into byte arrays. Each nested class writes a type byte taken from
 * one of the two byte enums, a code byte and two 16-bit fields into an 8-byte header, then appends
 * its payload array from offset 8. IconFactory also computes a 16-bit ones'-complement checksum
 * over the whole buffer and stores it at bytes 2-3, while GroupQueue leaves those bytes zero.
 * Multi-byte fields go through BitConverter, so they are written in the host's byte order.
 */
namespace CoreLib
{
    using System;
    using System.Text;

    public static class QueueSerializer
    {
        public const short captionInstance = 8;
        public const byte  adw = 32;
        public const short uriPosition = 20;
        public const short variableHeader = 28;
        public const short childUserData = 48;
        public const short firstName = 40;
        public const short syncObjectList = 48;
        public const short currentPath = 8;

        public class GroupQueue
        {
            public ActionLoader captionInstance;
            public byte cbw;
            public ushort cbx;
            public ushort uriPosition;
            public ushort variableHeader;
            public byte[] cby;

            public GroupQueue () { }

            public byte[] NavigateCondition ()
            {
                // A null cby throws here; an empty one yields just the 8-byte header.
                byte[] buffer = new byte[8 + cby.Length];

                buffer[0] = (byte)this.captionInstance;
                buffer[1] = this.cbw;

                Buffer.BlockCopy(cby, 0, buffer, 8, cby.Length);

                // Nothing writes bytes 2-3, so they stay zero; bytes 4-5 and 6-7 receive the two
                // ushort fields.
                System.Buffer.BlockCopy(BitConverter.GetBytes(this.uriPosition), 0, buffer, 4, 2);
                System.Buffer.BlockCopy(BitConverter.GetBytes(this.variableHeader), 0, buffer, 6, 2);

                return buffer;
            }
        }

        public class IconFactory
        {
            public FileConverter captionInstance;
            public byte cbz;
            public ushort cca;
            public ushort uriPosition;
            public byte[] ccb;

            public IconFactory () { }

            public byte[] NavigateCondition ()
            {
                byte[] buffer = new byte[8 + ccb.Length];

                buffer[0] = (byte)this.captionInstance;
                buffer[1] = this.cbz;

                Buffer.BlockCopy(ccb, 0, buffer, 8, ccb.Length);

                System.Buffer.BlockCopy (BitConverter.GetBytes((Int16)this.cca), 0, buffer, 4, 2);
                System.Buffer.BlockCopy (BitConverter.GetBytes(this.uriPosition), 0, buffer, 6, 2);

                // The checksum field at bytes 2-3 is still zero while summing, so it does not feed
                // into its own value.
                ulong checkSum = 0;
                var j = 0;
                // Sums the buffer as 16-bit words in host order; for an odd length the last byte
                // is added alone, e.g. 9 bytes gives four words plus buffer[8].
                while (j < buffer.Length - 1) {
                    checkSum += BitConverter.ToUInt16(buffer, j);
                    j += 2;
                }
                if (j != buffer.Length) {
                    checkSum += buffer[j];
                }
                // Folds carries back into the low 16 bits: a sum of 0x12345 becomes 0x1 + 0x2345 =
                // 0x2346, the next step adds any carry the first one produced, and ~0x2346
                // truncated to ushort stores 0xDCB9.
                checkSum = (checkSum >> 16) + (checkSum & 0xffff);
                checkSum += checkSum >> 16;

                Buffer.BlockCopy(BitConverter.GetBytes((ushort)~checkSum), 0, buffer, 2, 2);

                return buffer;
            }
        }
        public enum ActionLoader : byte
        {
            captionInstance = 1,
            uriPosition = 2,
            variableHeader = 3,
            childUserData = 4,
            firstName = 128,
            syncObjectList = 129,
            currentPath = 130,
            parentColor = 131,
            activeNames = 132,
            parentSyncObject = 133,
            propStoreList = 134,
            currentSyncObject = 135,
            childHandler = 136,
        }
        public enum FileConverter : byte
        {
            captionInstance = 0,
            uriPosition = 8,
            variableHeader = 13,
            childUserData = 14,
            firstName = 15,
            syncObjectList = 16,
            currentPath = 2,
            parentColor = 3,
            activeNames = 4,
            parentSyncObject = 5,
            propStoreList = 11,
            currentSyncObject = 12,
        }
    }
}
