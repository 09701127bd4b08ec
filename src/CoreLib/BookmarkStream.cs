/*
 * Statement with no parameters of its own, whose command text a caller rewrites through the
 * write-only ToggleStore property.
 */
namespace CoreLib
{
	using Microsoft.Data.Sqlite;

	public class BookmarkStream : MemoryStack
	{
		#region Constructors

		public BookmarkStream()
		{
		}

		#endregion

		#region Properties

		public string ToggleStore
		{
			set
			{
				// Each set replaces the earlier text with what DockingPaneList builds from this
				// type's NavigateCondition, two StubToken pieces and the value.
				this.command.CommandText = DockingPaneList.NavigateCondition(this.NavigateCondition, StubToken.NavigateCondition(3673), value, StubToken.NavigateCondition(6232));
			}
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(47507);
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
