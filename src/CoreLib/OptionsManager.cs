/*
 * Abstract base whose two run methods call ExtractTemplate and throw if the result is below 1.
 * Otherwise they return a value that ReferenceLayout reads from the shared connection, as an int
 * or a long.
 */
using System.Security.Cryptography;

namespace CoreLib
{
	public abstract class OptionsManager : MemoryStack
	{
		protected OptionsManager()
		{
		}

		public int IncreaseTextFile()
		{
			int num = ExtractTemplate();
			// A result of 0 or less, for example 0, throws. The message is formatted with the
			// runtime type name and that number.
			if (num < 1)
			{
				throw new System.Exception(string.Format(StubToken.NavigateCondition(28321), this.GetType().Name, num));
			}
			return ReferenceLayout.NavigateCondition(connection);
		}

		public long InsertToolbar()
		{
			int num = ExtractTemplate();
			if (num < 1)
			{
				throw new System.Exception(string.Format(StubToken.NavigateCondition(28321), this.GetType().Name, num));
			}
			return ReferenceLayout.UpdateOutline(connection);
		}
	}
}
