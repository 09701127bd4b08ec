/*
 * Parameterless statement whose command text a caller can rewrite by assigning the write-only
 * ToggleStore.
 */
namespace CoreLib
{
	using Microsoft.Data.Sqlite;

	public class PathSerializer : MemoryStack
	{
		#region Constructors

		public PathSerializer()
		{
		}

		#endregion

		#region Properties

		public string ToggleStore
		{
			set
			{
				// The text is replaced, not appended to: DockingPaneList builds it from
				// NavigateCondition, two StubToken pieces and the value.
				this.command.CommandText = DockingPaneList.NavigateCondition(this.NavigateCondition, StubToken.NavigateCondition(3673), value, StubToken.NavigateCondition(6232));
			}
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(47420);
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
