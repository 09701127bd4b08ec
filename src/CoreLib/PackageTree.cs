/*
 * Binds one Int64 session key, SessionDbID, to the statement given by NavigateCondition, and
 * AllocateSolution obtains it from CloseDialog.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class PackageTree : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		#endregion

		#region Constructors

		public PackageTree()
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
			// Uses the shared session key 15931, so it binds the session the same way as the other
			// SessionDbID statements.
			this.SessionDbID = this.CloseDialog(StubToken.NavigateCondition(15931), DbType.Int64);
		}

		#endregion

		#region Properties

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(45390);
			}
		}

		#endregion
	}
}
