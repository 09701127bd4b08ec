/*
 * Parameterless statement whose command text a caller can replace through the write-only
 * ToggleStore property.
 */
namespace CoreLib
{
	using Microsoft.Data.Sqlite;

	public class OutlineList : MemoryStack
	{
		#region Constructors

		public OutlineList()
		{
		}

		#endregion

		#region Properties

		public string ToggleStore
		{
			set
			{
				// On every set, this type's NavigateCondition, two StubToken pieces and the value
				// go to DockingPaneList, and the result overwrites the command text.
				this.command.CommandText = DockingPaneList.NavigateCondition(this.NavigateCondition, StubToken.NavigateCondition(3673), value, StubToken.NavigateCondition(6232));
			}
		}
		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(46939);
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
