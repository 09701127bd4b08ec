/*
 * Holds a two-dimensional position as a pair of doubles with value equality. Equals compares X and
 * Y through Object.Equals on boxed doubles, so two NaN coordinates count as equal. GetHashCode
 * hashes the same pair through a tuple, so equal positions hash alike. The == and != operators
 * treat two nulls as equal and one null as unequal before calling Equals.
 */
using System;

namespace Seldevel.ScriptedDOMPage
{
    public class ControlElementPosition
    {
        public ControlElementPosition(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null || obj as ControlElementPosition == null)
                return false;

            if (!Object.Equals(((ControlElementPosition)obj).X, X))
                return false;
            if (!Object.Equals(((ControlElementPosition)obj).Y, Y))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return (X, Y).GetHashCode();

        }

        public static bool operator ==(ControlElementPosition a, ControlElementPosition b)
        {
            if (Object.ReferenceEquals(a, null) && Object.ReferenceEquals(b, null))
                return true;

            if (Object.ReferenceEquals(a, null) || Object.ReferenceEquals(b, null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(ControlElementPosition a, ControlElementPosition b)
        {
            return !(a == (b));
        }
    }
}
