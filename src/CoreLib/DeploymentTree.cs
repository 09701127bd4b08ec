using System.IO;

namespace CoreLib
{
    /// <summary>
    /// The export info of a .pp2 file (version 4.1 and newer): who saved it, for which target and
    /// in which time zone.
    /// </summary>
    public class DeploymentTree
    {
        public decimal Version { get; set; }

        public Pp2Platform Platform { get; set; }

        public string OS { get; set; }

        public string Build { get; set; }

        public string OriginalTarget { get; set; }

        public string TargetIP { get; set; }

        public string TargetName { get; set; }

        public string TimeZone { get; set; }

        /// <summary>
        /// Minutes east of UTC of the saving machine; sample times are stored in its wall-clock
        /// time.
        /// </summary>
        public int TimeOffset { get; set; }

        public double TimeOfSave { get; set; }

        public bool LatencyFractions { get; set; }

        public void UpdateOutline(BinaryWriter captionInstance)
        {
            captionInstance.Write(Version);
            captionInstance.Write((int)Platform);
            ComponentToken.RegisterPackage(captionInstance, OS);
            ComponentToken.RegisterPackage(captionInstance, Build);
            ComponentToken.RegisterPackage(captionInstance, OriginalTarget);
            ComponentToken.RegisterPackage(captionInstance, TargetIP);
            ComponentToken.RegisterPackage(captionInstance, TargetName);
            ComponentToken.RegisterPackage(captionInstance, TimeZone);
            captionInstance.Write((short)TimeOffset);
            captionInstance.Write(TimeOfSave);
            captionInstance.Write(LatencyFractions);
        }

        public static DeploymentTree NavigateCondition(BinaryReader captionInstance)
        {
            return new DeploymentTree
            {
                Version = captionInstance.ReadDecimal(),
                Platform = (Pp2Platform)captionInstance.ReadInt32(),
                OS = ComponentToken.AllocateSolution(captionInstance),
                Build = ComponentToken.AllocateSolution(captionInstance),
                OriginalTarget = ComponentToken.AllocateSolution(captionInstance),
                TargetIP = ComponentToken.AllocateSolution(captionInstance),
                TargetName = ComponentToken.AllocateSolution(captionInstance),
                TimeZone = ComponentToken.AllocateSolution(captionInstance),
                TimeOffset = captionInstance.ReadInt16(),
                TimeOfSave = captionInstance.ReadDouble(),
                LatencyFractions = captionInstance.ReadBoolean()
            };
        }
    }
}
