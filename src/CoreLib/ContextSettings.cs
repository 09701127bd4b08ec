using System.IO;

namespace CoreLib
{
    /// <summary>
    /// The uncompressed header that opens a .pp2 file. Files older than 4.1 carry the target's
    /// address and name here instead of in the export info.
    /// </summary>
    public class ContextSettings
    {
        public byte FileId { get; set; }

        public string HeaderString { get; set; }

        public decimal FileVersion { get; set; }

        public bool IsCompressed { get; set; }

        public void UpdateOutline(BinaryWriter captionInstance)
        {
            captionInstance.Write(FileId);
            ComponentToken.RegisterPackage(captionInstance, HeaderString);
            captionInstance.Write(FileVersion);
            captionInstance.Write(IsCompressed);
        }

        /// <summary>
        /// Throws InvalidDataException when the stream does not start with a .pp2 file id.
        /// </summary>
        public static ContextSettings NavigateCondition(BinaryReader captionInstance, out string uriPosition, out string variableHeader)
        {
            var settings = new ContextSettings();
            settings.FileId = captionInstance.ReadByte();
            if (settings.FileId != 0xff)
                throw new InvalidDataException();
            settings.HeaderString = ComponentToken.AllocateSolution(captionInstance);
            settings.FileVersion = captionInstance.ReadDecimal();
            settings.IsCompressed = captionInstance.ReadBoolean();

            uriPosition = null;
            variableHeader = null;
            if (FileSettings.NavigateCondition(settings.FileVersion, 4.1M))
            {
                uriPosition = ComponentToken.AllocateSolution(captionInstance);
                variableHeader = ComponentToken.AllocateSolution(captionInstance);
            }
            return settings;
        }
    }
}
