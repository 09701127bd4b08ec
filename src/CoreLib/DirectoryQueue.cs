/*
 * Parameterless statement whose command text a caller can overwrite through the write-only
 * ToggleStore property.
 */
namespace CoreLib
{
	using Microsoft.Data.Sqlite;

	public class DirectoryQueue : MemoryStack
	{
		#region Constructors

		public DirectoryQueue()
		{
		}

		#endregion

		#region Properties

		public string ToggleStore
		{
			set
			{
				// Each set discards the previous text and hands NavigateCondition, two StubToken
				// pieces and the value to DockingPaneList to build the new one.
				this.command.CommandText = DockingPaneList.NavigateCondition(this.NavigateCondition, StubToken.NavigateCondition(3673), value, StubToken.NavigateCondition(6232));
			}
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(46753);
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
