/*
 * Parameterless statement: AllocateSolution adds nothing, and NavigateCondition, drawn from
 * StubToken, is what sets it apart.
 */
namespace CoreLib
{
	using Microsoft.Data.Sqlite;

	public class CommandSettings : MemoryStack
	{
		#region Constructors

		public CommandSettings()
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
				return StubToken.NavigateCondition(46017);
			}
		}

		#endregion
	}
}
