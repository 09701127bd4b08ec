/*
 * Parameterless statement whose command text a caller can overwrite through the write-only
 * ToggleStore property.
 */
namespace CoreLib
{
	using Microsoft.Data.Sqlite;

	public class TemplateResolver : MemoryStack
	{
		#region Constructors

		public TemplateResolver()
		{
		}

		#endregion

		#region Properties

		public string ToggleStore
		{
			set
			{
				// Every set replaces the text with DockingPaneList's result for NavigateCondition,
				// two StubToken pieces and the value.
				this.command.CommandText = DockingPaneList.NavigateCondition(this.NavigateCondition, StubToken.NavigateCondition(3673), value, StubToken.NavigateCondition(6232));
			}
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(47125);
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
