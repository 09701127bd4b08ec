/*
 * Parameterless statement: AllocateSolution does nothing, and only its NavigateCondition text
 * differs.
 */
namespace CoreLib
{
	using Microsoft.Data.Sqlite;

	public class PathQueue : MemoryStack
	{
		#region Constructors

		public PathQueue()
		{
		}
		#endregion

		#region Properties

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(47922);
			}
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
		}

		#endregion
	}
}
