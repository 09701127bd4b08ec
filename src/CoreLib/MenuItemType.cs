/*
 * Binds one Int64 session key parameter to the statement from NavigateCondition, and
 * AllocateSolution creates it by calling CloseDialog.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class MenuItemType : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		#endregion

		#region Constructors

		public MenuItemType()
		{
		}

		#endregion

		#region Properties

		public SqliteParameter SessionDbID
		{
			get
			{
				return this.captionInstance;
			}
			set
			{
				this.captionInstance = value;
			}
		}

		#endregion

		#region Methods

		protected override void AllocateSolution()
		{
			// Key 15931 with Int64 matches the SessionDbID in the other session-bound statements.
			this.SessionDbID = this.CloseDialog(StubToken.NavigateCondition(15931), DbType.Int64);
		}

		#endregion

		#region Properties

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(46517);
			}
		}

		#endregion
	}
}
