/*
 * Holds a color as a packed 24-bit RGB integer plus a separate alpha byte, and exposes the
 * channels as bytes, as 0–1 fractions and as a hex string. Instances come from the constructor,
 * from byte or float channels, from a hex string, or from hue/saturation/value. Float inputs are
 * scaled by 255 and truncated on the cast. Each named preset parses, as hex, the string StubToken
 * returns for its number.
 */
using System;

namespace CoreLib {
    public class FileStack {
        /// <summary>
        /// Red is packed in bits 16–23, green in bits 8–15 and blue in bits 0–7, so 0x336699 gives
        /// red 0x33, green 0x66 and blue 0x99.
        /// </summary>
        private int rgb;

        public FileStack(int rgb, byte alpha = 255) {
            this.rgb = rgb;
            this.Alpha = alpha;
        }

        /// <summary>
        /// Each preset getter builds a new instance on every read, with alpha 255 from Join's
        /// default alpha of 1.
        /// </summary>
        public static FileStack NavigateCondition { get {
            return Join(StubToken.NavigateCondition(79753));
        } }

        public static FileStack UpdateOutline { get {
            return Join(StubToken.NavigateCondition(79766));
        } }

        public static FileStack AllocateSolution { get {
            return Join(StubToken.NavigateCondition(79779));
        } }

        public static FileStack RegisterPackage { get {
            return Join(StubToken.NavigateCondition(79792));
        } }

        public static FileStack ExtractTemplate { get {
            return Join(StubToken.NavigateCondition(79805));
        } }

        public static FileStack CloneFile { get {
            return Join(StubToken.NavigateCondition(79818));
        } }

        public static FileStack PrintAddin { get {
            return Join(StubToken.NavigateCondition(79833));
        } }

        /// <summary>
        /// After the shift, the byte cast keeps only the low eight bits, which isolates one
        /// channel.
        /// </summary>
        public byte RegisterTextFile => (byte)(rgb >> 16);
        public byte CleanComponent => (byte)(rgb >> 8);
        public byte CloseDialog => (byte)(rgb >> 0);
        public byte Alpha { get; private set; }
        /// <summary>
        /// The fractions divide by 255f, so a channel of 128 becomes about 0.502.
        /// </summary>
        public float EnableDirectory => RegisterTextFile / 255f;
        public float IncreaseTextFile => CleanComponent / 255f;
        public float InsertToolbar => CloseDialog / 255f;
        public float BatchBuildServer => Alpha / 255f;

        /// <summary>
        /// RGB2HEX
        /// </summary>
        public string ToggleStore {
            // Formats each channel with the same StubToken format string and concatenates them in
            // red, green, blue order. Alpha is not included.
            get {
                byte d = RegisterTextFile;
                string item = d.ToString(StubToken.NavigateCondition(79846));
                d = CleanComponent;
                string data = d.ToString(StubToken.NavigateCondition(79846));
                d = CloseDialog;
                return item + data + d.ToString(StubToken.NavigateCondition(79846));
            }
        }

        public static FileStack SelectGroup(byte red, byte green, byte blue, byte alpha = 255) {
            // Shifts each channel into place, so (0x12, 0x34, 0x56) packs to 0x123456.
            return new FileStack(red << 16 | green << 8 | blue, alpha);
        }

        /// <summary>
        /// Multiplies by 255 and truncates without rounding, so 0.5 becomes 127, not 128.
        /// </summary>
        public static FileStack SelectGroup(float red, float green, float blue, float alpha = 1) => SelectGroup((byte)(red * 255), (byte)(green * 255),
                (byte)(blue * 255), (byte)(alpha * 255));

        /// <summary>
        /// The HexNumber style accepts only hex digits, with no "#" or "0x" prefix. Alpha is scaled
        /// by 255 and truncated.
        /// </summary>
        public static FileStack Join(string hex, float alpha = 1) =>
            new FileStack(int.Parse(hex, System.Globalization.NumberStyles.HexNumber), (byte)(alpha * 255));

        /// <summary>
        /// Converts hue/saturation/value to RGB. Only the fractional part of hue is used, so 1.25
        /// acts as 0.25.
        /// </summary>
        public static FileStack HideSymbol(float hue, float saturation, float value, float alpha = 1f) {
            int red = 0;
            int green = 0;
            int blue = 0;

            // With zero saturation the result is gray, each channel being value*255 rounded, so a
            // value of 0.5 gives 128.
            if (saturation == 0)
                return SelectGroup(Convert.ToByte((int)((value * 255) + 0.5f)),
                   Convert.ToByte((int)((value * 255) + 0.5f)),
                   Convert.ToByte((int)((value * 255) + 0.5f)),
                   (byte)(alpha * 255));

            // Six times the hue fraction picks one of six sectors, and fraction is the position
            // within that sector. For example, hue 0.25 gives sector 1.5, which is case 1 with
            // fraction 0.5.
            float sector = (hue - (float)Math.Floor(hue)) * 6.0f;
            float fraction = sector - (float)Math.Floor(sector);

            // p, q and t are the lowest, falling and rising channel levels within the sector.
            float p = value * (1.0f - saturation);
            float q = value * (1.0f - (saturation * fraction));
            float t = value * (1.0f - (saturation * (1.0f - fraction)));

            // Adding 0.5 before truncating rounds to the nearest integer. For hue 0.25, saturation
            // 1 and value 1: p=0 and q=0.5, so case 1 gives red (int)(127.5+0.5)=128, green 255
            // and blue 0. A value above 1 pushes a channel past 255, and then Convert.ToByte
            // throws OverflowException.
            switch ((int)sector) {
                case 0:
                    red = (int)((value * 255) + 0.5f);
                    green = (int)((t * 255) + 0.5f);
                    blue = (int)((p * 255) + 0.5f);
                    break;

                case 1:
                    red = (int)((q * 255) + 0.5f);
                    green = (int)((value * 255) + 0.5f);
                    blue = (int)((p * 255) + 0.5f);
                    break;

                case 2:
                    red = (int)((p * 255) + 0.5f);
                    green = (int)((value * 255) + 0.5f);
                    blue = (int)((t * 255) + 0.5f);

                    break;

                case 3:
                    red = (int)((p * 255) + 0.5f);
                    green = (int)((q * 255) + 0.5f);
                    blue = (int)((value * 255) + 0.5f);
                    break;

                case 4:
                    red = (int)((t * 255) + 0.5f);
                    green = (int)((p * 255) + 0.5f);
                    blue = (int)((value * 255) + 0.5f);
                    break;

                case 5:
                    red = (int)((value * 255) + 0.5f);
                    green = (int)((p * 255) + 0.5f);
                    blue = (int)((q * 255) + 0.5f);
                    break;
            }

            return SelectGroup(Convert.ToByte(red), Convert.ToByte(green), Convert.ToByte(blue), (byte)(alpha * 255));
        }
    }
}
