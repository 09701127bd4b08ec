/*
 * Binds one Int64 session key, SessionDbID, to the statement given by NavigateCondition, and
 * AllocateSolution obtains it from CloseDialog.
 */
namespace CoreLib
{
	using System.Data;
	using Microsoft.Data.Sqlite;

	public class BuilderTree : MemoryStack
	{
		#region Fields

		private SqliteParameter captionInstance;

		#endregion

		#region Constructors

		public BuilderTree()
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
			// Same key, 15931, and type as the SessionDbID of several sibling statements, so they
			// all bind the session alike.
			this.SessionDbID = this.CloseDialog(StubToken.NavigateCondition(15931), DbType.Int64);
		}

		#endregion

		#region Properties

		protected override string NavigateCondition
		{
			get
			{
				return StubToken.NavigateCondition(45513);
			}
		}

		#endregion
	}
}
