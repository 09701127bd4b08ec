/*
 * Gives MemoryStack only its NavigateCondition string. AllocateSolution is empty, so the class
 * adds no typed parameters.
 */
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
	internal class ImageDictionary : MemoryStack
	{
		public ImageDictionary()
		{
			
		}
		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(31372);
			}
		}

		protected override void AllocateSolution()
		{
		}
	}
}
