/*
 * Binds one String session parameter, SessionID, and exposes the inherited connection field as
 * BatchBuildServer.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class DriveFactory : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		#endregion

		#region Constructors

		public DriveFactory()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns the statement text from NavigateCondition, so formatting or logging the object
		/// shows that text instead of the type name.
		/// </summary>
		public override string ToString()
		{
			return this.NavigateCondition;
		}

		protected override void AllocateSolution()
		{
			// Typed String under key 16187, unlike the Int64 SessionDbID under key 15931 in
			// sibling statements.
			this.SessionID = this.CloseDialog(StubToken.NavigateCondition(16187), DbType.String);
		}

		#endregion

		#region Properties

		public SqliteParameter SessionID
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

		public SqliteConnection BatchBuildServer
		{
			get
			{
				return this.connection;
			}
			set
			{
				this.connection = value;
			}
		}

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(41050);
			}
		}

		#endregion
	}
}
