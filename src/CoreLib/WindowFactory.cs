/*
 * Parameterless statement that also publishes six integer constants, numbered 0 through 5 in
 * declaration order.
 */
namespace CoreLib
{
	using Microsoft.Data.Sqlite;

	public class WindowFactory : MemoryStack
	{
		#region Fields

		/// <summary>
		/// As public const values they are compiled into any code that reads them, so changing one
		/// requires rebuilding those callers.
		/// </summary>
		public const int captionInstance = 0;

		public const int uriPosition = 1;

		public const int variableHeader = 2;

		public const int childUserData = 3;

		public const int firstName = 4;

		public const int syncObjectList = 5;

		#endregion

		#region Constructors

		public WindowFactory()
		{
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
		}

		#endregion

		#region Properties

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(41314);
			}
		}

		#endregion
	}
}
