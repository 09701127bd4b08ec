/*
 * Holds a rectangle as four floats and converts it to and from text using the invariant culture,
 * so the decimal point does not depend on locale.
 */
using System;
using System.Globalization;
namespace Seldevel.Common
{
	public class SeldevelRect
	{
		public SeldevelRect() { }

		public SeldevelRect(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}


		public float X { get; set; }

		public float Y { get; set; }

		public float Width { get; set; }

		public float Height { get; set; }

		public override string ToString()
		{
			// Joins X, Y, Width and Height in that order, separated by the string from
			// StubToken.NavigateCondition(214).
			return string.Join( CoreLib.StubToken.NavigateCondition(214), new string[]
			{
				X.ToString(System.Globalization.CultureInfo.InvariantCulture),
				Y.ToString(CultureInfo.InvariantCulture),
				Width.ToString(CultureInfo.InvariantCulture),
				Height.ToString(CultureInfo.InvariantCulture)
			});
		}

		/// <summary>
		/// Ignores the current instance and returns a new one. The string is split on commas and
		/// needs at least four parts in X, Y, Width, Height order. Fewer parts throw
		/// IndexOutOfRangeException, and any extra parts are ignored.
		/// </summary>
		public SeldevelRect Parse( string str )
		{
			string[] arr = str.Split( new char[] {
				',' });

			return new SeldevelRect
			{
				X = float.Parse( arr[0], System.Globalization.CultureInfo.InvariantCulture ),
				Y = float.Parse( arr[1], CultureInfo.InvariantCulture ),
				Width = float.Parse( arr[2], CultureInfo.InvariantCulture ),
				Height = float.Parse( arr[3], CultureInfo.InvariantCulture )
			};
		}
	}
}
