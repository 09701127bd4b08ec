/*
 * Holds a width and height pair with value equality, built the same way as the position type.
 * Equals compares both doubles through Object.Equals, GetHashCode hashes the same pair so equal
 * sizes hash alike, and == treats two nulls as equal and one null as unequal before calling
 * Equals.
 */
using System;

namespace Seldevel.ScriptedDOMPage
{
    public class ControlElementSize
    {
        public ControlElementSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; private set; }
        public double Height { get; private set; }

        public override string ToString()
        {
            // Formats as the width, the letter x, then the height in the current culture, so an
            // 800 by 600 size gives 800x600 and 12.5 by 3 gives 12.5x3 where the culture uses a
            // dot.
            return String.Format("{0}x{1}", Width, Height);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj as ControlElementSize == null)
                return false;

            if (!Object.Equals(((ControlElementSize)obj).Width, Width))
                return false;
            if (!Object.Equals(((ControlElementSize)obj).Height, Height))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return (Width, Height).GetHashCode();

        }

        public static bool operator ==(ControlElementSize a, ControlElementSize b)
        {
            if (Object.ReferenceEquals(a, null) && Object.ReferenceEquals(b, null))
                return true;

            if (Object.ReferenceEquals(a, null) || Object.ReferenceEquals(b, null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(ControlElementSize a, ControlElementSize b)
        {
            return !(a == (b));
        }
    }
}
